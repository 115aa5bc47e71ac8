using System.Windows;

namespace Imports.Views
{
    /// <summary>
    /// View for "Tools" actions of the import tool account (initiate directory).
    /// </summary>
    public partial class ToolPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolPage"/> class.
        /// </summary>
        public ToolPage()
        {
            // Loads the XAML that defines the tool actions for this account.
            InitializeComponent();
        }
    }
}
