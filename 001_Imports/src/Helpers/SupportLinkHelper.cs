/*
 * Returns support-site article addresses for each import page, chosen by import type and, on some
 * pages, by level and action. All of them except the feedback, terms and privacy addresses are
 * built on BaseSupportUrl, which picks a language subdomain from the UI culture. A type with no
 * case on a page falls back to the general data-imports documentation page.
 */
using Imports.Models;
using static Veldalin.Imports.ImportConstants;
using System;
using System.Threading;

namespace Imports.Helpers
{
    public static class SupportLinkHelper
    {
        /// <summary>
        /// Computed once during type initialization from the current thread's UI culture; later
        /// culture changes do not alter it for the rest of the process.
        /// </summary>
        private static readonly string BaseSupportUrl = _GetSupportBaseURL();


        /// <summary>
        /// Article on preparing the import file. Only Users, Vendors and CostCodes use
        /// isProjectLevel to choose between the project-level and company-level article. Other
        /// listed types map to one article each, and unlisted types get the documentation page.
        /// </summary>
        public static string GetSupportLinkForTemplatePage(ImportType importType, bool isProjectLevel)
        {
            switch (importType)
            {
                case ImportType.Users:
                case ImportType.Vendors:
                    return isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-directory/tutorials/prepare-users-vendors-for-import-to-the-data-imports-app" : BaseSupportUrl + "/products/data-imports/user-guide/company-directory/tutorials/prepare-users-vendors-for-import-to-the-data-imports-app";

                case ImportType.CostCodes:
                    return isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-admin/tutorials/prepare-cost-codes-for-import-to-the-data-imports-app" : BaseSupportUrl + "/products/data-imports/user-guide/company-admin/tutorials/prepare-cost-codes-for-import-to-the-data-imports-app";

                case ImportType.CustomSegmentsFlat:
                case ImportType.CustomSegmentsTiered:
                    return BaseSupportUrl + "/products/data-imports/prepare-segment-items-for-import-to-the-data-imports-app";

                case ImportType.Locations:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-admin/tutorials/prepare-multi-tiered-locations-for-import-to-the-data-imports-app";

                case ImportType.Schedule:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-schedule/tutorials/prepare-schedule-tasks-for-import-to-the-data-imports-app";

                case ImportType.Submittals:
                    return BaseSupportUrl + "/products/data-imports/user-guide/submittals/tutorials/prepare-submittals-for-import-to-the-data-imports-app";

                case ImportType.Contacts:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-directory/tutorials/prepare-contacts-for-import-to-the-data-imports-app";

                case ImportType.Punch:
                    return BaseSupportUrl + "/products/data-imports/user-guide/punch-list/tutorials/prepare-punch-list-items-for-import-to-the-data-imports-app";

                default:
                    return GetDocumentationLink();
            }
        }

        /// <summary>
        /// Article for the select-template step. For Users and Vendors, ImportAction.Add picks the
        /// import article and any other action picks the update article, each in a project or
        /// company form, which gives four possible links. CostCodes and both custom segment types
        /// vary by level only.
        /// </summary>
        public static string GetSupportLinkForSelectTemplatePage(ImportType importType, ImportAction importAction, bool isProjectLevel)
        {
            switch (importType)
            {
                case ImportType.Users:
                case ImportType.Vendors:
                    return importAction == ImportAction.Add
                        ? isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-directory/tutorials/import-users-vendors-into-your-project-level-directory-tool-data-imports" : BaseSupportUrl + "/products/data-imports/user-guide/company-directory/tutorials/import-users-vendors-into-your-company-level-directory-tool-data-imports"
                        : isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-directory/tutorials/update-users-vendors-in-your-project-level-directory-tool-data-imports" : BaseSupportUrl + "/products/data-imports/user-guide/company-directory/tutorials/update-users-vendors-in-your-company-level-directory-tool-data-imports";

                case ImportType.CostCodes:
                    return isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-admin/tutorials/import-cost-codes-into-your-project-level-admin-tool-data-imports"
                                        : BaseSupportUrl + "/products/data-imports/user-guide/company-admin/tutorials/import-cost-codes-into-your-company-level-admin-tool-data-imports";

                case ImportType.CustomSegmentsFlat:
                case ImportType.CustomSegmentsTiered:
                    return isProjectLevel ? BaseSupportUrl + "/products/data-imports/user-guide/project-admin/tutorials/import-cost-codes-into-your-project-level-admin-tool-data-imports"
                                        : BaseSupportUrl + "/products/data-imports/user-guide/company-admin/tutorials/import-cost-codes-into-your-company-level-admin-tool-data-imports";

                case ImportType.Locations:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-admin/tutorials/import-locations-into-your-project-level-admin-tool-data-imports";

                case ImportType.Schedule:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-schedule/tutorials/import-schedule-tasks-into-your-project-level-schedule-tool-data-imports";

                case ImportType.Submittals:
                    return BaseSupportUrl + "/products/data-imports/user-guide/submittals/tutorials/import-submittals-into-your-project-level-submittals-tool-data-imports";

                case ImportType.Contacts:
                    return BaseSupportUrl + "/products/data-imports/user-guide/project-directory/tutorials/import-contacts-into-your-project-level-directory-tool-data-imports";

                case ImportType.Punch:
                    return BaseSupportUrl + "/products/data-imports/user-guide/punch-list/tutorials/import-punch-list-items-into-your-project-level-punch-list-tool-data-imports";

                default:
                    return GetDocumentationLink();
            }
        }

        /// <summary>
        /// Every listed type gets the same error FAQ; the switch only separates known types from
        /// the documentation fallback.
        /// </summary>
        public static string GetSupportLinkForValidationPage(ImportType importType)
        {
            switch (importType)
            {
                case ImportType.Users:
                case ImportType.Vendors:
                case ImportType.CostCodes:
                case ImportType.CustomSegmentsFlat:
                case ImportType.CustomSegmentsTiered:
                case ImportType.Locations:
                case ImportType.Schedule:
                case ImportType.Submittals:
                case ImportType.Contacts:
                case ImportType.Punch:
                    return $"{BaseSupportUrl}/faq/why-am-i-receiving-an-error-message-in-the-data-imports-app";

                default:
                    return GetDocumentationLink();
            }
        }

        /// <summary>
        /// Same mapping as the validation page: the error FAQ for every listed type, documentation
        /// otherwise.
        /// </summary>
        public static string GetSupportLinkForUploadPage(ImportType importType)
        {
            switch (importType)
            {
                case ImportType.Users:
                case ImportType.Vendors:
                case ImportType.CostCodes:
                case ImportType.CustomSegmentsFlat:
                case ImportType.CustomSegmentsTiered:
                case ImportType.Locations:
                case ImportType.Schedule:
                case ImportType.Submittals:
                case ImportType.Contacts:
                case ImportType.Punch:
                    return $"{BaseSupportUrl}/faq/why-am-i-receiving-an-error-message-in-the-data-imports-app";

                default:
                    return GetDocumentationLink();
            }
        }

        public static string GetContactSupportLink()
        {
            return $"{BaseSupportUrl}/references/contact-support";
        }

        /// <summary>
        /// Fallback target of every page-link method above.
        /// </summary>
        public static string GetDocumentationLink()
        {
            return $"{BaseSupportUrl}/products/data-imports";
        }

        /// <summary>
        /// Fixed address; it does not follow the culture-based base.
        /// </summary>
        public static string GetFeedbackLink()
        {
            return "https://feedback.vendor.example/forums/customer-feedback";
        }

        public static string GetReleaseNotesLink()
        {
            return $"{BaseSupportUrl}/products/data-imports/release-notes";
        }

        public static string GetTermsOfServiceLink()
        {
            // The terms and privacy addresses likewise ignore the UI culture.
            return "https://www.vendor.example/legal/terms-of-service";
        }

        public static string GetPrivacyPolicyLink()
        {
            return "https://www.vendor.example/legal/privacy";
        }

        #region Private Support Methods

        /// <summary>
        /// Builds the base address with an optional language prefix on the host. For example, es-MX
        /// gives the es. prefix, fr-FR and fr-CA both give fr-CA., and en-US or the invariant
        /// culture gives none.
        /// </summary>
        private static string _GetSupportBaseURL()
        {
            var language = "";

            // ToString yields the culture name, e.g. es-MX. Because the match includes the hyphen,
            // a neutral culture named just es or fr gets no prefix.
            var cultureAtStartUp = Thread.CurrentThread.CurrentUICulture.ToString();
            if (cultureAtStartUp.StartsWith("es-"))
            {
                language = "es.";
            }

            // The two checks cannot both match, so their order does not matter; every French
            // specific culture shares the fr-CA site.
            if (cultureAtStartUp.StartsWith("fr-"))
            {
                language = "fr-CA.";
            }

            return $"https://{language}support.vendor.example";
        }
        #endregion
    }
}
