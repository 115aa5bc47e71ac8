/*
 * Checks a batch of vendor import rows and records each problem in that row's ErrorMessages.
 * ValidateRecordsInternally checks each row alone, ValidateRecordsAgainstEachOther finds name and
 * Id collisions within the batch, and ValidateAgainstExisting compares rows with caller-supplied
 * lists of trades, users, vendors, cost codes and regions. That last pass also writes into the
 * rows: it may fill in a vendor Id, collect cost code and bidding user ids, set the primary
 * contact and, through CountryStateValidator, swap country and state for their codes. Name and Id
 * rules differ between the Add and Update values of ImportAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;
using Veldalin.Imports.Attributes.Validations;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Validates uploaded vendor rows and appends problems to each row's ErrorMessages; the
    /// Add/Update branching and the id and cost code linking depend on ImportAction.
    /// </summary>
    public class VendorImportsHolder : ImportsHolder<ImportVendorModel>
    {
        /// <summary>
        /// Rows, project-level flag and action all go to the base class; the ImportAction read
        /// later in this class comes from there.
        /// </summary>
        public VendorImportsHolder(IList<ImportVendorModel> imports, bool isProjectLevel, ImportConstants.ImportAction importAction) :
            base(imports, isProjectLevel, importAction)
        { }

        /// <summary>
        ///     Validates the data internally in an Import model
        ///     Invalid data found is added to the parent's list of ErrorMessages
        /// </summary>
        public override void ValidateRecordsInternally()
        {
            const string emailPattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            // Accented letters rejected in any address; each address is lowercased before this
            // test, so an uppercase form such as 'É' is caught as well.
            var invalidChars = new[]
            {
                'á', 'é', 'í', 'ó', 'ú', 'ñ', 'ç',
                'â', 'ê', 'ô', 'à', 'è', 'ì', 'ò', 
                'ù', 'ä', 'ë', 'ï', 'ö', 'ü', 'ã', 
                'õ', 'œ', 'æ', 'ß'
            };
            foreach (var import in Imports)
            {
                // Check Company Email Address

                if (!string.IsNullOrEmpty(import.CompanyEmailAddress) &&
                    (!Regex.IsMatch(import.CompanyEmailAddress, emailPattern) ||
                    import.CompanyEmailAddress.ToLower().Any(c => invalidChars.Contains(c))))
                {
                    import.ErrorMessages.Add(new ErrorMessage("Company Email Address", 
                        ErrorType.Error, Resources.ValidationAttributeMessageInvalidEmail));   
                }


                // Check Default Bid Invitee Email Address

                if (!string.IsNullOrEmpty(import.DefaultBidInviteeEmailAddress))
                {
                    // The field may hold several addresses; each piece returned by
                    // CharacterFixer.SplitField is checked on its own.
                    var emails = CharacterFixer.SplitField(import.DefaultBidInviteeEmailAddress);

                    // Each bad address adds its own error, so two bad addresses in one field give
                    // two identical messages.
                    foreach (var email in emails)
                    {
                        // Add error message if format is off or contains hidden characters.
                        if (!Regex.IsMatch(email, emailPattern) ||
                            email.ToLower().Any(c => invalidChars.Contains(c)))
                            import.ErrorMessages.Add(new ErrorMessage(
                                "Default Bid Invitee Email Address",
                                ErrorType.Error, Resources.ValidationAttributeMessageInvalidEmail));
                    }
                }


                // Check Primary Contact Email Address

                if (!string.IsNullOrEmpty(import.PrimaryContactEmailAddress) &&
                    (!Regex.IsMatch(import.PrimaryContactEmailAddress, emailPattern) ||
                    import.PrimaryContactEmailAddress.ToLower().Any(c => invalidChars.Contains(c))))
                {
                    import.ErrorMessages.Add(new ErrorMessage("Primary Contact Email Address",
                        ErrorType.Error, Resources.ValidationAttributeMessageInvalidEmail));
                }
            }
            // Entity checks run as a second pass over all rows, after every row's email checks.
            _EntityIdMatchesType();
        }

        /// <summary>
        /// Checks that EntityType and EntityID are given together and, for the ABN and EIN types,
        /// that the id has the right length; other types get no length check.
        /// </summary>
        private void _EntityIdMatchesType()
        {
            // Rows with both fields blank are skipped; a row with only one of them filled gets
            // exactly one error, naming the missing field.
            foreach (var import in Imports.Where(importModel => !string.IsNullOrWhiteSpace(importModel.EntityType) || !string.IsNullOrWhiteSpace(importModel.EntityID)))
            {
                // Each error names the missing field.
                if (string.IsNullOrWhiteSpace(import.EntityType))
                {
                    import.ErrorMessages.Add(new ErrorMessage("Entity Type", ErrorType.Error,
                        Resources.ErrorMessageUnspecifiedEntityType));
                }
                else if (string.IsNullOrWhiteSpace(import.EntityID))
                {
                    import.ErrorMessages.Add(new ErrorMessage("Entity Id", ErrorType.Error,
                        Resources.ErrorMessageUnspecifiedEntityId));
                }
                else
                {
                    var entityType = import.EntityType.Trim().ToUpper();
                    // Only hyphens and spaces are removed; other characters stay and count toward
                    // the length, and digits are not checked.
                    var entityId = import.EntityID.Replace("-", string.Empty).Replace(" ", string.Empty);
                    if (entityType == "ABN")
                    {
                        // ABN needs 11 characters after cleanup, e.g. "12 345 678 901" becomes 11
                        // characters and passes.
                        if (entityId.Length != 11)
                        {
                            import.ErrorMessages.Add(new ErrorMessage("Entity Id", ErrorType.Error,
                                Resources.ErrorMessageInvalidABN));
                        }
                    }
                    else if (entityType == "EIN")
                    {
                        // EIN needs 9: "12-3456789" becomes "123456789" and passes, while
                        // "12-345678" leaves 8 and fails.
                        if (entityId.Length != 9)
                        {
                            import.ErrorMessages.Add(new ErrorMessage("Entity Id", ErrorType.Error,
                                Resources.ErrorMessageInvalidEIN));
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Validates the data individually in an Import model against other Import 
        ///     models of the same type to verify that there are no collisions in data
        ///     Invalid data found is added to the parent's list of ErrorMessages
        /// </summary>
        public override void ValidateRecordsAgainstEachOther()
        {
            _CheckForDuplicates();
        }

        /// <summary>
        ///      Validates the data individually in an Import model against  
        ///     the existing coordinates of the same type to verify that there 
        ///     are no collisions in data
        ///     Invalid data found is added to the parent's list of ErrorMessages
        /// </summary>
        /// <param name="comparisonListsDictionary">A dictionary which contains the list of data to be compared to the imports</param>
        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            // Each lookup uses the dictionary indexer, so a missing key throws
            // KeyNotFoundException. Trades uses OfType, which drops non-string items, while the
            // other lists use Cast, which throws if an item is not of the expected tuple or Region
            // type.
            var listOfExistingTrades = comparisonListsDictionary[ListOfExistingFieldKeys.TRADES].OfType<string>().ToList();
            // Tuples of user email, user id and that user's vendor name and nullable vendor id;
            // used by both email fields below.
            var listOfExistingUsers = comparisonListsDictionary[ListOfExistingFieldKeys.EXISTING_USERS_AND_THEIR_VENDOR].Cast<(string email, long userId, string vendorName, long? vendorId)>().ToList();
            var listOfExistingVendors = comparisonListsDictionary[ListOfExistingFieldKeys.VENDORS].Cast<(string name, long id)>().ToList();
            var listOfExistingCostCodes = comparisonListsDictionary[ListOfExistingFieldKeys.COST_CODES].Cast<(string code, long id)>().ToList();
            // Passed through unchanged to CountryStateValidator at the end of each row.
            var listOfExistingRegionsAndSubregions = comparisonListsDictionary[ListOfExistingFieldKeys.REGIONS_AND_SUBREGIONS].Cast<Region>().ToList();

            foreach (var importModel in Imports)
            {
                if (!string.IsNullOrWhiteSpace(importModel.Trades))
                {
                    foreach (var trade in CharacterFixer.SplitField(importModel.Trades))
                    {
                        // Adds a NewTradeWarningMessage for each trade not found
                        // case-insensitively among the existing trades.
                        if (!listOfExistingTrades.Contains(trade, StringComparer.OrdinalIgnoreCase))
                        {
                            importModel.ErrorMessages.Add(new NewTradeWarningMessage(trade));
                        }
                    }
                }


                // The Add branch checks in a fixed order and adds at most one message: Id present,
                // then a name shared by more than one existing vendor, then a name matching
                // exactly one. Any other ImportAction value skips both branches.
                if (ImportAction == ImportConstants.ImportAction.Add)
                {
                    if (!string.IsNullOrWhiteSpace(importModel.Id))
                    {
                        // On Add the row must not carry an Id.
                        importModel.ErrorMessages.Add(new VendorIdPresentErrorMessage(nameof(ImportVendorModel.Id))); // User should have left the Id field blank.
                    }
                    else if (_DuplicateVendorNamesExistInList(importModel, listOfExistingVendors))
                    {
                        importModel.ErrorMessages.Add(new ErrorMessage(nameof(ImportVendorModel.Name), ErrorType.Error, Resources.ErrorMessageDuplicateVendor));
                    }
                    else if (_VendorNameExistsInList(importModel, listOfExistingVendors))
                    {
                        importModel.ErrorMessages.Add(new OverwriteContactErrorMessage(importModel.Name));
                    }
                }
                else if (ImportAction == ImportConstants.ImportAction.Update)
                {
                    if (string.IsNullOrWhiteSpace(importModel.Id))
                    {
                        if (_DuplicateVendorNamesExistInList(importModel, listOfExistingVendors))
                        {
                            importModel.ErrorMessages.Add(new ErrorMessage(nameof(ImportVendorModel.Name), ErrorType.Error, Resources.ErrorMessageDuplicateVendor));
                        }
                        else if (_VendorNameExistsInList(importModel, listOfExistingVendors))
                        {
                            importModel.ErrorMessages.Add(new OverwriteCompanyWarningMessage(nameof(ImportVendorModel.Name).ToLower(), importModel.Name));

                            // Copies the matched vendor's id into the row; FirstOrDefault finds it
                            // because the check above saw the name. From here on the row counts as
                            // having an Id, so the user checks further down compare vendor ids,
                            // not names.
                            importModel.Id = listOfExistingVendors.FirstOrDefault(vendor => string.Equals(vendor.name, importModel.Name, StringComparison.OrdinalIgnoreCase)).id.ToString();
                        }
                    }
                    else if (_VendorIdExistsInList(importModel, listOfExistingVendors)) // Verify there is a company with the Id supplied.
                    {
                        // If the vendor's id and Name combination exists in the system don't
                        // show this error. We dont want to hassle the user.
                        if (_VendorIdExistsWithDifferentVendorName(importModel, listOfExistingVendors))
                        {
                            // The name comparison here uses != and is case-sensitive, so Id 12
                            // stored as "Acme" with row name "ACME" still triggers this warning.
                            importModel.ErrorMessages.Add(new OverwriteCompanysNameWarningMessage(nameof(ImportVendorModel.Name), importModel.Name));
                        }
                        importModel.ErrorMessages.Add(new OverwriteCompanyInfoByIdWarningMessage(nameof(ImportVendorModel.Name), importModel.Name));
                    }
                    else
                    {
                        // Id given but not found; ids are compared as text against
                        // long.ToString(), so "007" does not match stored id 7.
                        importModel.ErrorMessages.Add(new ErrorMessage(nameof(ImportVendorModel.Id), ErrorType.Error, Resources.ErrorMessageInvalidVendorId));
                    }
                }

                if (!string.IsNullOrWhiteSpace(importModel.CostCodes))
                {
                    // Each cost code must match an existing code, case-insensitively and with the
                    // stored code trimmed; the split value itself is not trimmed here.
                    foreach (var standardCostCode in CharacterFixer.SplitField(importModel.CostCodes))
                    {
                        // With no match, FirstOrDefault returns the default tuple, whose code is
                        // null and id 0, which the null check below relies on.
                        var (code, id) = listOfExistingCostCodes.FirstOrDefault(costCode => string.Equals(costCode.code.Trim(), standardCostCode, StringComparison.OrdinalIgnoreCase));

                        if (code == null)
                        {
                            importModel.ErrorMessages.Add(new ErrorMessage("Cost Codes", ErrorType.Error, Resources.ErrorMessageInvalidStandardCostCode));
                        }
                        else
                        {
                            importModel.CompanyCostCodeIds.Add(id);
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(importModel.DefaultBidInviteeEmailAddress))
                {
                    // Each invitee address must belong to an existing user (case-insensitive) and
                    // that user must belong to this row's vendor; only then is the user id added
                    // to BiddingDistributionIds.
                    foreach (var user in CharacterFixer.SplitField(importModel.DefaultBidInviteeEmailAddress))
                    {
                        if (!listOfExistingUsers.Any(existingEmailAndVendor => string.Equals(user, existingEmailAndVendor.email, StringComparison.OrdinalIgnoreCase)))
                        {
                            importModel.ErrorMessages.Add(new ErrorMessage("Default Bid Invitee Email Address", ErrorType.Error, Resources.ErrorMessageNonexistantUser));
                        }
                        else
                        {
                            // Same predicate as the Any above, so a match is found; when several
                            // users share an address, the first one decides.
                            var (email, id, vendorName, vendorId) = listOfExistingUsers.FirstOrDefault(existingEmailAndVendor => string.Equals(user, existingEmailAndVendor.email, StringComparison.OrdinalIgnoreCase));

                            // Vendor association is judged by name when the row has no Id and by
                            // vendor id otherwise; see _UserNotAssociatedWithVendor.
                            if (_UserNotAssociatedWithVendor(importModel, vendorName, vendorId))
                            {
                                importModel.ErrorMessages.Add(new ErrorMessage("Default Bid Invitee Email Address", ErrorType.Error, Resources.ErrorMessageNonAssociatedUserVendor));
                            }
                            else
                            {
                                importModel.BiddingDistributionIds.Add(id);
                            }
                        }

                    }
                }

                if (!string.IsNullOrWhiteSpace(importModel.PrimaryContactEmailAddress))
                {
                    // Same existence and vendor checks as for invitees, but a passing user sets
                    // PrimaryContactId instead of being collected.
                    foreach (var user in CharacterFixer.SplitField(importModel.PrimaryContactEmailAddress))
                    {
                        if (!listOfExistingUsers.Any(existingEmailAndVendor => string.Equals(user, existingEmailAndVendor.email, StringComparison.OrdinalIgnoreCase)))
                        {
                            importModel.ErrorMessages.Add(new ErrorMessage("Primary Contact Email Address", ErrorType.Error, Resources.ErrorMessageNonexistantUser));
                        }
                        else
                        {
                            // With several addresses, the last valid one becomes PrimaryContactId.
                            var (email, id, vendorName, vendorId) = listOfExistingUsers.FirstOrDefault(emailAndVendor => string.Equals(user, emailAndVendor.email, StringComparison.OrdinalIgnoreCase));

                            if (_UserNotAssociatedWithVendor(importModel, vendorName, vendorId))
                            {
                                importModel.ErrorMessages.Add(new ErrorMessage("Primary Contact Email Address", ErrorType.Error, Resources.ErrorMessageNonAssociatedUserVendor));
                            }
                            else if (!string.IsNullOrWhiteSpace(email))
                            {
                                importModel.PrimaryContactId = id;
                            }
                        }
                    }
                }


                // Runs for every row regardless of earlier errors; it may overwrite Country and
                // State with region codes or add Country and State errors.
                CountryStateValidator.Validate(importModel, model => model.Country, model => model.State, listOfExistingRegionsAndSubregions);
            }
        }

        /// <summary>
        ///     Check the current list of models for duplicate Vendor Names and duplicate Vendor Ids.
        ///     If anything is found, an error message is added to the parent's list of error messages
        /// </summary>
        private void _CheckForDuplicates()
        {
            // Check by vendor Name. Verify duplicate vendor names without Ids do not exist
            var duplicateNameGroups = this.Imports.Where(importModel => !string.IsNullOrEmpty(importModel.Name))
                                         .GroupBy(i => i.Name.ToLower())
                                         .Where(g => g.Count() > 1);
            // Names are grouped after ToLower, so "Acme" and "ACME" collide; within a group only
            // rows with an empty Id get an error. Example: "Acme" with Id "5" and "ACME" with no
            // Id flags just the second.
            foreach (var import in duplicateNameGroups)
            {
                foreach (var model in import)
                {
                    if (string.IsNullOrEmpty(model.Id))
                    {
                        model.ErrorMessages.Add(new ErrorMessage(nameof(ImportVendorModel.Name), ErrorType.Error, Resources.ErrorMessageDuplicateVendorNoId));
                    }
                }
            }

            // Check by id. Verify a unique Id is being used for this import
            var duplicateIdGroups = this.Imports.Where(importModel => !string.IsNullOrEmpty(importModel.Id))
                                         .GroupBy(i => i.Id)
                                         .Where(g => g.Count() > 1);
            // Ids are grouped by exact string, so "5" and "05" do not collide; every row in a
            // group gets the error, attached to the Name field.
            foreach (var import in duplicateIdGroups)
            {
                foreach (var model in import)
                {
                    model.ErrorMessages.Add(new ErrorMessage(nameof(ImportVendorModel.Name), ErrorType.Error, Resources.ErrorMessageDuplicateVendorId));
                }
            }
        }

        /// <summary>
        /// The Id must equal the text of an existing id exactly, since the stored long is turned
        /// into a string before comparing.
        /// </summary>
        private static bool _VendorIdExistsInList(ImportVendorModel importModel, IList<(string name, long id)> listOfExistingVendors)
        {
            return !string.IsNullOrWhiteSpace(importModel.Id) && listOfExistingVendors.Any(model => model.id.ToString() == importModel.Id);
        }

        private static bool _VendorIdExistsWithDifferentVendorName(ImportVendorModel importModel, IList<(string name, long id)> listOfExistingVendors)
        {
            return !string.IsNullOrWhiteSpace(importModel.Id) && listOfExistingVendors.Any(model => model.id.ToString() == importModel.Id 
            && model.name != importModel.Name);
        }

        private static bool _VendorNameExistsInList(ImportVendorModel importModel, IList<(string name, long id)> listOfExistingVendors)
        {
            return !string.IsNullOrWhiteSpace(importModel.Name) && listOfExistingVendors.Any(model => string.Equals(model.name, importModel.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True only when two or more existing vendors share the row's name, ignoring case; callers
        /// test this before _VendorNameExistsInList so a single match is handled separately.
        /// </summary>
        private static bool _DuplicateVendorNamesExistInList(ImportVendorModel importModel, IList<(string name, long id)> listOfExistingVendors)
        {
            return !string.IsNullOrWhiteSpace(importModel.Name) && listOfExistingVendors.Count(model => string.Equals(model.name, importModel.Name, StringComparison.OrdinalIgnoreCase)) > 1;
        }

        private static bool _UserNotAssociatedWithVendor(ImportVendorModel importVendorModel, string vendorNameAssociatedWithUser, long? vendorIdAssociatedWithUser)
        {
            // in the Create scenario, compare the vendor Name
            if (string.IsNullOrWhiteSpace(importVendorModel.Id))
            {
                // No Id: the user needs a non-blank vendor name equal to the row's Name ignoring
                // case; a user with no vendor name is always treated as unassociated.
                return string.IsNullOrWhiteSpace(vendorNameAssociatedWithUser) || !string.Equals(vendorNameAssociatedWithUser, importVendorModel.Name, StringComparison.OrdinalIgnoreCase);
            }
            // in the Update scenario, compare the vendor Id
            else
            {
                // With Id: the row Id must parse as a long equal to the user's vendor id; a null
                // vendor id or Id "abc" both count as unassociated, while Id "12" and vendor id 12
                // pass.
                return !(long.TryParse(importVendorModel.Id, out long importVendorId) && importVendorId == vendorIdAssociatedWithUser);
            }
        }
    }
}
