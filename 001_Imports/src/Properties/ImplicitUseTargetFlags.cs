using System;

namespace Imports.Properties;

/// <summary>
///     ImplicitUseTargetFlags
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
  /// <summary>Default</summary>
  Default = Itself,

  /// <summary>Itself</summary>
  Itself = 1,

  /// <summary>Members</summary>
  Members = 2,

  /// <summary>WithMembers</summary>
  WithMembers = Itself | Members
}
