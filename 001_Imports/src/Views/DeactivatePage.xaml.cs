using System.Windows.Controls;
using Imports.ViewModels;
using System.Collections.ObjectModel;
using Veldalin.Api.Models;

namespace Imports.Views
{
    /// <summary>
    /// Provides the interface for admins to select companies which should be deactivated.
    /// </summary>
    public partial class DeactivatePage
    {
        /// <summary>
        /// Constructor for the <see cref="DeactivatePage"/>
        /// </summary>
        public DeactivatePage()
        {
            // Loads the XAML, including the companies list view and its handlers.
            InitializeComponent();
        }

        /// <summary>
        /// Event for when the select all button is clicked.
        /// </summary>
        private void SelectAllButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CompaniesListView.SelectAll();
        }

        /// <summary>
        /// Event for selection changing in the list view to update the selected companies property.
        /// </summary>
        private void CompaniesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A fresh collection is built on every change rather than mutating the old one, so the
            // view model's setter fires each time; an empty selection yields an empty collection,
            // never null.
            ObservableCollection<Company> selectedCompanies = new ObservableCollection<Company>();
            foreach (Company selectedItem in CompaniesListView.SelectedItems)
            {
                selectedCompanies.Add(selectedItem);
            }

            ((DeactivatePageViewModel)DataContext).SelectedCompanies = selectedCompanies;
        }
    }
}
