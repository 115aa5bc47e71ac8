using System.Windows;

namespace Imports.Views
{
    /// <summary>
    /// The application window: the Login view while no one is signed in, otherwise the header,
    /// the page region "ContentRegion" and the ContentPage dialogs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class. Being the first
        /// window the application makes, it becomes Application.Current.MainWindow, which
        /// PrismApplication.OnInitialized shows.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
