/*
 * Builds dot-separated analytics event names as compile-time string constants for the import flow.
 * Each name joins a shared root, a feature segment, an optional company or project scope, an
 * optional user or vendor segment, and an action suffix. Private prefix constants are layered so
 * that each level extends the one above it. Each public constant pairs one prefix with one action
 * suffix. Because every value is a const, the compiler folds each concatenation into a single
 * literal, so there is no state, no method and no call order to respect; callers only read these
 * strings.
 */
namespace Veldalin.Utilities.Analytics
{
    /// <summary>
    /// Outer holder only. Its single private constant is the root that every public name in
    /// ImportsEvents starts with, so editing it renames every event at once.
    /// </summary>
    public static class AnalyticsEvents
    {
        /// <summary>
        /// Ends with a dot so that a feature segment can be appended directly. The nested class can
        /// read this private member because nested types can access their enclosing type's private
        /// members.
        /// </summary>
        private const string _WILDCARD_PREFIX = "ux.imports.";

        /// <summary>
        /// Names follow the shape root.feature[.scope[.entity]].action. For example, the root plus
        /// "directory." plus "company." plus "user." plus "template_downloaded" gives
        /// "ux.imports.directory.company.user.template_downloaded".
        /// </summary>
        public static class ImportsEvents
        {
            /// <summary>
            /// First-level feature prefixes, each appending one segment and a trailing dot to the
            /// root, e.g. "ux.imports.directory.". Every deeper prefix and every public name below
            /// builds on one of these nine.
            /// </summary>
            private const string _DIRECTORY_PREFIX = _WILDCARD_PREFIX + "directory.";
            private const string _COST_CODE_PREFIX = _WILDCARD_PREFIX + "cost_code.";
            /// <summary>
            /// Tiered and flat custom segments are separate features with distinct segments, so
            /// their events never share a prefix beyond the root.
            /// </summary>
            private const string _CUSTOM_SEGMENT_TIERED_PREFIX = _WILDCARD_PREFIX + "custom_segment_tiered.";
            private const string _CUSTOM_SEGMENT_FLAT_PREFIX = _WILDCARD_PREFIX + "custom_segment_flat.";
            private const string _LOCATION_PREFIX = _WILDCARD_PREFIX + "location.";
            private const string _SUBMITTAL_PREFIX = _WILDCARD_PREFIX + "submittal.";
            private const string _PUNCH_PREFIX = _WILDCARD_PREFIX + "punch.";
            private const string _CONTACT_PREFIX = _WILDCARD_PREFIX + "contact.";
            private const string _SCHEDULE_PREFIX = _WILDCARD_PREFIX + "schedule.";

            /// <summary>
            /// Second level adds a company or project scope, but only to directory, cost code and
            /// the two custom segment features. For example, the project cost code prefix resolves
            /// to "ux.imports.cost_code.project.".
            /// </summary>
            private const string _COMPANY_DIRECTORY_PREFIX = _DIRECTORY_PREFIX + "company.";
            private const string _COMPANY_COST_CODE_PREFIX = _COST_CODE_PREFIX + "company.";
            private const string _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX = _CUSTOM_SEGMENT_TIERED_PREFIX + "company.";
            private const string _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX = _CUSTOM_SEGMENT_FLAT_PREFIX + "company.";
            private const string _PROJECT_DIRECTORY_PREFIX = _DIRECTORY_PREFIX + "project.";
            private const string _PROJECT_COST_CODE_PREFIX = _COST_CODE_PREFIX + "project.";
            private const string _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX = _CUSTOM_SEGMENT_TIERED_PREFIX + "project.";
            private const string _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX = _CUSTOM_SEGMENT_FLAT_PREFIX + "project.";

            /// <summary>
            /// Third level: the directory prefixes split further into user and vendor, while
            /// location, punch, submittal, contact and schedule receive their project scope here
            /// instead. None of these features gets a company scope.
            /// </summary>
            private const string _COMPANY_USER_DIRECTORY_PREFIX = _COMPANY_DIRECTORY_PREFIX + "user.";
            private const string _COMPANY_VENDOR_DIRECTORY_PREFIX = _COMPANY_DIRECTORY_PREFIX + "vendor.";
            private const string _PROJECT_USER_DIRECTORY_PREFIX = _PROJECT_DIRECTORY_PREFIX + "user.";
            private const string _PROJECT_VENDOR_DIRECTORY_PREFIX = _PROJECT_DIRECTORY_PREFIX + "vendor.";
            /// <summary>
            /// Appends "project.location." to the location feature, so every name under it contains
            /// the location segment twice, e.g. "ux.imports.location.project.location.uploaded".
            /// </summary>
            private const string _PROJECT_LOCATION_PREFIX = _LOCATION_PREFIX + "project.location.";
            /// <summary>
            /// These project prefixes sit beside the unscoped feature prefixes declared above. The
            /// public constants use either one, so the same feature can appear in both scoped and
            /// unscoped event names.
            /// </summary>
            private const string _PROJECT_PUNCH_PREFIX = _PUNCH_PREFIX + "project.";
            private const string _PROJECT_SUBMITTAL_PREFIX = _SUBMITTAL_PREFIX + "project.";
            private const string _PROJECT_CONTACT_PREFIX = _CONTACT_PREFIX + "project.";
            private const string _PROJECT_SCHEDULE_PREFIX = _SCHEDULE_PREFIX + "project.";

            /// <summary>
            /// Action suffixes have no leading or trailing dot. Each is appended straight to a
            /// prefix that already ends in a dot, so a new prefix must keep its trailing dot or the
            /// segments run together.
            /// </summary>
            private const string _TEMPLATE_DOWNLOADED = "template_downloaded";
            /// <summary>
            /// Resolves to "ux.imports.directory.company.user.template_downloaded". As a public
            /// const, this literal is embedded into referencing assemblies at compile time, so a
            /// changed value reaches them only after they are rebuilt.
            /// </summary>
            public const string COMPANY_USER_TEMPLATE_DOWNLOADED = _COMPANY_USER_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string COMPANY_VENDOR_TEMPLATE_DOWNLOADED = _COMPANY_VENDOR_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string COMPANY_COST_CODE_TEMPLATE_DOWNLOADED = _COMPANY_COST_CODE_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string PROJECT_USER_TEMPLATE_DOWNLOADED = _PROJECT_USER_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string PROJECT_VENDOR_TEMPLATE_DOWNLOADED = _PROJECT_VENDOR_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string PROJECT_COST_CODE_TEMPLATE_DOWNLOADED = _PROJECT_COST_CODE_PREFIX + _TEMPLATE_DOWNLOADED;
            /// <summary>
            /// Resolves to "ux.imports.location.project.location.template_downloaded".
            /// </summary>
            public const string PROJECT_LOCATION_TEMPLATE_DOWNLOADED = _PROJECT_LOCATION_PREFIX + _TEMPLATE_DOWNLOADED;
            /// <summary>
            /// The punch, submittal, contact and schedule template downloads use the unscoped
            /// feature prefix, e.g. "ux.imports.punch.template_downloaded". The skipped events for
            /// punch, contact and schedule below do include "project.".
            /// </summary>
            public const string PUNCH_LIST_TEMPLATE_DOWNLOADED = _PUNCH_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string SUBMITTALS_TEMPLATE_DOWNLOADED = _SUBMITTAL_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string CONTACT_TEMPLATE_DOWNLOADED = _CONTACT_PREFIX + _TEMPLATE_DOWNLOADED;
            public const string SCHEDULE_TEMPLATE_DOWNLOADED = _SCHEDULE_PREFIX + _TEMPLATE_DOWNLOADED;

            /// <summary>
            /// Existing-data events exist only for directory users and vendors and for project
            /// schedule. The schedule one resolves to
            /// "ux.imports.schedule.project.existing_data_downloaded".
            /// </summary>
            private const string _EXISTING_DATA_DOWNLOADED = "existing_data_downloaded";
            public const string COMPANY_USER_EXISTING_DATA_DOWNLOADED = _COMPANY_USER_DIRECTORY_PREFIX + _EXISTING_DATA_DOWNLOADED;
            public const string COMPANY_VENDOR_EXISTING_DATA_DOWNLOADED = _COMPANY_VENDOR_DIRECTORY_PREFIX + _EXISTING_DATA_DOWNLOADED;
            public const string PROJECT_USER_EXISTING_DATA_DOWNLOADED = _PROJECT_USER_DIRECTORY_PREFIX + _EXISTING_DATA_DOWNLOADED;
            public const string PROJECT_VENDOR_EXISTING_DATA_DOWNLOADED = _PROJECT_VENDOR_DIRECTORY_PREFIX + _EXISTING_DATA_DOWNLOADED;
            public const string PROJECT_SCHEDULE_EXISTING_DATA_DOWNLOADED = _PROJECT_SCHEDULE_PREFIX + _EXISTING_DATA_DOWNLOADED;

            /// <summary>
            /// Skipped events use scoped prefixes throughout, including both custom segment kinds
            /// at company and project level. No submittal constant is defined for this action.
            /// </summary>
            private const string _TEMPLATE_DOWNLOAD_SKIPPED = "template_download_skipped";
            public const string COMPANY_USER_TEMPLATE_DOWNLOAD_SKIPPED = _COMPANY_USER_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string COMPANY_VENDOR_TEMPLATE_DOWNLOAD_SKIPPED = _COMPANY_VENDOR_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string COMPANY_COST_CODE_TEMPLATE_DOWNLOAD_SKIPPED = _COMPANY_COST_CODE_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            /// <summary>
            /// Resolves to "ux.imports.custom_segment_tiered.company.template_download_skipped".
            /// </summary>
            public const string COMPANY_TIERED_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string COMPANY_FLAT_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_USER_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_USER_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_VENDOR_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_VENDOR_DIRECTORY_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_COST_CODE_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_COST_CODE_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_LOCATION_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_LOCATION_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_CONTACT_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_CONTACT_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_PUNCH_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_PUNCH_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_SCHEDULE_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_SCHEDULE_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_TIERED_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;
            public const string PROJECT_FLAT_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _TEMPLATE_DOWNLOAD_SKIPPED;

            /// <summary>
            /// The header-mismatch, header-missing and no-import-data groups each pair the same
            /// eleven scoped prefixes with their suffix. Custom segment prefixes appear in none of
            /// these three groups.
            /// </summary>
            private const string _HEADER_MISMATCH = "header_mismatch";
            public const string COMPANY_USER_HEADER_MISMATCH = _COMPANY_USER_DIRECTORY_PREFIX + _HEADER_MISMATCH;
            public const string COMPANY_VENDOR_HEADER_MISMATCH = _COMPANY_VENDOR_DIRECTORY_PREFIX + _HEADER_MISMATCH;
            public const string COMPANY_COST_CODE_HEADER_MISMATCH = _COMPANY_COST_CODE_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_USER_HEADER_MISMATCH = _PROJECT_USER_DIRECTORY_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_VENDOR_HEADER_MISMATCH = _PROJECT_VENDOR_DIRECTORY_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_COST_CODE_HEADER_MISMATCH = _PROJECT_COST_CODE_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_LOCATION_HEADER_MISMATCH = _PROJECT_LOCATION_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_CONTACT_HEADER_MISMATCH = _PROJECT_CONTACT_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_PUNCH_HEADER_MISMATCH = _PROJECT_PUNCH_PREFIX + _HEADER_MISMATCH;
            /// <summary>
            /// Resolves to "ux.imports.submittal.project.header_mismatch". Submittal is scoped here
            /// even though its template download above is not.
            /// </summary>
            public const string PROJECT_SUBMITTAL_HEADER_MISMATCH = _PROJECT_SUBMITTAL_PREFIX + _HEADER_MISMATCH;
            public const string PROJECT_SCHEDULE_HEADER_MISMATCH = _PROJECT_SCHEDULE_PREFIX + _HEADER_MISMATCH;

            /// <summary>
            /// Same eleven prefixes as the mismatch group. Only the suffix differs, e.g.
            /// "ux.imports.directory.project.vendor.header_missing".
            /// </summary>
            private const string _HEADER_MISSING = "header_missing";
            public const string COMPANY_USER_HEADER_MISSING = _COMPANY_USER_DIRECTORY_PREFIX + _HEADER_MISSING;
            public const string COMPANY_VENDOR_HEADER_MISSING = _COMPANY_VENDOR_DIRECTORY_PREFIX + _HEADER_MISSING;
            public const string COMPANY_COST_CODE_HEADER_MISSING = _COMPANY_COST_CODE_PREFIX + _HEADER_MISSING;
            public const string PROJECT_USER_HEADER_MISSING = _PROJECT_USER_DIRECTORY_PREFIX + _HEADER_MISSING;
            public const string PROJECT_VENDOR_HEADER_MISSING = _PROJECT_VENDOR_DIRECTORY_PREFIX + _HEADER_MISSING;
            public const string PROJECT_COST_CODE_HEADER_MISSING = _PROJECT_COST_CODE_PREFIX + _HEADER_MISSING;
            public const string PROJECT_LOCATION_HEADER_MISSING = _PROJECT_LOCATION_PREFIX + _HEADER_MISSING;
            public const string PROJECT_CONTACT_HEADER_MISSING = _PROJECT_CONTACT_PREFIX + _HEADER_MISSING;
            public const string PROJECT_PUNCH_HEADER_MISSING = _PROJECT_PUNCH_PREFIX + _HEADER_MISSING;
            public const string PROJECT_SUBMITTAL_HEADER_MISSING = _PROJECT_SUBMITTAL_PREFIX + _HEADER_MISSING;
            public const string PROJECT_SCHEDULE_HEADER_MISSING = _PROJECT_SCHEDULE_PREFIX + _HEADER_MISSING;

            /// <summary>
            /// Same eleven prefixes again, e.g. "ux.imports.cost_code.company.no_import_data".
            /// </summary>
            private const string _NO_IMPORT_DATA = "no_import_data";
            public const string COMPANY_USER_NO_IMPORT_DATA = _COMPANY_USER_DIRECTORY_PREFIX + _NO_IMPORT_DATA;
            public const string COMPANY_VENDOR_NO_IMPORT_DATA = _COMPANY_VENDOR_DIRECTORY_PREFIX + _NO_IMPORT_DATA;
            public const string COMPANY_COST_CODE_NO_IMPORT_DATA = _COMPANY_COST_CODE_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_USER_NO_IMPORT_DATA = _PROJECT_USER_DIRECTORY_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_VENDOR_NO_IMPORT_DATA = _PROJECT_VENDOR_DIRECTORY_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_COST_CODE_NO_IMPORT_DATA = _PROJECT_COST_CODE_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_LOCATION_NO_IMPORT_DATA = _PROJECT_LOCATION_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_CONTACT_NO_IMPORT_DATA = _PROJECT_CONTACT_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_PUNCH_NO_IMPORT_DATA = _PROJECT_PUNCH_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_SUBMITTAL_NO_IMPORT_DATA = _PROJECT_SUBMITTAL_PREFIX + _NO_IMPORT_DATA;
            public const string PROJECT_SCHEDULE_NO_IMPORT_DATA = _PROJECT_SCHEDULE_PREFIX + _NO_IMPORT_DATA;

            /// <summary>
            /// Imported names mix scoping. SUBMITTAL_FILE_IMPORTED and SCHEDULE_FILE_IMPORTED use
            /// unscoped prefixes, while CONTACT_FILE_IMPORTED and PUNCH_FILE_IMPORTED use project
            /// ones despite their similarly unscoped constant names.
            /// </summary>
            private const string _IMPORTED = "imported";
            public const string COMPANY_USER_FILE_IMPORTED = _COMPANY_USER_DIRECTORY_PREFIX + _IMPORTED;
            public const string COMPANY_VENDOR_FILE_IMPORTED = _COMPANY_VENDOR_DIRECTORY_PREFIX + _IMPORTED;
            public const string COMPANY_COST_CODE_FILE_IMPORTED = _COMPANY_COST_CODE_PREFIX + _IMPORTED;
            public const string PROJECT_USER_FILE_IMPORTED = _PROJECT_USER_DIRECTORY_PREFIX + _IMPORTED;
            public const string PROJECT_VENDOR_FILE_IMPORTED = _PROJECT_VENDOR_DIRECTORY_PREFIX + _IMPORTED;
            public const string PROJECT_COST_CODE_FILE_IMPORTED = _PROJECT_COST_CODE_PREFIX + _IMPORTED;
            public const string PROJECT_LOCATION_FILE_IMPORTED = _PROJECT_LOCATION_PREFIX + _IMPORTED;
            public const string SUBMITTAL_FILE_IMPORTED = _SUBMITTAL_PREFIX + _IMPORTED;
            /// <summary>
            /// Resolves to "ux.imports.contact.project.imported", not
            /// "ux.imports.contact.imported".
            /// </summary>
            public const string CONTACT_FILE_IMPORTED = _PROJECT_CONTACT_PREFIX + _IMPORTED;
            public const string PUNCH_FILE_IMPORTED = _PROJECT_PUNCH_PREFIX + _IMPORTED;
            /// <summary>
            /// Custom segment imports cover both kinds at both scopes, e.g.
            /// "ux.imports.custom_segment_flat.project.imported".
            /// </summary>
            public const string PROJECT_CUSTOM_SEGMENT_FLAT_IMPORTED = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _IMPORTED;
            public const string COMPANY_CUSTOM_SEGMENT_FLAT_IMPORTED = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _IMPORTED;
            public const string PROJECT_CUSTOM_SEGMENT_TIERED_IMPORTED = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _IMPORTED;
            public const string COMPANY_CUSTOM_SEGMENT_TIERED_IMPORTED = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _IMPORTED;
            /// <summary>
            /// Resolves to "ux.imports.schedule.imported", whereas the schedule upload below
            /// resolves to "ux.imports.schedule.project.uploaded".
            /// </summary>
            public const string SCHEDULE_FILE_IMPORTED = _SCHEDULE_PREFIX + _IMPORTED;

            /// <summary>
            /// The only validated event attaches its suffix to the bare directory feature prefix,
            /// with no company, project, user or vendor segment: "ux.imports.directory.validated".
            /// </summary>
            private const string _VALIDATED = "validated";
            public const string FILE_VALIDATED = _DIRECTORY_PREFIX + _VALIDATED;

            /// <summary>
            /// The fifteen upload names use a scoped prefix for every feature except submittal,
            /// whose upload resolves to "ux.imports.submittal.uploaded".
            /// </summary>
            private const string _UPLOADED = "uploaded";
            public const string COMPANY_USER_UPLOAD = _COMPANY_USER_DIRECTORY_PREFIX + _UPLOADED;
            public const string COMPANY_VENDOR_UPLOAD = _COMPANY_VENDOR_DIRECTORY_PREFIX + _UPLOADED;
            public const string COMPANY_COST_CODE_UPLOAD = _COMPANY_COST_CODE_PREFIX + _UPLOADED;
            public const string PROJECT_USER_UPLOAD = _PROJECT_USER_DIRECTORY_PREFIX + _UPLOADED;
            public const string PROJECT_VENDOR_UPLOAD = _PROJECT_VENDOR_DIRECTORY_PREFIX + _UPLOADED;
            public const string PROJECT_LOCATION_UPLOAD = _PROJECT_LOCATION_PREFIX + _UPLOADED;
            public const string PROJECT_COST_CODE_UPLOAD = _PROJECT_COST_CODE_PREFIX + _UPLOADED;
            public const string SUBMITTAL_UPLOAD = _SUBMITTAL_PREFIX + _UPLOADED;
            /// <summary>
            /// The ITEM in this name and the next one does not appear in the string:
            /// "ux.imports.punch.project.uploaded".
            /// </summary>
            public const string PROJECT_PUNCH_ITEM_UPLOAD = _PROJECT_PUNCH_PREFIX + _UPLOADED;
            public const string PROJECT_CONTACT_ITEM_UPLOAD = _PROJECT_CONTACT_PREFIX + _UPLOADED;
            public const string PROJECT_SCHEDULE_UPLOAD = _PROJECT_SCHEDULE_PREFIX + _UPLOADED;
            public const string PROJECT_FLAT_SEGMENT_UPLOAD = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _UPLOADED;
            public const string COMPANY_FLAT_SEGMENT_UPLOAD = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _UPLOADED;
            public const string PROJECT_TIERED_SEGMENT_UPLOAD = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _UPLOADED;
            public const string COMPANY_TIERED_SEGMENT_UPLOAD = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _UPLOADED;

            /// <summary>
            /// Retry events use the same eleven prefixes as the header groups. Submittal is
            /// therefore scoped here ("ux.imports.submittal.project.retried_upload") while its
            /// upload event above is not.
            /// </summary>
            private const string _RETRIED_UPLOAD = "retried_upload";
            public const string COMPANY_USER_RETRY_UPLOAD = _COMPANY_USER_DIRECTORY_PREFIX + _RETRIED_UPLOAD;
            public const string COMPANY_VENDOR_RETRY_UPLOAD = _COMPANY_VENDOR_DIRECTORY_PREFIX + _RETRIED_UPLOAD;
            public const string COMPANY_COST_CODE_RETRY_UPLOAD = _COMPANY_COST_CODE_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_USER_RETRY_UPLOAD = _PROJECT_USER_DIRECTORY_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_VENDOR_RETRY_UPLOAD = _PROJECT_VENDOR_DIRECTORY_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_COST_CODE_RETRY_UPLOAD = _PROJECT_COST_CODE_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_LOCATION_RETRY_UPLOAD = _PROJECT_LOCATION_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_CONTACT_RETRY_UPLOAD = _PROJECT_CONTACT_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_PUNCH_RETRY_UPLOAD = _PROJECT_PUNCH_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_SCHEDULE_RETRY_UPLOAD = _PROJECT_SCHEDULE_PREFIX + _RETRIED_UPLOAD;
            public const string PROJECT_SUBMITTAL_RETRY_UPLOAD = _PROJECT_SUBMITTAL_PREFIX + _RETRIED_UPLOAD;

            /// <summary>
            /// The three export suffixes are declared together and used in the three groups below.
            /// Constant names do not always repeat the suffix, so read the right-hand side; for
            /// example, PROJECT_CUSTOM_FLAT_SEGMENT_EXPORT uses the valids suffix.
            /// </summary>
            private const string _VALIDS_EXPORTED = "valids_exported";
            private const string _WARNINGS_EXPORTED = "warnings_exported";
            private const string _ERRORS_EXPORTED = "errors_exported";

            /// <summary>
            /// The valids exports cover all fifteen prefixes used by uploads, e.g.
            /// "ux.imports.directory.company.user.valids_exported".
            /// </summary>
            public const string COMPANY_USER_VALIDS_EXPORT = _COMPANY_USER_DIRECTORY_PREFIX + _VALIDS_EXPORTED;
            public const string COMPANY_VENDOR_VALIDS_EXPORT = _COMPANY_VENDOR_DIRECTORY_PREFIX + _VALIDS_EXPORTED;
            public const string COMPANY_COST_CODE_VALIDS_EXPORT = _COMPANY_COST_CODE_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_USER_VALIDS_EXPORT = _PROJECT_USER_DIRECTORY_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_VENDOR_VALIDS_EXPORT = _PROJECT_VENDOR_DIRECTORY_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_COST_CODE_VALIDS_EXPORT = _PROJECT_COST_CODE_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_LOCATION_VALIDS_EXPORT = _PROJECT_LOCATION_PREFIX + _VALIDS_EXPORTED;
            /// <summary>
            /// Submittal and schedule valids exports are unscoped, while contact and punch are
            /// scoped, e.g. "ux.imports.punch.project.valids_exported" beside
            /// "ux.imports.schedule.valids_exported".
            /// </summary>
            public const string SUBMITTAL_VALIDS_EXPORT = _SUBMITTAL_PREFIX + _VALIDS_EXPORTED;
            public const string SCHEDULE_VALIDS_EXPORT = _SCHEDULE_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_CONTACT_VALIDS_EXPORT = _PROJECT_CONTACT_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_PUNCH_VALIDS_EXPORT = _PROJECT_PUNCH_PREFIX + _VALIDS_EXPORTED;
            /// <summary>
            /// The four custom segment valids constants omit VALIDS from their names but still
            /// resolve to "…valids_exported", e.g.
            /// "ux.imports.custom_segment_tiered.company.valids_exported".
            /// </summary>
            public const string PROJECT_CUSTOM_FLAT_SEGMENT_EXPORT = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _VALIDS_EXPORTED;
            public const string PROJECT_CUSTOM_TIERED_SEGMENT_EXPORT = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _VALIDS_EXPORTED;
            public const string COMPANY_CUSTOM_FLAT_SEGMENT_EXPORT = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _VALIDS_EXPORTED;
            public const string COMPANY_CUSTOM_TIERED_SEGMENT_EXPORT = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _VALIDS_EXPORTED;

            /// <summary>
            /// Warning exports for submittals, contact, punch and schedule use unscoped prefixes,
            /// e.g. "ux.imports.contact.warnings_exported". The directory, cost code, location and
            /// custom segment ones are scoped.
            /// </summary>
            public const string COMPANY_USER_WARNINGS_EXPORT = _COMPANY_USER_DIRECTORY_PREFIX + _WARNINGS_EXPORTED;
            public const string COMPANY_VENDOR_WARNINGS_EXPORT = _COMPANY_VENDOR_DIRECTORY_PREFIX + _WARNINGS_EXPORTED;
            public const string COMPANY_COST_CODE_WARNINGS_EXPORT = _COMPANY_COST_CODE_PREFIX + _WARNINGS_EXPORTED;
            public const string PROJECT_USER_WARNINGS_EXPORT = _PROJECT_USER_DIRECTORY_PREFIX + _WARNINGS_EXPORTED;
            public const string PROJECT_VENDOR_WARNINGS_EXPORT = _PROJECT_VENDOR_DIRECTORY_PREFIX + _WARNINGS_EXPORTED;
            public const string PROJECT_COST_CODE_WARNINGS_EXPORT = _PROJECT_COST_CODE_PREFIX + _WARNINGS_EXPORTED;
            public const string PROJECT_LOCATION_WARNINGS_EXPORT = _PROJECT_LOCATION_PREFIX + _WARNINGS_EXPORTED;
            public const string SUBMITTALS_WARNINGS_EXPORT = _SUBMITTAL_PREFIX + _WARNINGS_EXPORTED;
            /// <summary>
            /// Contact and punch warnings therefore differ from their valids exports, which carry
            /// "project.", e.g. "ux.imports.punch.warnings_exported" versus
            /// "ux.imports.punch.project.valids_exported".
            /// </summary>
            public const string CONTACT_WARNINGS_EXPORT = _CONTACT_PREFIX + _WARNINGS_EXPORTED;
            public const string PUNCH_WARNINGS_EXPORT = _PUNCH_PREFIX + _WARNINGS_EXPORTED;
            public const string SCHEDULE_WARNINGS_EXPORT = _SCHEDULE_PREFIX + _WARNINGS_EXPORTED;
            /// <summary>
            /// The singular WARNING in these four names still maps to the plural suffix, e.g.
            /// "ux.imports.custom_segment_tiered.project.warnings_exported".
            /// </summary>
            public const string PROJECT_TIERED_SEGMENT_WARNING_EXPORT = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _WARNINGS_EXPORTED;
            public const string COMPANY_TIERED_SEGMENT_WARNING_EXPORT = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _WARNINGS_EXPORTED;
            public const string PROJECT_FLAT_SEGMENT_WARNING_EXPORT = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _WARNINGS_EXPORTED;
            public const string COMPANY_FLAT_SEGMENT_WARNING_EXPORT = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _WARNINGS_EXPORTED;

            /// <summary>
            /// Error exports follow the warning pattern: unscoped for contact, punch, submittals
            /// and schedule, and scoped for directory, cost code, location and custom segments.
            /// </summary>
            public const string COMPANY_USER_ERRORS_EXPORT = _COMPANY_USER_DIRECTORY_PREFIX + _ERRORS_EXPORTED;
            public const string COMPANY_VENDOR_ERRORS_EXPORT = _COMPANY_VENDOR_DIRECTORY_PREFIX + _ERRORS_EXPORTED;
            public const string COMPANY_COST_CODE_ERRORS_EXPORT = _COMPANY_COST_CODE_PREFIX + _ERRORS_EXPORTED;
            public const string PROJECT_USER_ERRORS_EXPORT = _PROJECT_USER_DIRECTORY_PREFIX + _ERRORS_EXPORTED;
            public const string PROJECT_VENDOR_ERRORS_EXPORT = _PROJECT_VENDOR_DIRECTORY_PREFIX + _ERRORS_EXPORTED;
            public const string PROJECT_COST_CODE_ERRORS_EXPORT = _PROJECT_COST_CODE_PREFIX + _ERRORS_EXPORTED;
            public const string PROJECT_LOCATION_ERRORS_EXPORT = _PROJECT_LOCATION_PREFIX + _ERRORS_EXPORTED;
            /// <summary>
            /// Resolves to "ux.imports.contact.errors_exported".
            /// </summary>
            public const string CONTACT_ERRORS_EXPORT = _CONTACT_PREFIX + _ERRORS_EXPORTED;
            public const string PUNCH_ERRORS_EXPORT = _PUNCH_PREFIX + _ERRORS_EXPORTED;
            public const string SUBMITTALS_ERRORS_EXPORT = _SUBMITTAL_PREFIX + _ERRORS_EXPORTED;
            public const string SCHEDULE_ERRORS_EXPORT = _SCHEDULE_PREFIX + _ERRORS_EXPORTED;
            /// <summary>
            /// Resolves to "ux.imports.custom_segment_flat.project.errors_exported". The SEGMENTS
            /// and ERROR spelling in these four names does not affect the string.
            /// </summary>
            public const string PROJECT_CUSTOM_SEGMENTS_FLAT_ERROR_EXPORT = _PROJECT_CUSTOM_SEGMENT_FLAT_PREFIX + _ERRORS_EXPORTED;
            public const string PROJECT_CUSTOM_SEGMENTS_TIERED_ERROR_EXPORT = _PROJECT_CUSTOM_SEGMENT_TIERED_PREFIX + _ERRORS_EXPORTED;
            public const string COMPANY_CUSTOM_SEGMENTS_FLAT_ERROR_EXPORT = _COMPANY_CUSTOM_SEGMENT_FLAT_PREFIX + _ERRORS_EXPORTED;
            public const string COMPANY_CUSTOM_SEGMENTS_TIERED_ERROR_EXPORT = _COMPANY_CUSTOM_SEGMENT_TIERED_PREFIX + _ERRORS_EXPORTED;
        }
    }
}
