using System;

namespace Imports.Properties;

/// <summary>
///     ImplicitUseKindFlags
/// </summary>
[Flags]
public enum ImplicitUseKindFlags
{
  /// <summary>Default</summary>
  Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

  /// <summary>Access</summary>
  Access = 1,

  /// <summary>Assign</summary>
  Assign = 2,

  /// <summary>InstantiatedWithFixedConstructorSignature</summary>
  InstantiatedWithFixedConstructorSignature = 4,

  /// <summary>InstantiatedNoFixedConstructorSignature</summary>
  InstantiatedNoFixedConstructorSignature = 8
}
