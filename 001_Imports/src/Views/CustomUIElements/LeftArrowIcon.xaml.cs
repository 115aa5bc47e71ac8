using System.Windows.Controls;

namespace Imports.Views.CustomUIElements
{
    /// <summary>
    /// Interaction logic for LeftArrowIcon.xaml
    /// </summary>
    public partial class LeftArrowIcon : Viewbox
    {
        public LeftArrowIcon()
        {
            // Loads the icon's visual content from its XAML.
            InitializeComponent();
        }
    }
}
