using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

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
                _ValidateFormat(importModel);
            }
        }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            var listOfCustomTieredSegments = comparisonListsDictionary["listOfCustomTieredSegments"].Cast<(string Code, string PathCode, long? ParentId, long Id)>().ToList();

            foreach (var importModel in Imports)
            {
                // Rows that already failed are neither matched nor given a parent.
                if (importModel.ErrorMessages.Any())
                {
                    continue;
                }

                // PathCode is compared exactly, as the upload matches it. A default tuple has a
                // null PathCode, which means no match.
                var existingItem = listOfCustomTieredSegments.FirstOrDefault(item => item.PathCode == importModel.FullCode);
                if (existingItem.PathCode != null)
                {
                    importModel.ServerId = existingItem.Id;
                    importModel.ErrorMessages.Add(new OverwriteCustomSegmentWarningMessage("Code", importModel.FullCode));
                }

                if (importModel.IsRoot)
                {
                    continue;
                }

                var existingParent = listOfCustomTieredSegments.FirstOrDefault(item => item.PathCode == importModel.ParentFullCode);
                if (existingParent.PathCode != null)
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

        private static void _ValidateFormat(ImportSegmentItemTieredModel importModel)
        {
            // Walking from Level 5 up to Level 1, a blank level after a filled one is a gap.
            var levels = new List<string> { importModel.Division5, importModel.Division4, importModel.Division3, importModel.Division2, importModel.Division1 };
            var filledLevelFound = false;
            foreach (var level in levels)
            {
                if (!string.IsNullOrWhiteSpace(level))
                {
                    filledLevelFound = true;
                }
                else if (filledLevelFound)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Code", ErrorType.Error, Resources.ErrorMessagesMustBeFilledFullyFromLeft));
                    break;
                }
            }
        }

        private static void _MarkSelfAndChildrenErrored(ImportSegmentItemTieredModel importModel)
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
