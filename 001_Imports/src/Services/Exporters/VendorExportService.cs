/*
 * Builds vendor export rows from the company's vendor list in its extended-company view. For a
 * project export it fetches the project's vendors only to learn their ids. It then keeps the
 * company vendors whose id is among them, so project rows are still built from the company's
 * extended records. Each remaining vendor is converted together with the level flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Models.Converters;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Managers;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Exporters
{
    /// <summary>
    /// Exports the company's vendors, or those of them that are in the project, as import rows.
    /// </summary>
    public class VendorExportService : ExportService<ImportVendorModel>
    {
        public VendorExportService(IVeldalinClient veldalinClient, IApplicationState applicationState) : base(veldalinClient, applicationState)
        {
        }

        protected override string CompanyDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_EXISTING_DATA_DOWNLOADED;
        protected override string ProjectDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_EXISTING_DATA_DOWNLOADED;
        protected override string Type => Resources.Vendors;

        protected override async Task<IList<ImportVendorModel>> _PopulateModelsAsync(bool isProjectLevel, bool isBackup)
        {
            // Only the company list carries the extended details that the rows are made of.
            IEnumerable<Veldalin.Api.Models.VendorExtendedCompany> vendors = await _veldalinClient.Vendors.ListAllAsync(_applicationState.Company.Id, View.ExtendedCompany).ConfigureAwait(false);

            if (isProjectLevel)
            {
                // The ids are collected into a list once. Contains on that list is linear, so the
                // filter makes up to company vendors × project vendors comparisons: for example,
                // 200 and 30 give up to 6,000.
                var projectVendorIds = (await _veldalinClient.Vendors.ListAllProjectVendorsAsync(_applicationState.Project.Id).ConfigureAwait(false)).Select(vendor => vendor.Id).ToList();
                // Where is lazy, so the filter runs only when ToList below enumerates it. A
                // project vendor missing from the company list produces no row.
                vendors = vendors.Where(vendor => projectVendorIds.Contains(vendor.Id));
            }

            return vendors.Select(vendor => VendorConverter.ConvertToImportVendorModel(vendor, isProjectLevel)).ToList();
        }
    }
}
