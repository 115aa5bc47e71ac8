/*
 * Code-behind for a page that lets a user pick a cost code list and follow hyperlinks. The list
 * state lives in a SelectTemplatePageViewModel reached through DataContext: rejecting hides the
 * dialog and clears the chosen list, while picking an item enables the confirm button.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Imports.Constants;
using Imports.Controls;
using Imports.Helpers;
using Imports.ViewModels;

namespace Imports.Views
{
    /// <summary>
    /// Interaction logic for SelectTemplatePage.xaml
    /// </summary>
    public partial class SelectTemplatePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectTemplatePage"/> class.
        /// </summary>
        public SelectTemplatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The 'as' cast yields null when DataContext is unset or another type, so the handlers
        /// that use it would then throw.
        /// </summary>
        private SelectTemplatePageViewModel _viewModel => DataContext as SelectTemplatePageViewModel;

        /// <summary>
        /// Wizard.
        /// </summary>
        public static WizardStepCollection StepCollection => ImportConstants.DirectoryWizardStepCollection;

        /// <summary>
        /// Gets a value indicating whether a cost code list is selected.
        /// </summary>
        public bool IsListSelected => CostCodeListSelector.SelectedItem != null;

        private void _Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                if (e.Uri != null)
                {
                    // UseShellExecute = true hands the URL to the shell's registered handler
                    // instead of starting it as an executable.
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                // Launch failures are reported rather than left to reach the UI thread.
                BugsnagHelper.Error(exception);
            }
        }

        private void Reject_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowSelectFromListDialog = false;
            _viewModel.SelectedCostCodeList = null;
        }

        private void CostCodeListSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the button as it was; nothing here disables it again.
            if (CostCodeListSelector.SelectedItem == null)
            {
                return;
            }

            ConfirmCostCodeListSelectionButton.IsEnabled = true;
        }
    }
}
