using System;

#pragma warning disable 1591

namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked method writes its value to the rendered output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
    }
}
