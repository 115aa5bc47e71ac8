namespace Imports.Views
{
    /// <summary>
    /// Navigate/action panel for the top of the app.
    /// </summary>
    public partial class ImportsHeader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportsHeader"/> class.
        /// </summary>
        public ImportsHeader()
        {
            // Loads the XAML that defines the header's navigation and action controls.
            InitializeComponent();
        }
    }
}
