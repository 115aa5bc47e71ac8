using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// A row that takes its place in a tree from its tiers, as cost codes and tiered segment items do.
    /// </summary>
    internal interface ITieredImportModel<T>
    {
        string FullCode { get; }

        string ParentFullCode { get; }

        bool IsRoot { get; }

        long? ParentId { get; set; }

        long? ServerId { get; set; }

        List<T> Children { get; set; }
    }

    /// <summary>
    /// The tree rules CostCodeImportsHolder and CustomSegmentsTieredHolder share.
    /// </summary>
    internal static class TieredImportsHolderHelper
    {
        /// <summary>
        /// Walking from the deepest tier up to the first, a blank tier after a filled one is a gap.
        /// </summary>
        internal static void ValidateFormat(BaseImportModel importModel, string column, params string[] tiersFromDeepest)
        {
            var filledTierFound = false;
            foreach (var tier in tiersFromDeepest)
            {
                if (!string.IsNullOrWhiteSpace(tier))
                {
                    filledTierFound = true;
                }
                else if (filledTierFound)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage(column, ErrorType.Error, Resources.ErrorMessagesMustBeFilledFullyFromLeft));
                    break;
                }
            }
        }

        /// <summary>
        /// The existing items are (Code, FullCode, ParentId, Id) tuples. A row whose FullCode is an
        /// existing item's keeps its id as ServerId with the given warning; a row whose parent exists
        /// gets the parent's id, and a row whose parent is neither existing nor in the file fails.
        /// </summary>
        internal static void ValidateAgainstExisting<T>(IList<T> imports, IList<object> existingItems, Func<T, ErrorMessage> overwriteWarning)
            where T : BaseImportModel, ITieredImportModel<T>
        {
            var listOfExistingItems = existingItems.Cast<(string Code, string FullCode, long? ParentId, long Id)>().ToList();

            foreach (var importModel in imports)
            {
                // Rows that already failed are neither matched nor given a parent.
                if (importModel.ErrorMessages.Any())
                {
                    continue;
                }

                // FullCode is compared exactly, as the upload matches it. A default tuple has a
                // null FullCode, which means no match.
                var existingItem = listOfExistingItems.FirstOrDefault(item => item.FullCode == importModel.FullCode);
                if (existingItem.FullCode != null)
                {
                    importModel.ServerId = existingItem.Id;
                    importModel.ErrorMessages.Add(overwriteWarning(importModel));
                }

                if (importModel.IsRoot)
                {
                    continue;
                }

                var existingParent = listOfExistingItems.FirstOrDefault(item => item.FullCode == importModel.ParentFullCode);
                if (existingParent.FullCode != null)
                {
                    importModel.ParentId = existingParent.Id;
                }
                else if (!imports.Any(parentModel => parentModel.FullCode == importModel.ParentFullCode))
                {
                    importModel.ErrorMessages.Add(new InvalidParentErrorMessage("Parent Invalid", Resources.ErrorMessageParentCostCodeInvalid));
                }
            }
        }

        /// <summary>
        /// Links each row to the children in the file that wait for it; a child waiting for a parent
        /// that has an error would never be sent, so it fails too, and so does its own subtree.
        /// </summary>
        internal static void FinalValidations<T>(IList<T> imports)
            where T : BaseImportModel, ITieredImportModel<T>
        {
            foreach (var importModel in imports)
            {
                importModel.Children = imports.Where(childModel => !childModel.IsRoot && childModel.ParentFullCode == importModel.FullCode).ToList();
            }

            foreach (var importModel in imports.Where(model => model.ErrorMessages.Any(errorMessage => errorMessage.ErrorType == ErrorType.Error)))
            {
                importModel.Children.ForEach(_MarkSelfAndChildrenErrored);
            }
        }

        private static void _MarkSelfAndChildrenErrored<T>(T importModel)
            where T : BaseImportModel, ITieredImportModel<T>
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
