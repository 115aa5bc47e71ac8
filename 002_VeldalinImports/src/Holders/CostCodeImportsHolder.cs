using System.Collections.Generic;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Cost codes form a tree through their tiers. Rows that already exist are matched by FullCode
    /// and keep that code's id as ServerId; a row whose parent exists gets the parent's id, and a
    /// row whose parent is only in the file waits for it through Children, so the upload sends
    /// parents first.
    /// </summary>
    public class CostCodeImportsHolder : ImportsHolder<ImportCostCodeModel>
    {
        public CostCodeImportsHolder(IList<ImportCostCodeModel> imports, bool isProjectLevel) : base(imports, isProjectLevel, ImportConstants.ImportAction.Add) { }

        /// <summary>
        /// The company cost code list the rows go to; project imports leave it unset.
        /// </summary>
        public long? CostCodeListServerId { get; set; }

        public override void ValidateRecordsInternally()
        {
            foreach (var importModel in Imports)
            {
                if (string.IsNullOrWhiteSpace(importModel.Code))
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Cost Code Tier 1", ErrorType.Error, Resources.MissingCostCodeMessage));
                    continue;
                }

                TieredImportsHolderHelper.ValidateFormat(importModel, "Cost Code", importModel.Division5, importModel.Division4, importModel.Division3, importModel.Division2, importModel.Division1);
            }
        }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            TieredImportsHolderHelper.ValidateAgainstExisting(Imports, comparisonListsDictionary[ListOfExistingFieldKeys.COST_CODES], importModel => new OverwriteCostCodeWarningMessage("Cost Code", importModel.FullCode));
        }

        public override void FinalValidations()
        {
            TieredImportsHolderHelper.FinalValidations(Imports);
        }
    }
}
