using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Imports.Helpers;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Api.Models;
using Prism.Commands;
using Prism.Regions;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the Deactivate Page.
    /// </summary>
    public class DeactivatePageViewModel : ViewModelBase
    {
        private readonly IVeldalinClient _veldalinClient;
        private RangeEnabledObservableCollection<Company> _companies = [];
        private ObservableCollection<Company> _selectedCompanies = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="DeactivatePageViewModel"/> class.
        /// </summary>
        /// <param name="veldalinClient">The runtime parameterized <see cref="IVeldalinClient"/>.</param>
        public DeactivatePageViewModel(IVeldalinClient veldalinClient)
        {
            _veldalinClient = veldalinClient;
            DeactivateCommand = new DelegateCommand(_Deactivate);
        }

        /// <summary>
        /// Gets the Deactivate command.
        /// </summary>
        public ICommand DeactivateCommand { get; }

        /// <summary>
        /// Gets or sets the collection of companies.
        /// </summary>
        public RangeEnabledObservableCollection<Company> Companies
        {
            get => _companies;
            set => SetProperty(ref _companies, value);
        }

        /// <summary>
        /// Gets or sets the collection of selected companies.
        /// </summary>
        public ObservableCollection<Company> SelectedCompanies
        {
            get => _selectedCompanies;
            set => SetProperty(ref _selectedCompanies, value);
        }

        /// <inheritdoc/>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // async void override: exceptions are caught and reported in _FetchCompaniesAsync, so
            // none escape navigation.
            await _FetchCompaniesAsync();
        }

        private async Task _FetchCompaniesAsync()
        {
            try
            {
                IsBusy = true;
                var companies = await _veldalinClient.Companies.ListAllAsync();
                // Cleared only after the request succeeds, so a failed fetch keeps the previous
                // list; failures are reported.
                Companies.Clear();
                foreach (var company in companies)
                {
                    Companies.Add(company);
                }
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                MessageBox.Show(Properties.Resources.UnknownImportError, Properties.Resources.Error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void _Deactivate()
        {
            // Uses whatever collection the view has bound as the selection; an empty selection
            // does nothing.
            var companiesForDeactivation = SelectedCompanies;
            if (!companiesForDeactivation.Any())
            {
                return;
            }

            var companyIdsForDeactivation = companiesForDeactivation.Select(company => company.Id);
            // The user's own id is fetched once and reused for every company; if that fails,
            // nothing is deactivated and the failure is reported.
            User user;
            try
            {
                user = (await _veldalinClient.Me.ShowAsync()).ResponseObject;
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                MessageBox.Show(Properties.Resources.UnknownImportError, Properties.Resources.Error);
                return;
            }

            var deactivatedUser = new FullUser()
            {
                Id = user.Id,
                IsActive = false,
            };

            // Each company is updated separately; a failure in one is skipped so the rest are
            // still attempted, and reported once they have been.
            var anyFailed = false;
            foreach (var id in companyIdsForDeactivation)
            {
                try
                {
                    await _veldalinClient.CompanyUsers.UpdateAsync(id, deactivatedUser);
                }
                catch (Exception ex)
                {
                    // deactivation failed for whatever reason. skip it and report it below
                    BugsnagHelper.Error(ex);
                    anyFailed = true;
                }
            }

            if (anyFailed)
            {
                MessageBox.Show(Properties.Resources.UnknownImportError, Properties.Resources.Error);
            }
        }
    }
}
