using System;

#pragma warning disable 1591

namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the property value specifies one or multiple Layout pages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute
    {
    }
}
