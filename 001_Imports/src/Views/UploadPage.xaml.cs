/*
 * Code-behind for the upload step of an import wizard page. It builds the preview grid's columns
 * from the view model's import type and action, and it gates the Confirm button on the user typing
 * the expected company project name. The constructor runs OnNavigatedTo, which builds the columns
 * once if NavigationParam is already set. It also hands _CreateGridColumns to
 * ObservePropertyChanged for both NavigationParam and ImportErrors, tying the column set to those
 * two values. Each text change flows through ConfirmText into IsTextCorrect, which enables or
 * disables Confirm, and the dialog button handlers only reset this state and clear the view
 * model's dialog flags.
 */
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Imports.Controls;
using Imports.Utilities;
using Imports.ViewModels;
using Prism.Commands;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using Path = System.IO.Path;

namespace Imports.Views
{
    /// <summary>
    /// Interaction logic for UploadPage.xaml
    /// </summary>
    public partial class UploadPage : UserControl
    {
        public UploadPage()
        {
            InitializeComponent();
            // OnNavigatedTo must follow InitializeComponent, because building columns touches
            // ValidsPreviewGrid, which component initialization creates.
            OnNavigatedTo();
        }

        /// <summary>
        /// Static, so every page instance returns the same shared step collection, and
        /// ValidationsPage returns this same one.
        /// </summary>
        public static WizardStepCollection StepCollection => Constants.ImportConstants.DirectoryWizardStepCollection;
        
        /// <summary>
        /// Recomputed on each access, and null whenever DataContext is not an UploadPageViewModel,
        /// including before any DataContext is assigned.
        /// </summary>
        private UploadPageViewModel _ViewModel => DataContext as UploadPageViewModel;

        protected void OnNavigatedTo()
        {
            // Builds the columns immediately when NavigationParam is already set at construction;
            // _CreateGridColumns repeats this check itself.
            if(_ViewModel?.NavigationParam is not null) _CreateGridColumns();
            // Unlike the line above, this dereferences _ViewModel without a null check, so
            // DataContext must already hold an UploadPageViewModel when the constructor runs.
            _ViewModel.ObservePropertyChanged(vm => vm.NavigationParam, _CreateGridColumns);
            // ImportErrors is tied to the rebuild too, because whether the trailing error column
            // exists depends on it.
            _ViewModel.ObservePropertyChanged(vm => vm.ImportErrors, _CreateGridColumns);
        }

        /// <summary>
        /// Rebuilds the preview grid's columns from scratch: it clears them, adds the per-type
        /// columns chosen by ImportType, then appends an error column when errors exist. Each
        /// Binding path names a property on the grid's row items, and every column is read-only so
        /// the preview cannot be edited.
        /// </summary>
        private void _CreateGridColumns()
        {
            // Without a NavigationParam there is no import type to choose from, so the existing
            // columns are left as they are rather than cleared.
            if (_ViewModel?.NavigationParam == null) return;

            // Clearing first keeps repeated calls, which can come from either observed property,
            // from stacking duplicate columns.
            ValidsPreviewGrid.Columns.Clear();
            
            switch (_ViewModel.NavigationParam.ImportType)
            {
                case Models.ImportType.Users:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FirstName"),
                        Header = Properties.Resources.FirstName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("LastName"),
                        Header = Properties.Resources.LastName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("EmailAddress"),
                        Header = Properties.Resources.Email,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Company"),
                        Header = Properties.Resources.Company,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Vendors:
                    // For Update imports the Id column comes first: Vendors with Update yields Id
                    // then Name, and any other action yields only Name.
                    if (_ViewModel.NavigationParam.ImportAction == ImportConstants.ImportAction.Update)
                    {
                        ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                        {
                            Binding = new System.Windows.Data.Binding("Id"),
                            Header = "Id",
                            IsReadOnly = true
                        });
                    }
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Name"),
                        Header = Properties.Resources.CompanyName,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.CostCodes:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FullCode"),
                        Header = Properties.Resources.Code,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Description"),
                        Header = Properties.Resources.Description,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Locations:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FullLocation"),
                        Header = Properties.Resources.Location,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Schedule:
                    // Same Update rule as Vendors: Schedule with Update yields Id, TaskName,
                    // TaskType and StartDatetime (four columns), and three columns otherwise.
                    if (_ViewModel.NavigationParam.ImportAction == ImportConstants.ImportAction.Update)
                    {
                        ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                        {
                            Binding = new System.Windows.Data.Binding("Id"),
                            Header = "Id",
                            IsReadOnly = true
                        });
                    }
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("TaskName"),
                        Header = Properties.Resources.TaskName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("TaskType"),
                        Header = Properties.Resources.TaskType,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("StartDatetime"),
                        Header = Properties.Resources.StartDateTime,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Submittals:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("SubmittalNumber"),
                        Header = Properties.Resources.Number,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("SubmittalTitle"),
                        Header = Properties.Resources.SubmitalTitle,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Contacts:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FirstName"),
                        Header = Properties.Resources.FirstName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("LastName"),
                        Header = Properties.Resources.LastName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("EmployeeId"),
                        Header = Properties.Resources.EmployeeId,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Punch:
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("ItemName"),
                        Header = Properties.Resources.ItemName,
                        IsReadOnly = true
                    });
                    ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("PunchItemNumber"),
                        Header = Properties.Resources.Number,
                        IsReadOnly = true
                    });
                    break;
                // Import types not listed get no data columns, though the error column below can
                // still be added.
                default:
                    break;
            }
            
            // A null or empty ImportErrors adds nothing. Any error appends UploadErrorsString as
            // the last column, so a Users import with errors shows five columns.
            if (_ViewModel.ImportErrors?.Any() ?? false)
            {
                ValidsPreviewGrid.Columns.Add(new DataGridTextColumn()
                {
                    Binding = new System.Windows.Data.Binding("UploadErrorsString"),
                    Header = Properties.Resources.UploadError,
                    IsReadOnly = true
                });
            }
        }

        private void _Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true for Process.Start to hand a URL to the system's default
            // handler instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marks the routed event handled so it stops bubbling to outer handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Exposes the match result and mirrors it onto the Confirm button, which is enabled only
        /// while the typed text matches.
        /// </summary>
        public bool IsTextCorrect
        {
            get
            {
                return _isTextCorrect;
            }

            set
            {
                _isTextCorrect = value;
                // The setter is the only place this class changes Confirm's enabled state. The
                // initial true value of _isTextCorrect therefore does not reach the button until
                // ConfirmText is first assigned.
                Confirm.IsEnabled = value;
            }
        }

        /// <summary>
        /// Trimmed on every read, so a change to CompanyProjectName is picked up at the next
        /// comparison.
        /// </summary>
        private string _expectedText => _ViewModel.CompanyProjectName.Trim();

        public string ConfirmText
        {
            get { return _confirmText; }
            set
            {
                _confirmText = value;
                // Both sides are trimmed and compared ordinally, ignoring case, so typing "  main
                // lobby " matches an expected "Main Lobby". An empty entry never matches a
                // non-empty name, which leaves Confirm disabled.
                IsTextCorrect = string.Equals(_confirmText.Trim(), _expectedText, System.StringComparison.OrdinalIgnoreCase);
            }
        }
        
        private bool _isTextCorrect = true; 
        private string _confirmText = string.Empty;

        private void _TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a TextBox sender updates ConfirmText, and each new text immediately recomputes
            // IsTextCorrect.
            if (sender is TextBox textBox)
            {
                ConfirmText = textBox.Text;
            }
        }

        private void _Reject_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets the match state together with the visible text so the entry starts empty next
            // time, then hides the dialog through the view model flag.
            ConfirmText = string.Empty;
            Entry.Text = string.Empty;
            _ViewModel.ShowEnterExpectedTextDialog = false;
        }

        private void _Confirm_OnClick(object sender, RoutedEventArgs e)
        {
            // Performs the same reset as the reject handler; nothing else happens in this handler.
            ConfirmText = string.Empty;
            Entry.Text = string.Empty;
            _ViewModel.ShowEnterExpectedTextDialog = false;
        }

        private void _RejectAcknowledgement_OnClick(object sender, RoutedEventArgs e)
        {
            // Only hides the acknowledgement dialog and leaves the confirmation text state alone.
            _ViewModel.ShowAcknowledgeImportDialog = false;
        }

        private void _ConfirmAcknowledgement_OnClick(object sender, RoutedEventArgs e)
        {
            // Identical to the reject handler: it only clears ShowAcknowledgeImportDialog.
            _ViewModel.ShowAcknowledgeImportDialog = false;
        }
    }
}
