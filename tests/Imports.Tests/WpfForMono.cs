using System;
using System.Runtime.CompilerServices;

// Mono has no WPF. These stand in for the few WPF types that the program's classes under test
// name (ToolPageViewModel's Visibility, an uploader's MessageBox), so that Mono can load and
// compile them; on Windows the real assemblies load and these are never used.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }

    public enum MessageBoxResult
    {
        None,
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string text, string caption) => MessageBoxResult.None;
    }
}

namespace System.Runtime.CompilerServices
{
    // .NET Framework 4.8 lacks it; the compiler only needs its name.
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Imports.Tests
{
    internal static class WpfForMono
    {
        // Runs as the test assembly loads, before any test can touch a WPF type: Mono remembers a
        // failed load, so a later resolver would come too late.
        [ModuleInitializer]
        internal static void ResolveWpfToTheseTypes()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
                args.Name.StartsWith("PresentationCore,") || args.Name.StartsWith("PresentationFramework,") ? typeof(WpfForMono).Assembly : null;
        }
    }
}
