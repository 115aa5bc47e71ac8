/*
 * Validates tiered segment item imports against the items already in the target segment, read at
 * project or company level according to the holder. Each item becomes a Code, PathCode, ParentId
 * and Id tuple, and the list is passed to Validator under the CUSTOM_TIERED_SEGMENT key.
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
    public class CustomSegmentsTieredValidationService : ValidationService<CustomSegmentsTieredHolder>
    {
        public CustomSegmentsTieredValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
            : base(applicationState, veldalinClient)
        {
        }

        public override async Task ValidateAsync(CustomSegmentsTieredHolder importsHolder)
        {
            IList<(string Code, string PathCode, long? ParentId, long Id)> listOfCustomTieredSegments = null;
            if (importsHolder.IsProjectLevel)
            {
                // Unlike the cost code check, no item is filtered out and Id is copied as is. The
                // project and company branches build the same tuple shape, so the validator needs
                // no level check.
                listOfCustomTieredSegments = (await _veldalinClient.SegmentItems.ListAllProjectSegmentsItemsAsync(_applicationState.Project.Id, importsHolder.SegmentId).ConfigureAwait(false))
                    .Select(segment => (segment.Code, segment.PathCode, segment.ParentId, segment.Id)).ToList();
            }
            else
            {
                listOfCustomTieredSegments = (await _veldalinClient.SegmentItems.ListAllCompanySegmentsItemsAsync(_applicationState.Company.Id, importsHolder.SegmentId).ConfigureAwait(false))
                    .Select(segment => (segment.Code, segment.PathCode, segment.ParentId, segment.Id)).ToList();
            }

            var validationInputs = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.CUSTOM_TIERED_SEGMENT, listOfCustomTieredSegments.Cast<object>().ToList() }
            };

            Validator.Validate<ImportSegmentItemTieredModel>(importsHolder, validationInputs);
        }
    }
}
