/*
 * Validates location imports against the current project's locations; there is no company-level
 * branch.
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
    public class LocationValidationService : ValidationService<LocationImportsHolder>
    {
        public LocationValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
            : base(applicationState, veldalinClient)
        {
        }

        public override async Task ValidateAsync(LocationImportsHolder locationImportsHolder)
        {
            var locations = await _veldalinClient.Locations.ListAllAsync(_applicationState.Project.Id).ConfigureAwait(false);
            // Name and NodeName are trimmed so surrounding spaces do not affect comparison; for
            // example, " Floor 2 " matches "Floor 2". ParentId is passed along unchanged.
            var listOfLocationsInProject = locations.Select(location => (location.Id, location.Name.Trim(), location.NodeName.Trim(), location.ParentId)).ToList();
            var validationInputs = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.PROJECT_LOCATIONS, listOfLocationsInProject.Cast<object>().ToList() }
            };

            Validator.Validate<ImportLocationModel>(locationImportsHolder, validationInputs);
        }
    }
}
