// Stand-in for the Prism library: maps the XAML namespace http://prismlibrary.com/ used by App.xaml
// (prism:PrismApplication) and the views (prism:ViewModelLocator, prism:RegionManager).
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
