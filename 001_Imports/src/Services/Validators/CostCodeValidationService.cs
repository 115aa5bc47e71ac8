/*
 * Validates cost code imports against the cost codes already on the server. Project imports read
 * the current project's codes; company imports read the chosen company cost code list. The
 * existing codes are reduced to tuples and handed to Validator under the COST_CODES key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldalin.Api;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;

namespace Imports.Services.Validators
{
    public class CostCodeValidationService : ValidationService<CostCodeImportsHolder>
    {
        public CostCodeValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
            : base(applicationState, veldalinClient)
        {
        }

        public override async Task ValidateAsync(CostCodeImportsHolder costCodeImportsHolder)
        {
            IList<(string Code, string FullCode, long? ParentId, long Id)> listOfExistingCostCodes = null;
            if (costCodeImportsHolder.IsProjectLevel)
            {
                // Codes without an Id are dropped before the tuple is built, because the tuple's
                // Id is not nullable.
                listOfExistingCostCodes = (await _veldalinClient.CostCodes.ListAllProjectCostCodesAsync(_applicationState.Project.Id).ConfigureAwait(false))
                    .Where(code => code.Id.HasValue)
                    .Select(code => (code.Code, code.FullCode, code.ParentId, code.Id.Value)).ToList();
            }
            else
            {
                // Skip Validation if we don't have a destination cost code list.
                if (!costCodeImportsHolder.CostCodeListServerId.HasValue)
                {
                    // Returning here means Validator never runs for this holder.
                    return;
                }

                listOfExistingCostCodes = (await _veldalinClient.CostCodes.ListAllCompanyCostCodesAsync(_applicationState.Company.Id, costCodeImportsHolder.CostCodeListServerId.Value).ConfigureAwait(false))
                    .Where(code => code.Id.HasValue)
                    .Select(code => (code.Code, code.FullCode, code.ParentId, code.Id.Value)).ToList();
            }

            // Tuple element names exist only at compile time, so after boxing the validator sees a
            // plain ValueTuple of string, string, long? and long in this order.
            var validationInputs = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.COST_CODES, listOfExistingCostCodes.Cast<object>().ToList() }
            };

            Validator.Validate<ImportCostCodeModel>(costCodeImportsHolder, validationInputs);
        }
    }
}
