// Stand-in for Microsoft.Xaml.Behaviors.Wpf: maps the XAML namespace the views use to attach
// behaviors.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
