namespace Imports.Properties;

/// <summary>
///     Possible conditions for assertion attributes: yourMethod(<see cref="AssertionConditionType" />.IS_TRUE, "some text")
///     will indicate to ReSharper that yourMethod asserts that some expression is true.
/// </summary>
public enum AssertionConditionType
{
  /// <summary>Indicates that the marked parameter should be evaluated to true.</summary>
  IS_TRUE = 0,

  /// <summary>Indicates that the marked parameter should be evaluated to false.</summary>
  IS_FALSE = 1,

  /// <summary>Indicates that the marked parameter should be evaluated to null value.</summary>
  IS_NULL = 2,

  /// <summary>Indicates that the marked parameter should be evaluated to not null value.</summary>
  IS_NOT_NULL = 3
}
