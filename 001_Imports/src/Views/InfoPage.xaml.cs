namespace Imports.Views
{
    /// <summary>
    /// Standard support page.
    /// </summary>
    public partial class InfoPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoPage"/> class.
        /// </summary>
        public InfoPage()
        {
            // Loads the XAML that defines the support page content.
            InitializeComponent();
        }
    }
}
