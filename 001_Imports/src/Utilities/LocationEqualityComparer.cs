namespace Imports.Utilities;

using System.Collections.Generic;

using Veldalin.Imports.Models;

/// <summary>
/// Compares locations via their location full name
/// </summary>
public class LocationEqualityComparer : IEqualityComparer<ImportLocationModel>
{
    /// <summary>
    /// Only FullLocation is compared, so locations that differ in any other field count as
    /// duplicates.
    /// </summary>
    public bool Equals(ImportLocationModel x, ImportLocationModel y) => x.FullLocation == y.FullLocation;

    public int GetHashCode(ImportLocationModel obj) => obj.FullLocation.GetHashCode();
}
