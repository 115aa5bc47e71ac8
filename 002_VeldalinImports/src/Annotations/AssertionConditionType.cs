namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Condition checked by an assertion.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,

        /// <summary>
        /// Is value always null.
        /// </summary>
        IS_NULL = 2,
        /// <summary>
        /// The explicit numbers fix each value, so reordering the members does not change the value
        /// stored for any of them.
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
