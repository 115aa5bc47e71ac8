using System.Collections.Generic;
using System.Linq;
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

                _ValidateFormat(importModel);
            }
        }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            var listOfExistingCostCodes = comparisonListsDictionary["listOfExistingCostCodes"].Cast<(string Code, string FullCode, long? ParentId, long Id)>().ToList();

            foreach (var importModel in Imports)
            {
                // Rows that already failed are neither matched nor given a parent.
                if (importModel.ErrorMessages.Any())
                {
                    continue;
                }

                // FullCode is compared exactly, as the upload matches its responses. A default
                // tuple has a null FullCode, which means no match.
                var existingCostCode = listOfExistingCostCodes.FirstOrDefault(costCode => costCode.FullCode == importModel.FullCode);
                if (existingCostCode.FullCode != null)
                {
                    importModel.ServerId = existingCostCode.Id;
                    importModel.ErrorMessages.Add(new OverwriteCostCodeWarningMessage("Cost Code", importModel.FullCode));
                }

                if (importModel.IsRoot)
                {
                    continue;
                }

                var existingParent = listOfExistingCostCodes.FirstOrDefault(costCode => costCode.FullCode == importModel.ParentFullCode);
                if (existingParent.FullCode != null)
                {
                    importModel.ParentId = existingParent.Id;
                }
                else if (!Imports.Any(parentModel => parentModel.FullCode == importModel.ParentFullCode))
                {
                    importModel.ErrorMessages.Add(new InvalidParentErrorMessage("Parent Invalid", Resources.ErrorMessageParentCostCodeInvalid));
                }
            }
        }

        public override void FinalValidations()
        {
            foreach (var importModel in Imports)
            {
                importModel.Children = Imports.Where(childModel => !childModel.IsRoot && childModel.ParentFullCode == importModel.FullCode).ToList();
            }

            // A child waiting for a parent that has an error would never be sent, so it fails
            // too, and so does its own subtree.
            foreach (var importModel in Imports.Where(model => model.ErrorMessages.Any(errorMessage => errorMessage.ErrorType == ErrorType.Error)))
            {
                importModel.Children.ForEach(_MarkSelfAndChildrenErrored);
            }
        }

        private static void _ValidateFormat(ImportCostCodeModel importModel)
        {
            // Walking from Tier 5 up to Tier 1, a blank tier after a filled one is a gap.
            var tiers = new List<string> { importModel.Division5, importModel.Division4, importModel.Division3, importModel.Division2, importModel.Division1 };
            var filledTierFound = false;
            foreach (var tier in tiers)
            {
                if (!string.IsNullOrWhiteSpace(tier))
                {
                    filledTierFound = true;
                }
                else if (filledTierFound)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Cost Code", ErrorType.Error, Resources.ErrorMessagesMustBeFilledFullyFromLeft));
                    break;
                }
            }
        }

        private static void _MarkSelfAndChildrenErrored(ImportCostCodeModel importModel)
        {
            // Children that have a ParentId do not wait for this parent, and a row already
            // marked has had its subtree marked.
            if (importModel.ParentId.HasValue || importModel.ErrorMessages.Any(errorMessage => errorMessage is InvalidParentErrorMessage))
            {
                return;
            }

            importModel.ErrorMessages.Add(new InvalidParentErrorMessage("Parent Invalid", Resources.ErrorMessageParentCostCodeInvalid));
            importModel.Children.ForEach(_MarkSelfAndChildrenErrored);
        }
    }
}
