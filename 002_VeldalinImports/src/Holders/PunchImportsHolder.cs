/*
 * Checks a batch of punch item import rows and fills in their lookup ids. Row checks add errors
 * when an impact field equals the known-yes value but its companion value is blank. A cross-row
 * check warns on every row whose punch item number repeats in the batch. A check against existing
 * data uses lookup lists from a dictionary, matches text case-insensitively, and either writes the
 * matching id onto the model or adds an error. Both the duplicate check and the existing-number
 * check use one helper that allows at most one number warning per row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;

namespace Veldalin.Imports.Holders
{
    public class PunchImportsHolder : ImportsHolder<ImportPunchModel>
    {
        /// <summary>
        /// Compared case-insensitively against both ScheduleImpact and CostImpact, so "YES_KNOWN"
        /// also matches.
        /// </summary>
        private const string _YES_KNOWN_VALUE = "yes_known";

        public PunchImportsHolder(IList<ImportPunchModel> imports) : base(imports, true, ImportConstants.ImportAction.Add)
        { }

        /// <summary>
        /// Each check adds one error to each offending row and leaves the other fields alone.
        /// </summary>
        public override void ValidateRecordsInternally()
        {
            _ScheduleImpactFieldsAgree();
            _CostImpactFieldsAgree();
        }

        public override void ValidateRecordsAgainstEachOther()
        {
            // Grouping uses PunchItemNumber as it stands when this runs. A value already rewritten
            // by ValidateAgainstExisting is grouped by its integer text.
            _CheckForDuplicates();
        }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            // All eight keys must be present, or the indexer throws KeyNotFoundException. Cast
            // throws InvalidCastException unless each element is exactly the stated tuple type.
            // Most lists are (name, id). Cost codes are read as (unused, code, id) and punch items
            // as (unused, number).
            var listOfPunchItemTypes = comparisonListsDictionary[ListOfExistingFieldKeys.PUNCH_ITEM_TYPES].Cast<(string, long)>().ToList();
            var listOfExistingTrades = comparisonListsDictionary[ListOfExistingFieldKeys.TRADES].Cast<(string, long)>().ToList();
            var listOfPotentialPunchItemAssignees = comparisonListsDictionary[ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_ASSIGNEES].Cast<(string, long)>().ToList();
            var listOfPotentialPunchItemManagers = comparisonListsDictionary[ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_MANAGERS].Cast<(string, long)>().ToList();
            var listOfExistingProjectCostCodes = comparisonListsDictionary[ListOfExistingFieldKeys.PROJECT_COST_CODES].Cast<(string, string, long)>().ToList();
            var listOfPotentialCreators = comparisonListsDictionary[ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_CREATORS].Cast<(string, long)>().ToList();
            var listOfPotentialFinalApprovers = comparisonListsDictionary[ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_FINAL_APPROVERS].Cast<(string, long)>().ToList();

            var listOfPunchItems = comparisonListsDictionary[ListOfExistingFieldKeys.PUNCH_ITEMS].Cast<(string, int)>().ToList();

            foreach (var model in Imports)
            {
                // FirstOrDefault on a value tuple gives a default tuple whose Item1 is null, which
                // is why the branches below test Item1 for "not found". A blank field gets neither
                // an error nor an id.
                var punchItemTypeTuple = listOfPunchItemTypes.FirstOrDefault(type =>
                    string.Equals(type.Item1, model.PunchItemType?.Trim(), System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.PunchItemType) && punchItemTypeTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Punch Item Type", ErrorType.Error, Resources.ErrorMessageInvalidPunchItemType));
                } 
                else if (!string.IsNullOrWhiteSpace(model.PunchItemType) && punchItemTypeTuple.Item1 != null)
                {
                    model.PunchItemTypeId = punchItemTypeTuple.Item2;
                }

                var matchingTradeTuple = listOfExistingTrades.FirstOrDefault(tradeTuple =>
                    string.Equals(tradeTuple.Item1, model.Trade?.Trim(), System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.Trade) && matchingTradeTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Trade: " + model.Trade, ErrorType.Error, Resources.ErrorMessageMustBeOneExistingTrade));
                }
                else if (!string.IsNullOrWhiteSpace(model.Trade) && matchingTradeTuple.Item1 != null)
                {
                    model.TradeId = matchingTradeTuple.Item2;
                }

                if (!string.IsNullOrWhiteSpace(model.AssignedTo))
                {
                    // Each split value is matched on its own. An unknown name adds an error, but
                    // matched names are still added to AssigneeIds, so a row can end up with a
                    // partial list plus errors.
                    foreach (var assignee in CharacterFixer.SplitField(model.AssignedTo))
                    {
                        var matchingAssigneeTuple = listOfPotentialPunchItemAssignees.FirstOrDefault(assigneeTuple =>
                            string.Equals(assigneeTuple.Item1, assignee, System.StringComparison.OrdinalIgnoreCase));

                        if (matchingAssigneeTuple.Item1 == null)
                        {
                            model.ErrorMessages.Add(new ErrorMessage(assignee, ErrorType.Error, Resources.ErrorMessageInvalidAssignee));
                        }
                        else
                        {
                            model.AssigneeIds.Add(matchingAssigneeTuple.Item2);
                        }
                    }
                }

                // Unlike type and trade, the cost code is not trimmed before comparison, so
                // surrounding spaces cause a mismatch. The code is matched on Item2 and the id is
                // taken from Item3.
                var matchingCostCodeTuple = listOfExistingProjectCostCodes.FirstOrDefault(costCodeTuple =>
                    string.Equals(costCodeTuple.Item2, model.CostCode, System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.CostCode) && matchingCostCodeTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Cost Code", ErrorType.Error, Resources.ErrorMessageInvalidCostCode));
                }
                else if (!string.IsNullOrWhiteSpace(model.CostCode) && matchingCostCodeTuple.Item1 != null)
                {
                    model.CostCodeId = matchingCostCodeTuple.Item3;
                }

                // decimal.TryParse uses the current culture. For example, "12.7" parses to 12.7,
                // the cast truncates it to 12, and the model's number becomes "12". Text such as
                // "abc" or "1e3" skips this block entirely.
                if (!string.IsNullOrWhiteSpace(model.PunchItemNumber)
                    && decimal.TryParse(model.PunchItemNumber, out var punchItemNumberDecimal)
                    && punchItemNumberDecimal >= int.MinValue && punchItemNumberDecimal <= int.MaxValue)
                {
                    var punchItemNumber = (int)punchItemNumberDecimal;
                    model.PunchItemNumber = punchItemNumber.ToString(CultureInfo.CurrentCulture);
                    // Only a number that parses as a decimal within the int range is checked
                    // against existing items; anything else passes without a warning.
                    var punchItemExists = listOfPunchItems.Any(existingPunchItem => existingPunchItem.Item2 == punchItemNumber);
                    if (punchItemExists) 
                    {
                        _TryAddExistingPunchItemNumberWarningMessage(model);
                    }
                }

                // Manager, creator and final approver are compared without trimming, so leading or
                // trailing spaces in the import cause an error.
                var punchItemManagerTuple = listOfPotentialPunchItemManagers.FirstOrDefault(i =>
                    string.Equals(i.Item1, model.PunchItemManager, System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.PunchItemManager) && punchItemManagerTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Punch Item Manager", ErrorType.Error, Resources.ErrorMessageInvalidPunchItemManager));
                } 
                else if (!string.IsNullOrWhiteSpace(model.PunchItemManager) && punchItemManagerTuple.Item1 != null)
                {
                    model.PunchItemManagerId = punchItemManagerTuple.Item2;
                }

                var createdByTuple = listOfPotentialCreators.FirstOrDefault(i =>
                    string.Equals(i.Item1, model.CreatedBy, System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.CreatedBy) && createdByTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Created By", ErrorType.Error, Resources.ErrorMessageInvalidCreator));
                }
                else if (!string.IsNullOrWhiteSpace(model.CreatedBy) && createdByTuple.Item1 != null)
                {
                    model.CreatedById = createdByTuple.Item2;
                }

                var finalApproverTuple = listOfPotentialFinalApprovers.FirstOrDefault(i =>
                    string.Equals(i.Item1, model.FinalApprover, System.StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(model.FinalApprover) && finalApproverTuple.Item1 == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("Final Approver", ErrorType.Error, Resources.ErrorMessageInvalidFinalApprover));
                }
                else if (!string.IsNullOrWhiteSpace(model.FinalApprover) && finalApproverTuple.Item1 != null)
                {
                    model.FinalApproverId = finalApproverTuple.Item2;
                }

            }
        }

        /// <summary>
        /// Only rows with a non-empty number take part.
        /// </summary>
        private void _CheckForDuplicates()
        {
            // GroupBy on the raw string is ordinal and case-sensitive, so "7" and "07" fall into
            // different groups. Blank numbers made of spaces are not filtered out and can group
            // together.
            var groupedImports = Imports.Where(importModel => !string.IsNullOrEmpty(importModel.PunchItemNumber)).GroupBy(i => i.PunchItemNumber).Where(g => g.Count() > 1);
            // Every row in a repeated group is warned, including the first occurrence, not just
            // the later ones.
            foreach (var importModel in groupedImports.SelectMany(g => g))
            {
                _TryAddExistingPunchItemNumberWarningMessage(importModel);
            }
        }

        private void _ScheduleImpactFieldsAgree()
        {
            // Only blank or whitespace days text is flagged. The days value is not parsed, so a
            // non-numeric entry passes here.
            var scheduleImpactImports = Imports.Where(importModel => string.Equals(importModel.ScheduleImpact, _YES_KNOWN_VALUE, System.StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(importModel.ScheduleImpactDays));
            foreach (var importModel in scheduleImpactImports)
            {
                importModel.ErrorMessages.Add(new ErrorMessage("Schedule Impact Days", ErrorType.Error, Resources.ErrorMessageScheduleImpactDaysNeeded));
            }
        }

        private void _CostImpactFieldsAgree()
        {
            // Mirrors the schedule check: an amount that is present but not a number is not
            // caught.
            var costImpactImports = Imports.Where(
                importModel => 
                    string.Equals(importModel.CostImpact, _YES_KNOWN_VALUE, System.StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(importModel.CostImpactAmount)
            );

            foreach (var importModel in costImpactImports) 
            {
                importModel.ErrorMessages.Add(new ErrorMessage("Cost Impact Amount", ErrorType.Error, Resources.ErrorMessageCostImpactAmountNeeded));
            }
        }

        /// <summary>
        /// A row can be both duplicated in the batch and already existing, yet it gets a single
        /// warning, because an existing warning of this type stops a second one from being added.
        /// </summary>
        private static void _TryAddExistingPunchItemNumberWarningMessage(ImportPunchModel importModel)
        {
            // The message is built before the check, so it is discarded whenever the row already
            // carries one.
            var existingPunchItemErrorMessage = new ExistingPunchItemNumberWarningMessage(importModel);
            if (importModel.ErrorMessages.Any(em => em is ExistingPunchItemNumberWarningMessage))
            {
                return;
            }
            importModel.ErrorMessages.Add(existingPunchItemErrorMessage);
        }
    }
}
