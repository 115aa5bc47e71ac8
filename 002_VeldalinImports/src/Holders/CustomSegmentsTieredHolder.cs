using System.Collections.Generic;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Tiered segment items form a tree through their levels, as cost codes do. Existing items are
    /// matched by PathCode against FullCode; a row whose parent exists gets the parent's id, and a
    /// row whose parent is only in the file waits for it through Children.
    /// </summary>
    public class CustomSegmentsTieredHolder : ImportsHolder<ImportSegmentItemTieredModel>
    {
        public CustomSegmentsTieredHolder(IList<ImportSegmentItemTieredModel> imports, bool isProjectLevel) : base(imports, isProjectLevel, ImportConstants.ImportAction.Add) { }

        /// <summary>
        /// The segment whose items are imported, set before validation.
        /// </summary>
        public long SegmentId { get; set; }

        public override void ValidateRecordsInternally()
        {
            foreach (var importModel in Imports)
            {
                TieredImportsHolderHelper.ValidateFormat(importModel, "Code", importModel.Division5, importModel.Division4, importModel.Division3, importModel.Division2, importModel.Division1);
            }
        }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            TieredImportsHolderHelper.ValidateAgainstExisting(Imports, comparisonListsDictionary[ListOfExistingFieldKeys.CUSTOM_TIERED_SEGMENT], importModel => new OverwriteCustomSegmentWarningMessage("Code", importModel.FullCode));
        }

        public override void FinalValidations()
        {
            TieredImportsHolderHelper.FinalValidations(Imports);
        }
    }
}
