using System;

namespace Imports.Properties;

/// <summary>
///     CollectionAccessType
/// </summary>
[Flags]
public enum CollectionAccessType
{
  /// <summary>None</summary>
  None = 0,

  /// <summary>Reading</summary>
  Read = 1,

  /// <summary>ModifyExistingContent</summary>
  ModifyExistingContent = 2,

  /// <summary>UpdatedContent</summary>
  UpdatedContent = ModifyExistingContent | 4
}
