/*
 * Checks a contact import against the project's existing data by loading that data from the
 * Veldalin API and passing it to the shared Validator. The project people request always starts
 * first. The company's work classifications are requested only when some imported contact names
 * one. Both requests run at the same time and are awaited before the lookup dictionary is built.
 * The validator then reads each list under its ListOfExistingFieldKeys key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;

namespace Imports.Services.Validators
{
    public class ContactValidationService : ValidationService<ContactImportsHolder>
    {
        public ContactValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient) : base(applicationState, veldalinClient) { }

        public override async Task ValidateAsync(ContactImportsHolder contactImportHolder)
        {
            var listProjectPeopleTask = _veldalinClient.People.ListAllProjectPeopleAsync(_applicationState.Project.Id);

            Task<Veldalin.Api.Wrappers.IVeldalinResponse<System.Collections.Generic.IList<WorkClassification>>> workClassificationsTask = null;
            // Skipping the request leaves the list below empty; since no row gives a
            // classification, the validator has nothing to match it against.
            if (_HasWorkClassification(contactImportHolder))
            {
                workClassificationsTask = _veldalinClient.WorkClassifications.ListAsync(_applicationState.Company.Id);
            }

            var existingWorkClassifications = new List<(string Name, long Id)>();
            if (workClassificationsTask != null)
            {
                var workClassificationsResponses = await workClassificationsTask.ConfigureAwait(false);
                existingWorkClassifications = workClassificationsResponses.ResponseObject.Select(wc => (wc.Name, wc.Id)).ToList();
            }

            // People become (FirstName, LastName, EmployeeId) tuples, so the validator can match a
            // contact by name or by employee ID.
            var listProjectPeople = (await listProjectPeopleTask.ConfigureAwait(false)).Select(person => (person.FirstName, person.LastName, person.EmployeeId)).ToList<(string FirstName, string LastName, string EmployeeId)>();

            // Both keys are always present, so the validator gets an empty list rather than a
            // missing key when nothing was fetched.
            var persistedDictionary = new Dictionary<string, IList<object>>
                {
                    { ListOfExistingFieldKeys.PEOPLE, listProjectPeople.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.WORK_CLASSIFICATIONS, existingWorkClassifications.Cast<object>().ToList() },
                };

            Validator.Validate(contactImportHolder, persistedDictionary);
        }

        private static bool _HasWorkClassification(ContactImportsHolder contactImportHolder)
        {
            return contactImportHolder.Imports.Any(contact => !string.IsNullOrWhiteSpace(contact.WorkClassification));
        }
    }
}
