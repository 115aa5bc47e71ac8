using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Models.Settings;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A prime contract row, with the Veldalin id of the initial contract it follows.
    /// </summary>
    public class ImportPrimeContractModel : ImportBasePrimeContractModel
    {
        public string InitialContractVeldalinId { get; set; }

        /// <summary>
        /// The initial contract id must be the id of a prime contract of the project.
        /// </summary>
        public Task CheckInitialContractExists(IVeldalinClient client, Project project, Type modelType, IEnumerable<GlobalSettingModel> globalSettings)
        {
            return _RecordCheckAsync(nameof(InitialContractVeldalinId), Resources.ErrorMessageInitialContractNotFound, InitialContractVeldalinId, async id =>
                long.TryParse(id, out var contractId) && (await client.PrimeContracts.ListAllAsync(project.Id)).Any(contract => contract.Id == contractId));
        }
    }
}
