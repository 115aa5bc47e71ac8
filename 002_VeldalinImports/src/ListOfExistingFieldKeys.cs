/*
 * Holds string constants naming lists of existing or potential entities, such as permissions,
 * vendors, cost codes, submittals and punch-item roles; their string type matches the keys of the
 * dictionary passed to IImportsHolder.ValidateAgainstExisting.
 */
namespace Veldalin.Imports
{
    /// <summary>
    /// These are const fields, so each value is copied into any assembly that references it at
    /// compile time; changing a value requires recompiling those callers.
    /// </summary>
    public static class ListOfExistingFieldKeys
    {
        /// <summary>
        /// Each value must stay distinct from the others, since two names sharing one value would
        /// point at the same dictionary entry.
        /// </summary>
        public const string PERMISSIONS = "listOfExistingPermissions";
        public const string USERS_EMAIL_ADDRESSES = "listOfExistingUsersEmailAddresses";
        /// <summary>
        /// The value is shorter than the constant name; lookups use only the value, so renaming the
        /// constant leaves the key unchanged.
        /// </summary>
        public const string EXISTING_USERS_AND_THEIR_VENDOR = "listOfExistingUsers";
        public const string VENDORS = "listOfExistingVendors";
        public const string TRADES = "listOfExistingTrades";
        public const string COST_CODES = "listOfExistingCostCodes";
        public const string PROJECT_COST_CODES = "listOfExistingProjectCostCodes";
        public const string REGIONS_AND_SUBREGIONS = "listOfExistingRegionsAndSubregions";
        public const string SUBMITTALS = "listOfExistingSubmittals";
        public const string PROJECT_LOCATIONS = "listOfExistingProjectLocations";
        public const string SPECIFICATION_SECTIONS = "listOfExistingSpecificationSections";
        public const string SUBMITTAL_PACKAGES = "listofExistingSubmittalPackages";
        public const string SUBMITTAL_STATUSES = "listOfExistingSubmittalStatuses";
        public const string SUBMITTAL_TYPES = "listOfExistingSubmittalTypes";
        /// <summary>
        /// These keys name lists of candidates for each punch-item role rather than lists of
        /// existing records.
        /// </summary>
        public const string POTENTIAL_PUNCH_ITEM_ASSIGNEES = "listOfPotentialPunchItemAssigness";
        public const string POTENTIAL_PUNCH_ITEM_MANAGERS = "listOfPotentialPunchItemManagers";
        public const string POTENTIAL_PUNCH_ITEM_FINAL_APPROVERS = "listOfPotentialFinalApprovers";
        public const string POTENTIAL_PUNCH_ITEM_CREATORS = "listOfPotentialCreators";
        public const string PUNCH_ITEM_TYPES = "listOfPunchItemTypes";
        public const string PUNCH_ITEMS = "listOfPunchItems";
        public const string RESPONSIBLE_CONTRACTORS = "listOfPotentialResponsibleContractors";
        public const string COMPANY_PERMISSIONS = "listOfCompanyExistingPermissions";
        public const string PEOPLE = "listOfPeople";
        public const string SCHEDULE_TASKS = "listOfScheduleTasks";
        public const string SCHEDULE_RESOURCES = "listOfScheduleResources";
        public const string WORK_CLASSIFICATIONS = "listOfWorkClassifications";
        public const string CUSTOM_TIERED_SEGMENT = "listOfCustomTieredSegments";
        public const string CUSTOM_FLAT_SEGMENT = "listOfCustomFlatSegments";
        public const string SPECIFICATION_AREAS = "listOfSpecificationAreas";
        public const string SPEC_AREA_SECTION_BY_LABEL = "listOfSpecAreaSectionByLabel";
    }
}
