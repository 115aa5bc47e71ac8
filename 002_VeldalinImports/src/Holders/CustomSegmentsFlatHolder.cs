using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Flat segment items have no tree; each row is created as it is. The field attributes check
    /// the rows, and an item whose description is already an existing item's name is a warning.
    /// </summary>
    public class CustomSegmentsFlatHolder : ImportsHolder<ImportSegmentItemFlatModel>
    {
        public CustomSegmentsFlatHolder(IList<ImportSegmentItemFlatModel> imports, bool isProjectLevel) : base(imports, isProjectLevel, ImportConstants.ImportAction.Add) { }

        /// <summary>
        /// The segment whose items are imported, set before validation.
        /// </summary>
        public long SegmentId { get; set; }

        public override void ValidateRecordsInternally() { }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            var listOfCustomFlatSegments = comparisonListsDictionary[ListOfExistingFieldKeys.CUSTOM_FLAT_SEGMENT].Cast<(string Id, string Name)>().ToList();

            // The description becomes the item's name on upload, so it is what an existing item
            // is matched on, ignoring case.
            foreach (var importModel in Imports.Where(model => !string.IsNullOrWhiteSpace(model.Description)))
            {
                if (listOfCustomFlatSegments.Any(item => string.Equals(item.Name, importModel.Description, StringComparison.OrdinalIgnoreCase)))
                {
                    importModel.ErrorMessages.Add(new OverwriteCustomSegmentWarningMessage("Description", importModel.Description));
                }
            }
        }
    }
}
