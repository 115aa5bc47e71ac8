using System;
using System.Windows;
using Imports.ViewModels;

namespace Imports.Views
{
    public partial class DeveloperOptionsWindow : Window
    {
        public DeveloperOptionsWindow()
        {
            InitializeComponent();

            // The view model must come from the XAML, because the handler is attached only when
            // DataContext is already set after InitializeComponent; a DataContext assigned later
            // never closes the window.
            if (DataContext is DeveloperOptionsWindowViewModel viewModel)
            {
                // Subscribe to the SaveComplete event
                viewModel.SaveComplete += _ViewModelOnSaveComplete;
            }
        }

        /// <summary>
        /// Handle the SaveComplete event
        /// </summary>
        private void _ViewModelOnSaveComplete(object sender, EventArgs e)
        {
            // Close the window when the save is complete
            Close();
        }
    }
}
