/*
 * Checks imported contact rows and records each problem by appending to the row's ErrorMessages
 * instead of throwing, so one row can collect several errors. Checks between rows flag repeated
 * name and employee id combinations, and flag employee ids on rows not marked as employees. Checks
 * against existing data flag people who are already present and turn each work classification name
 * into an id stored on the row.
 */
using System;
using System.Collections.Generic;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using System.Linq;
using Veldalin.Imports.Properties;
using Veldalin.Utilities.Helpers;

namespace Veldalin.Imports.Holders
{
    public class ContactImportsHolder : ImportsHolder<ImportContactModel>
    {
        public ContactImportsHolder(IList<ImportContactModel> imports) : base(imports, true, ImportConstants.ImportAction.Add) { }

        public override void ValidateRecordsInternally() { }

        /// <summary>
        /// Duplicates are flagged before the employee id check, so one row can end up with both
        /// errors.
        /// </summary>
        public override void ValidateRecordsAgainstEachOther()
        {
            _CheckForDuplicates();
            foreach (var importModel in Imports.Where(_IsEmployeeIdIncorrectlyPresent))
            {
                importModel.ErrorMessages.Add(new ErrorMessage("Employee Id", ErrorType.Error, Resources.ErrorMessageEmployeeIdIssue));
            }
        }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            // Both keys must be present and their items must be exactly these tuple types;
            // otherwise the lookup or the Cast throws.
            var listOfPeople = comparisonListsDictionary[ListOfExistingFieldKeys.PEOPLE].Cast<(string firstName, string lastName, string employeeId)>().ToList();
            var listOfWorkClassifications = comparisonListsDictionary[ListOfExistingFieldKeys.WORK_CLASSIFICATIONS].Cast<(string name, long id)>().ToList();

            foreach (var importModel in Imports)
            {
                _CheckIfExists(importModel, listOfPeople);

                if (string.IsNullOrWhiteSpace(importModel.WorkClassification)) continue;
                // The comparison ignores spaces and case, so "Site Lead" matches "sitelead". When
                // nothing matches, FirstOrDefault returns the default tuple, whose name is null.
                var currentWorkClassification = listOfWorkClassifications.Where(wc => string.Equals(wc.name.Replace(" ", ""), importModel.WorkClassification.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();
                if (currentWorkClassification.name == null)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Work Classification", ErrorType.Error, Resources.ErrorMessageProblemAssociatingWorkClassification));
                    continue;
                }

                importModel.WorkClassificationId = currentWorkClassification.id;
            }
        }

        private void _CheckIfExists(ImportContactModel importModel, IEnumerable<(string firstName, string lastName, string employeeId)> listOfExistingPeople)
        {
            // A match needs all three fields to be equal under ==, which is ordinal and
            // case-sensitive.
            var matchingContact = listOfExistingPeople.FirstOrDefault(p => p.firstName == importModel.FirstName && p.lastName == importModel.LastName && p.employeeId == importModel.EmployeeId);

            if (matchingContact.firstName == null && matchingContact.lastName == null && matchingContact.employeeId == null) { return; }

            importModel.ErrorMessages.Add(new ErrorMessage("First Name", ErrorType.Error, Resources.ErrorMessageDuplicatePerson));
        }

        private void _CheckForDuplicates()
        {
            // Grouping on the value tuple matches rows only when all three strings are equal.
            // Every row in a group of two or more gets the error, not just the later copies.
            var groupOfDuplicates = Imports.GroupBy(i => (i.FirstName, i.LastName, i.EmployeeId)).Where(g => g.Count() > 1);

            foreach (var duplicate in groupOfDuplicates)
            {
                foreach (var importModel in duplicate)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Employee Id", ErrorType.Error, Resources.ErrorMessageDuplicatePerson));
                }
            }
        }

        private bool _IsEmployeeIdIncorrectlyPresent(ImportContactModel importModel)
        {
            // True when IsEmployeeOf does not parse to true but EmployeeId holds non-whitespace
            // text.
            return !StringHelper.ParseToBoolOrDefault(importModel.IsEmployeeOf) && !string.IsNullOrWhiteSpace(importModel.EmployeeId);
        }
    }
}
