using System.Windows;
using Imports.ViewModels;

namespace Imports.Views
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateWindow"/> class.
        /// </summary>
        public UpdateWindow()
        {
            // Loads the XAML; the window's bindings come from the XAML and its DataContext.
            this.InitializeComponent();
        }
    }
}
