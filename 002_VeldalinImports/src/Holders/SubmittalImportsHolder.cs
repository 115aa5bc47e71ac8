/*
 * Checks imported submittal rows against lists of existing project records supplied by the caller.
 * It adds error messages to each row that fails a check and copies the ids of matched records onto
 * the row. The holder is always built with the add action, and its internal and cross-record hooks
 * are empty, so all the work happens in ValidateAgainstExisting. That method converts the
 * comparison dictionary into typed tuple lists once, then runs every field check on each import in
 * turn. A failed check adds a message and the loop moves on rather than stopping at the first
 * error.
 */
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldalin.Imports.Holders
{
    public class SubmittalImportsHolder : ImportsHolder<ImportSubmittalModel>
    {
        /// <summary>
        /// Removes every ordinary space (not tabs or other whitespace) from both strings, then
        /// compares them ordinally ignoring case, so "03 30 00" matches "033000". Both arguments
        /// must be non-null, because Replace is called on each one.
        /// </summary>
        private static class IgnoreWhitespaceStringComparer
        {
            public static bool Compare(string x, string y)
            {
                return string.Equals(x.Replace(" ", string.Empty), y.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Passes the rows to the base class together with true and the Add import action; every
        /// submittal import built here uses that action.
        /// </summary>
        public SubmittalImportsHolder(IList<ImportSubmittalModel> imports) : base(imports, true, ImportConstants.ImportAction.Add)
        {
        }

        /// <summary>
        /// Left empty, so this stage adds no messages for submittal rows.
        /// </summary>
        public override void ValidateRecordsInternally()
        {
        }

        /// <summary>
        /// Left empty, so rows are never checked against each other here, and duplicate rows are
        /// not flagged by this class.
        /// </summary>
        public override void ValidateRecordsAgainstEachOther()
        {
        }

        /// <summary>
        /// Holds data about the lists of objects that exist to validate this import against in any ways.
        /// </summary>
        /// <param name="comparisonListsDictionary">
        /// A collection of values that should be <see cref="string"/> constant values corresponding to different things to compare.
        /// Then the corresponding <see cref="IList{T}"/> of objects that are provided to compare against.
        /// </param>
        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            // Existing Users
            List<(string userEmailAddress, long id)> listOfExistingUsersEmailAddresses = comparisonListsDictionary[ListOfExistingFieldKeys.USERS_EMAIL_ADDRESSES].Cast<(string EmailAddress, long Id)>().ToList();
            // Existing Spec Sections
            List<(string number, long id)> listOfExistingSpecificationSections = comparisonListsDictionary[ListOfExistingFieldKeys.SPECIFICATION_SECTIONS].Cast<(string number, long id)>().ToList();
            // Existing Packages
            List<(string number, string title, long? specSectionId, long id)> listofExistingSubmittalPackages = comparisonListsDictionary["listofExistingSubmittalPackages"].Cast<(string number, string title, long? specSectionId, long id)>().ToList();
            // Existing Locations
            List<(long id, string name)> listOfExistingProjectLocations = comparisonListsDictionary[ListOfExistingFieldKeys.PROJECT_LOCATIONS].Cast<(long id, string name)>().ToList();
            // Existing Potential Responsible Contractors
            List<(string name, long id)> listOfPotentialResponsibleContractors = comparisonListsDictionary[ListOfExistingFieldKeys.RESPONSIBLE_CONTRACTORS].Cast<(string name, long id)>().ToList();
            // Existing Submittal Statuses
            List<(long id, string name)> listOfExistingSubmittalStatuses = comparisonListsDictionary[ListOfExistingFieldKeys.SUBMITTAL_STATUSES].Cast<(long id, string name)>().ToList();
            // Existing Submittal Types
            List<(string name, string value)> listOfExistingSubmittalTypes = comparisonListsDictionary[ListOfExistingFieldKeys.SUBMITTAL_TYPES].Cast<(string name, string value)>().ToList();
            // Existing Area Titles
            List<string> listOfSpecificationAreas = comparisonListsDictionary[ListOfExistingFieldKeys.SPECIFICATION_AREAS].Cast<string>().ToList();
            // Existing Spec Area + Section combinations
            List<(string, string)> listOfSpecAreaSectionByLabel = comparisonListsDictionary[ListOfExistingFieldKeys.SPEC_AREA_SECTION_BY_LABEL].Cast<(string area, string specSectionNumber)>().ToList();

            // Each list above reads a key the dictionary must contain, or the indexer throws
            // before any row is checked. Cast also throws unless every entry is boxed as exactly
            // the tuple type requested.
            foreach (ImportSubmittalModel importModel in Imports)
            {
                #region User Validation

                // Empty or whitespace-only fields are treated as optional and skip the lookup. The
                // other single-field checks below follow the same rule.
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalManager))
                {
                    // Verify SubmittalManager exists
                    var manager = listOfExistingUsersEmailAddresses.FirstOrDefault(user => string.Equals(importModel.SubmittalManager, user.userEmailAddress, StringComparison.OrdinalIgnoreCase));
                    // FirstOrDefault on a list of value tuples returns a default tuple (null
                    // email, id 0) when nothing matches, so a null email means "not found".
                    if (manager.userEmailAddress is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Submittal Manager", ErrorType.Error, Resources.ErrorMessageInvalidUser));
                    }
                    else
                    {
                        // The id is only assigned on a match, so a row with an unknown manager
                        // keeps whatever SubmittalManagerId it already had.
                        importModel.SubmittalManagerId = manager.id;
                    }
                }

                #endregion User Validation

                #region Location Validation

                // The name must match exactly apart from case, with no trimming, so " Lobby" does
                // not match "Lobby".
                if (!string.IsNullOrWhiteSpace(importModel.Location))
                {
                    // Verify Location exists
                    var projectLocation = listOfExistingProjectLocations.FirstOrDefault(location => string.Equals(importModel.Location, location.name, StringComparison.OrdinalIgnoreCase));
                    // As with users, a default tuple with a null name signals that no location
                    // matched.
                    if (projectLocation.name is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Location", ErrorType.Error, Resources.ErrorMessageLocationMustExist));
                    }
                    else
                    {
                        importModel.LocationId = projectLocation.id;
                    }
                }

                #endregion Location Validation

                #region Submittal Status Validation

                // Statuses are matched by name, ignoring case, and the matched id is stored in
                // StatusId.
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalStatus))
                {
                    // Verify SubmittalStatus exists
                    var status = listOfExistingSubmittalStatuses.FirstOrDefault(item => string.Equals(importModel.SubmittalStatus, item.name, StringComparison.OrdinalIgnoreCase));
                    if (status.name is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Submittal Status", ErrorType.Error, Resources.ErrorMessageSubmittalStatusMustExist));
                    }
                    else
                    {
                        importModel.StatusId = status.id;
                    }
                }

                #endregion Submittal Status Validation

                #region Submittal Type Validation

                // The row is compared with the tuple's value element, not its name. Only existence
                // is checked, and no id is copied back.
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalType))
                {
                    // Verify SubmittalType exists
                    var submittalType = listOfExistingSubmittalTypes.FirstOrDefault(item => string.Equals(importModel.SubmittalType, item.value, StringComparison.OrdinalIgnoreCase));
                    if (submittalType.value is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Submittal Type", ErrorType.Error, Resources.ErrorMessageSubmittalTypeMustExist));
                    }
                }

                #endregion Submittal Type Validation

                #region Responsible Contractor Validation

                // A match on contractor name, ignoring case, supplies ResponsibleContractorId. An
                // unknown name reports a company-must-exist error.
                if (!string.IsNullOrWhiteSpace(importModel.ResponsibleContractor))
                {
                    // Verify ResponsibleContractor exists
                    var responsibleContractor = listOfPotentialResponsibleContractors.FirstOrDefault(contractor => string.Equals(importModel.ResponsibleContractor, contractor.name, StringComparison.OrdinalIgnoreCase));
                    if (responsibleContractor.name is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Responsible Contractor Name", ErrorType.Error, Resources.ErrorMessageCompanyMustExist));
                    }
                    else
                    {
                        importModel.ResponsibleContractorId = responsibleContractor.id;
                    }
                }

                #endregion Responsible Contractor Validation

                #region Area Spec Validation

                if (!string.IsNullOrWhiteSpace(importModel.SpecSectionArea))
                {
                    // Verify Area exists
                    var area = importModel.SpecSectionArea.Trim();
                    if (!listOfSpecificationAreas.Any(a => string.Equals(a, area, StringComparison.OrdinalIgnoreCase)))
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Area Spec", ErrorType.Error, Resources.AreaDoesNotExist));
                    }
                }

                #endregion Area Spec Validation

                #region Spec Section Validation

                // Spec section numbers use the space-insensitive comparer, so differently spaced
                // numbers still resolve to the same section.
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalSpecSectionNumber))
                {
                    // Verify Spec Section exists
                    var submittalSpecSection = listOfExistingSpecificationSections.FirstOrDefault(specSection => IgnoreWhitespaceStringComparer.Compare(importModel.SubmittalSpecSectionNumber, specSection.number));
                    if (submittalSpecSection.number is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Submittal Spec Section Number", ErrorType.Error, Resources.ErrorMessageSpecSectionMustExist));
                    }
                    else
                    {
                        importModel.SubmittalSpecSectionId = submittalSpecSection.id;
                    }
                }

                #endregion Spec Section Validation

                #region Package Validation
                // Four presence flags drive the package rules below; whitespace-only counts as
                // absent.
                bool packageNumberExists = !string.IsNullOrWhiteSpace(importModel.PackageNumber);
                bool packageTitleExists = !string.IsNullOrWhiteSpace(importModel.PackageTitle);
                bool packageSpecSectionNumberExists = !string.IsNullOrWhiteSpace(importModel.PackageSpecSectionNumber);
                bool packageSpecSectionDescriptionExists = !string.IsNullOrWhiteSpace(importModel.PackageSpecSectionDescription);

                // Package number and title must be given together. At most one of these two errors
                // is added, on the field that is missing.
                if (packageNumberExists && !packageTitleExists)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Package Title", ErrorType.Error, Resources.ErrorMessagePackageTitleRequiredIfPackageNumberPresent));
                }
                else if (packageTitleExists && !packageNumberExists)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Package Number", ErrorType.Error, Resources.ErrorMessagePackageNumberRequiredIfPackageTitlePresent));
                }

                // Section number and description must also be paired. The third branch only runs
                // when both section fields are present but neither package number nor title is.
                // For example, section fields plus a number alone were already flagged above and
                // are not flagged again here.
                if (packageSpecSectionNumberExists && !packageSpecSectionDescriptionExists)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Package Spec Section Description", ErrorType.Error, Resources.ErrorMessagePackageSpecSectionDescRequiredIfPackageSpecSectionNumPresent));
                }
                else if (packageSpecSectionDescriptionExists && !packageSpecSectionNumberExists)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Package Spec Section Number", ErrorType.Error, Resources.ErrorMessagePackageSpecSectionNumRequiredIfPackageSpecSectionDescPresent));
                }
                else if (packageSpecSectionDescriptionExists && packageSpecSectionNumberExists && !packageNumberExists && !packageTitleExists)
                {
                    importModel.ErrorMessages.Add(new ErrorMessage("Package Title", ErrorType.Error, Resources.ErrorMessagePackageNumAndPackageTitleRequiredIfPackageSpecSectionNumAndDescPresent));
                }

                // A lookup only happens when all four fields are present, or when number and title
                // are present with no section fields. Any other mix has already produced a pairing
                // error and skips the lookup.
                if (packageNumberExists && packageTitleExists && packageSpecSectionNumberExists && packageSpecSectionDescriptionExists)
                {
                    // Pkg # exists, Pkg Title exists, Pkg Spec Section # exists, Pkg Spec Section Desc exists
                    // first validate the package SPEC SECTION by NUMBER
                    var packageSpecSection = listOfExistingSpecificationSections.FirstOrDefault(specSection => IgnoreWhitespaceStringComparer.Compare(importModel.PackageSpecSectionNumber, specSection.number));
                    // The package's section is resolved by number against the same section list
                    // used for the submittal. The section description is never compared with
                    // anything.
                    if (packageSpecSection.number is null)
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage("Package Spec Section Number", ErrorType.Error, Resources.ErrorMessageSpecSectionMustExist));
                    }
                    else
                    {
                        // This id must be set before the package search, because the predicate
                        // compares it with each package's specSectionId. A package with the same
                        // number and title under another section therefore does not match.
                        importModel.PackageSpecSectionId = packageSpecSection.id;
                        // then validate the package TITLE
                        var matchingPackage = listofExistingSubmittalPackages.FirstOrDefault(package => string.Equals(importModel.PackageNumber, package.number, StringComparison.OrdinalIgnoreCase) && string.Equals(importModel.PackageTitle, package.title, StringComparison.OrdinalIgnoreCase) && importModel.PackageSpecSectionId == package.specSectionId);
                        if (matchingPackage.number is null)
                        {
                            // A package with no existing match gets a NewPackageWarningMessage
                            // built from the package number instead of a must-exist error, and
                            // PackageId stays unset.
                            importModel.ErrorMessages.Add(new NewPackageWarningMessage(importModel.PackageNumber));
                        }
                        else
                        {
                            importModel.PackageId = matchingPackage.id;
                        }
                    }
                }
                else if (packageNumberExists && packageTitleExists && !packageSpecSectionNumberExists && !packageSpecSectionDescriptionExists)
                {
                    // Pkg # exists, Pkg Title exists, Pkg Spec Section # DNE, Pkg Spec Section Desc DNE
                    // validate the package TITLE
                    var package = listofExistingSubmittalPackages.FirstOrDefault(existingPackage => string.Equals(importModel.PackageNumber, existingPackage.number, StringComparison.OrdinalIgnoreCase) && string.Equals(importModel.PackageTitle, existingPackage.title, StringComparison.OrdinalIgnoreCase));

                    // Without section fields, only number and title are compared, ignoring case.
                    // If several sections hold such a package, the first in list order supplies
                    // the id.
                    if (package.number is null)
                    {
                        importModel.ErrorMessages.Add(new NewPackageWarningMessage(importModel.PackageNumber));
                    }
                    else
                    {
                        // On a match, the found package's id is stored and no message is added for
                        // this row.
                        importModel.PackageId = package.id;
                    }
                }
                #endregion Package Validation
            }
        }
    }
}
