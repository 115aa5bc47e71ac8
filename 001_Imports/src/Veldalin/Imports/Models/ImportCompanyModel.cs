using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports;
using Imports.Models.Settings;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A contractor company row, named by its Veldalin id.
    /// </summary>
    public class ImportCompanyModel : ImportModel
    {
        public string ContractorId { get; set; }

        /// <summary>
        /// The contractor id must be the id of a vendor of the project.
        /// </summary>
        public Task CheckContractorIdExists(IVeldalinClient client, Project project, Type modelType, IEnumerable<GlobalSettingModel> globalSettings)
        {
            return _RecordCheckAsync(nameof(ContractorId), Resources.ErrorMessageContractorNotFound, ContractorId, async id =>
                long.TryParse(id, out var vendorId) && (await client.Vendors.ListAllProjectVendorsAsync(project.Id)).Any(vendor => vendor.Id == vendorId));
        }
    }
}
