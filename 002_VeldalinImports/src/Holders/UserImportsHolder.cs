/*
 * Validates a batch of user import rows in three passes and records problems on each row's
 * ErrorMessages list instead of throwing. ValidateRecordsInternally checks each row's email format
 * alone, ValidateRecordsAgainstEachOther compares rows within the batch, and
 * ValidateAgainstExisting matches rows against lookup lists passed in a dictionary. When a lookup
 * name matches, the found id is written back onto the row (permission templates, work
 * classification). The only state the passes share is the Imports collection and the
 * IsProjectLevel and ImportAction values handed to the base constructor.
 */
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Utilities.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldalin.Imports.Holders
{
    public class UserImportsHolder : ImportsHolder<ImportUserModel>
    {
        #region Constructors

        public UserImportsHolder(IList<ImportUserModel> imports, bool isProjectLevel, ImportConstants.ImportAction importAction) : base(imports, isProjectLevel, importAction) { }

        #endregion

        #region Public Methods

        public override void ValidateRecordsInternally()
        {
            string regexPattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";

            // Matched against the lower-cased address, so upper-case forms of these letters are
            // caught too.
            char[] invalidChars = { 'á', 'é', 'í', 'ó', 'ú', 'ñ', 'ç', 'â', 'ê', 'ô', 'à', 'è', 'ì', 'ò', 'ù', 'ä', 'ë', 'ï', 'ö', 'ü', 'ã', 'õ', 'œ', 'æ', 'ß' };

            foreach (ImportUserModel importModel in Imports)
            {
                // Null or empty emails skip this check entirely, so a missing email adds no error
                // here.
                if (!string.IsNullOrEmpty(importModel.EmailAddress) && (!Regex.IsMatch(importModel.EmailAddress, regexPattern) || importModel.EmailAddress.ToLower().Any(c => invalidChars.Contains(c))))
                {
                    importModel.ErrorMessages.Add(new Models.ErrorMessages.ErrorMessage("Email Address", Models.ErrorMessages.ErrorType.Error, Resources.ValidationAttributeMessageInvalidEmail));
                }
            }
        }

        public override void ValidateRecordsAgainstEachOther()
        {
            // Duplicate flags are added before the employee id check, so one row can carry both
            // errors.
            _CheckForDuplicates();

            // Materialised with ToList so the filter has finished before any row's error list is
            // changed.
            List<ImportUserModel> userModelsWithIrrelevantEmployeeId = Imports.Where(_IsEmployeeIdIncorrectlyPresent).ToList();
            foreach (ImportUserModel importModel in userModelsWithIrrelevantEmployeeId)
            {
                importModel.ErrorMessages.Add(new ErrorMessage("Employee Id", ErrorType.Error, Resources.ErrorMessageEmployeeIdIssue));
            }
        }

        /// <summary>
        /// Checks to make sure inputs in the import match/exist in Veldalin and flags users whose email address already exists.
        /// </summary>
        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            // Each entry of the dictionary is indexed directly, so all six keys must be present or
            // the Dictionary indexer throws KeyNotFoundException; Cast also throws if an element
            // is not exactly the stated tuple or type.
            List<(string Name, long Id, bool? IsDefault)> listOfExistingPermissions = comparisonListsDictionary[ListOfExistingFieldKeys.PERMISSIONS].Cast<(string, long, bool?)>().ToList();
            List<string> listOfExistingEmails = comparisonListsDictionary[ListOfExistingFieldKeys.USERS_EMAIL_ADDRESSES].Cast<string>().ToList();
            // Vendor names are trimmed here so the comparison further down can trim only the
            // import side.
            List<(string Name, long Id)> listOfExistingVendors = comparisonListsDictionary[ListOfExistingFieldKeys.VENDORS].Cast<(string Name, long Id)>().Select(v => (v.Name.Trim(), v.Id)).ToList();
            List<Region> listOfExistingRegions = comparisonListsDictionary[ListOfExistingFieldKeys.REGIONS_AND_SUBREGIONS].Cast<Region>().ToList();
            List<(string Name, long Id)> listOfCompanyExistingPermissions = comparisonListsDictionary[ListOfExistingFieldKeys.COMPANY_PERMISSIONS].Cast<(string, long)>().ToList();
            List<(string Name, long Id)> listOfWorkClassifications = comparisonListsDictionary[ListOfExistingFieldKeys.WORK_CLASSIFICATIONS].Cast<(string, long)>().ToList();

            //update Import objects with required properties from existing data, where they exist
            foreach (var importModel in Imports)
            {
                //permission template, to be added to individual user request body

                if (!string.IsNullOrWhiteSpace(importModel.DefaultPermissionTemplate))
                {
                    // Names are compared with all spaces removed and case ignored, so "Site Admin"
                    // matches "siteadmin".
                    var permissionMatches = listOfExistingPermissions.Where(permission => string.Equals(permission.Name.Replace(" ", ""), importModel.DefaultPermissionTemplate.Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase)).ToList();
                    if (!permissionMatches.Any())
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage(Resources.PermissionTemplate, ErrorType.Error, Resources.ErrorMessageNonexistantPermissionTemplate));
                    }
                    else if (IsProjectLevel)
                    {
                        // FirstOrDefault on a value tuple returns a default tuple whose Name is
                        // null, so the Name != null checks below mean "a match was found".
                        var permMatch = permissionMatches.FirstOrDefault(permission => permission.IsDefault == true);
                        if (permMatch.Name != null)
                        {
                            importModel.ProjectPermissionTemplateId = permMatch.Id;
                        }
                        else
                        {
                            // Project level prefers a template with IsDefault true and falls back
                            // to IsDefault false; matches whose IsDefault is null are never
                            // chosen, so such a row gets neither an id nor an error.
                            var nonDefaultPermMatch = permissionMatches.FirstOrDefault(permission => permission.IsDefault == false);
                            if (nonDefaultPermMatch.Name != null)
                            {
                                importModel.ProjectPermissionTemplateId = nonDefaultPermMatch.Id;
                            }
                        }
                    }
                    else
                    {
                        // Company level accepts only IsDefault false templates.
                        var defaultPermMatch = permissionMatches.FirstOrDefault(permission => permission.IsDefault == false);
                        if (defaultPermMatch.Name != null)
                        {
                            importModel.DefaultPermissionTemplateIdCompany = defaultPermMatch.Id;
                        }
                        else
                        {
                            //non default project permission template at company level, default value that doesn't apply
                            //set an error to notify the user, since this is unnacceptable and we won't go to the bother of checking for the 
                            //appropriate company default value equivalent to whatever project permission template name they use.
                            var badMatch = permissionMatches.FirstOrDefault(permission => permission.IsDefault == true);
                            // Reached only when no IsDefault false match exists; an IsDefault true
                            // match then yields the project-specific error, while null-only
                            // matches pass silently.
                            if (badMatch.Name != null)
                            {
                                importModel.ErrorMessages.Add(new ErrorMessage(Resources.PermissionTemplate, ErrorType.Error, Resources.ErrorMessageProjectSpecificPermissionTemplate));
                            }
                        }
                    }
                }

                //if email address already exists for a user
                if (!string.IsNullOrWhiteSpace(importModel.EmailAddress) && listOfExistingEmails.Contains(importModel.EmailAddress, System.StringComparer.OrdinalIgnoreCase))
                {
                    if (ImportAction == ImportConstants.ImportAction.ImportContacts)
                    {
                        // For contact imports the existing email is an error; for other actions it
                        // is a warning carrying the address.
                        importModel.ErrorMessages.Add(new OverwriteContactErrorMessage("Email Address"));
                    }
                    else
                    {
                        importModel.ErrorMessages.Add(new OverwriteUserWarningMessage("Email Address", importModel.EmailAddress));
                    }
                }

                //if vendor doesn't already exist for a user or being created as part of this procedure
                if (!string.IsNullOrWhiteSpace(importModel.Company) && !listOfExistingVendors.Any(v => v.Name == importModel.Company.Trim()))
                {
                    importModel.ErrorMessages.Add(new NewCompanyWarningMessage("Company", importModel.Company));
                }

                //permission template, to be added to individual user request body
                if (!string.IsNullOrWhiteSpace(importModel.CompanyPermissionTemplate))
                {
                    var companyPermissionMatches = listOfCompanyExistingPermissions.Where(permission => string.Equals(permission.Name.Replace(" ", ""), importModel.CompanyPermissionTemplate.Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase)).ToList();
                    // When several company templates match after space removal, the first in list
                    // order supplies the id.
                    var match = companyPermissionMatches.FirstOrDefault();
                    if (match.Name == null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage(Resources.CompanyPermissionTemplate, ErrorType.Error, Resources.ErrorMessageNonexistantCompanyPermissionTemplate));
                    }
                    else
                    {
                        importModel.CompanyPermissionTemplateId = match.Id;
                    }
                }

                //WC, to be added to individual user request body
                if (!string.IsNullOrWhiteSpace(importModel.WorkClassification))
                {
                    // Same space-removing, case-insensitive match as the templates; the first
                    // match supplies WorkClassificationId.
                    var classMatch = listOfWorkClassifications.Where(wc => string.Equals(wc.Name.Replace(" ", ""), importModel.WorkClassification.Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();
                    if (classMatch.Name == null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Work Classification", ErrorType.Error, Resources.ErrorMessageProblemAssociatingWorkClassification));
                    }
                    else
                    {
                        importModel.WorkClassificationId = classMatch.Id;
                    }
                }

                //CountryStateValidator used to verify if the country and state specified are supported
                CountryStateValidator.Validate(importModel, model => model.Country, model => model.State, listOfExistingRegions);
            }
        }

        #endregion

        #region Private Methods

        private void _CheckForDuplicates()
        {
            IEnumerable<IGrouping<string, ImportUserModel>> duplicates = Imports
                .Where(importModel => !string.IsNullOrEmpty(importModel.EmailAddress))
                .GroupBy(i => i.EmailAddress)
                .Where(g => g.Count() > 1);

            // Every row of a repeated email is flagged, including the first: three rows sharing
            // one address get three errors.
            foreach (ImportUserModel importModel in duplicates.SelectMany(i => i))
            {
                importModel.ErrorMessages.Add(new ErrorMessage("Email Address", ErrorType.Error, Resources.ErrorMessageDuplicateEmail));
            }
        }

        private bool _IsEmployeeIdIncorrectlyPresent(ImportUserModel importModel)
        {
            // A row is flagged only when the helper yields false for IsEmployeeOf and EmployeeId
            // has non-whitespace text; an empty EmployeeId is never flagged.
            return !StringHelper.ParseToBoolOrDefault(importModel.IsEmployeeOf) && !string.IsNullOrWhiteSpace(importModel.EmployeeId);
        }

        #endregion
    }
}
