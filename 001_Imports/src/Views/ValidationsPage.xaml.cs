/*
 * Code-behind for the validation step of the import wizard, which shows failing rows and warned
 * rows in two preview grids that share the same data columns. The constructor runs OnNavigatedTo,
 * which builds the columns once if NavigationParam is set and hands _CreateGridColumns to
 * ObservePropertyChanged for NavigationParam. _CreateGridColumns clears both grids and adds the
 * per-type columns through _AddColumnToAllTables, so each grid gets an equal copy. It then appends
 * a message column that differs per grid. Unlike the upload page, no error state is watched,
 * because both message columns are always added.
 */
using Imports.Controls;
using Imports.Utilities;
using Imports.ViewModels;
using Prism.Commands;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Veldalin.Imports.Models;
using Veldalin.Imports;

namespace Imports.Views
{
    /// <summary>
    ///  Interaction logic for ValidationsPage.xaml
    /// </summary>
    public partial class ValidationsPage : UserControl
    {
        public ValidationsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the column builder touches both named
            // grids.
            OnNavigatedTo();
        }

        /// <summary>
        /// Returns the same shared static step collection as UploadPage.
        /// </summary>
        public static WizardStepCollection StepCollection => Constants.ImportConstants.DirectoryWizardStepCollection;

        /// <summary>
        /// Recomputed on each access, and null whenever DataContext is not a
        /// ValidationsPageViewModel.
        /// </summary>
        private ValidationsPageViewModel _ViewModel => DataContext as ValidationsPageViewModel;

        protected void OnNavigatedTo()
        {
            if (_ViewModel?.NavigationParam is not null) _CreateGridColumns();
            // Dereferences _ViewModel without a null check, so DataContext must already hold a
            // ValidationsPageViewModel when the constructor runs. Only NavigationParam is tied to
            // the rebuild, because the columns here depend on nothing else in the view model.
            _ViewModel.ObservePropertyChanged(vm => vm.NavigationParam, _CreateGridColumns);
        }
        
        /// <summary>
        /// Rebuilds both grids' columns from scratch on every call. The data columns for each
        /// import type are the same as UploadPage's preview, including the leading Id column for
        /// Vendors and Schedule Update imports.
        /// </summary>
        private void _CreateGridColumns()
        {
            // Without NavigationParam, both grids keep their current columns.
            if (_ViewModel?.NavigationParam == null) return;
            
            // Both grids are cleared together because every data column is added to both; clearing
            // only one would leave that grid with duplicated data columns after the next rebuild.
            ExportErrorPreviewGrid.Columns.Clear();
            ExportWarningPreviewGrid.Columns.Clear();
            
            switch (_ViewModel.NavigationParam.ImportType)
            {
                case Models.ImportType.Users:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FirstName"),
                        Header = Properties.Resources.FirstName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("LastName"),
                        Header = Properties.Resources.LastName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("EmailAddress"),
                        Header = Properties.Resources.Email,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Company"),
                        Header = Properties.Resources.Company,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Vendors:
                    // For Update imports Id comes first in both grids, so Vendors with Update
                    // gives each grid Id, then Name, then its message column.
                    if (_ViewModel.NavigationParam.ImportAction == ImportConstants.ImportAction.Update)
                    {
                        _AddColumnToAllTables(new DataGridTextColumn()
                        {
                            Binding = new System.Windows.Data.Binding("Id"),
                            Header = "Id",
                            IsReadOnly = true
                        });
                    }
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Name"),
                        Header = Properties.Resources.CompanyName,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.CostCodes:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FullCode"),
                        Header = Properties.Resources.Code,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("Description"),
                        Header = Properties.Resources.Description,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Locations:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FullLocation"),
                        Header = Properties.Resources.Location,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Schedule:
                    // Schedule follows the same Update rule, giving each grid four data columns
                    // with Update and three otherwise.
                    if (_ViewModel.NavigationParam.ImportAction == ImportConstants.ImportAction.Update)
                    {
                        _AddColumnToAllTables(new DataGridTextColumn()
                        {
                            Binding = new System.Windows.Data.Binding("Id"),
                            Header = "Id",
                            IsReadOnly = true
                        });
                    }
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("TaskName"),
                        Header = Properties.Resources.TaskName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("TaskType"),
                        Header = Properties.Resources.TaskType,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("StartDatetime"),
                        Header = Properties.Resources.StartDateTime,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Submittals:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("SubmittalNumber"),
                        Header = Properties.Resources.Number,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("SubmittalTitle"),
                        Header = Properties.Resources.SubmitalTitle,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Contacts:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("FirstName"),
                        Header = Properties.Resources.FirstName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("LastName"),
                        Header = Properties.Resources.LastName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("EmployeeId"),
                        Header = Properties.Resources.EmployeeId,
                        IsReadOnly = true
                    });
                    break;
                case Models.ImportType.Punch:
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("ItemName"),
                        Header = Properties.Resources.ItemName,
                        IsReadOnly = true
                    });
                    _AddColumnToAllTables(new DataGridTextColumn()
                    {
                        Binding = new System.Windows.Data.Binding("PunchItemNumber"),
                        Header = Properties.Resources.Number,
                        IsReadOnly = true
                    });
                    break;
                // Unlisted import types get no data columns, but each grid still receives its
                // message column below.
                default:
                    break;
            }
            
            // Appended after the data columns, so for Locations the warning grid ends up with
            // FullLocation then WarningString.
            ExportWarningPreviewGrid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("WarningString"),
                Header = Properties.Resources.Warnings,
                IsReadOnly = true
            });
            // The error grid gets ErrorString instead, so for Locations it shows FullLocation then
            // ErrorString. These two columns are added directly rather than through
            // _AddColumnToAllTables because they differ per grid.
            ExportErrorPreviewGrid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("ErrorString"),
                Header = Properties.Resources.Errors,
                IsReadOnly = true
            });
        }

        /// <summary>
        /// Adds the given column to the warning grid and a new copy to the error grid, because a
        /// DataGridColumn records a single owning DataGrid, so one instance cannot sit in both. The
        /// copy keeps the header and read-only flag and reuses the same Binding object. The cast
        /// requires a DataGridTextColumn; every call in this class passes one, and any other column
        /// type would throw InvalidCastException.
        /// </summary>
        private void _AddColumnToAllTables(DataGridColumn column)
        {
            ExportWarningPreviewGrid.Columns.Add(column);
            
            DataGridTextColumn errorTableColumn = new ()
            {
                Binding = ((DataGridTextColumn)column).Binding,
                Header = column.Header,
                IsReadOnly = column.IsReadOnly
            };
            
            ExportErrorPreviewGrid.Columns.Add(errorTableColumn);
        }

        private void _Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true for Process.Start to hand a URL to the system's default
            // handler instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marks the routed event handled so it stops bubbling to outer handlers.
            e.Handled = true;
        }
    }
}
