using System;

#pragma warning disable 1591

namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked method is common helper method written in Razor language.
    /// The use of the annotated methods on Razor pages will not be highlighted as an unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
    }
}
