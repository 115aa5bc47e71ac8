/*
 * Validates flat segment item imports against the target segment's existing items, fetched for the
 * project or the company as the holder says, and passes them to Validator under the
 * CUSTOM_FLAT_SEGMENT key.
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
    public class CustomSegmentsValidationService : ValidationService<CustomSegmentsFlatHolder>
    {
        public CustomSegmentsValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
            : base(applicationState, veldalinClient)
        {
        }

        public override async Task ValidateAsync(CustomSegmentsFlatHolder importsHolder)
        {
            IList<(string Id, string Name)> listOfCustomFlatSegments = null;
            if (importsHolder.IsProjectLevel)
            {
                // Only Id and Name are kept, with Id turned into a string, so an item with Id 42
                // becomes the pair ("42", name); the tiered validator keeps the numeric Id
                // instead.
                listOfCustomFlatSegments = (await _veldalinClient.SegmentItems.ListAllProjectSegmentsItemsAsync(_applicationState.Project.Id, importsHolder.SegmentId).ConfigureAwait(false))
                    .Select(segment => (segment.Id.ToString(), segment.Name)).ToList();
            }
            else
            {
                listOfCustomFlatSegments = (await _veldalinClient.SegmentItems.ListAllCompanySegmentsItemsAsync(_applicationState.Company.Id, importsHolder.SegmentId).ConfigureAwait(false))
                    .Select(segment => (segment.Id.ToString(), segment.Name)).ToList();
            }

            var validationInputs = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.CUSTOM_FLAT_SEGMENT, listOfCustomFlatSegments.Cast<object>().ToList() }
            };

            Validator.Validate<ImportSegmentItemFlatModel>(importsHolder, validationInputs);
        }
    }
}
