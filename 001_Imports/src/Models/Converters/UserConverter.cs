/*
 * Builds user request bodies from import rows, and export rows from existing users. The update
 * path copies row fields into a company user sync body, parsing the phone extension and employee
 * flag and taking the vendor id from the caller rather than the row. Two small builders wrap a
 * permission template id into a project contact add body or into a single template assignment. The
 * two ConvertToImportUserModel overloads run the same mapping for company users and project users
 * and turn ids into names for export, so a field added to one belongs in the other too.
 */
using System.Collections.Generic;
using System.Linq;
using Imports.Models;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Helpers;

namespace Imports.Models.Converters
{
    public static class UserConverter
    {
        /// <summary>
        /// An extension that is not a plain integer, e.g. "ext 12" or empty, becomes null, while
        /// "12" becomes 12.
        /// </summary>
        public static CompanyUserSyncBodyUpdate ConvertToCompanyUserSyncBody_Update(ImportUserModel importModel, long? companyVendorId)
        {
            int? extension = null;

            if (int.TryParse(importModel.BusinessPhoneExtension, out int tempExtension))
                extension = tempExtension;

            // The row's State and Country go to StateCode and CountryCode. Permission templates
            // and work classification are read as ids here, whereas the export side writes them as
            // names.
            return new CompanyUserSyncBodyUpdate()
            {
                FirstName = importModel.FirstName,
                LastName = importModel.LastName,
                IsEmployee = StringHelper.ParseToBoolOrDefault(importModel.IsEmployeeOf),
                EmployeeId = importModel.EmployeeId,
                JobTitle = importModel.JobTitle,
                Address = importModel.Address,
                City = importModel.City,
                StateCode = importModel.State,
                Zip = importModel.Zip,
                CountryCode = importModel.Country,
                BusinessPhone = importModel.BusinessPhone,
                BusinessPhoneExtension = extension,
                FaxNumber = importModel.FaxNumber,
                MobilePhone = importModel.MobilePhone,
                EmailAddress = importModel.EmailAddress,
                Notes = importModel.Notes,
                VendorId = companyVendorId,
                DefaultPermissionTemplateId = importModel.DefaultPermissionTemplateIdCompany,
                CompanyPermissionTemplateId = importModel.CompanyPermissionTemplateId,
                WorkClassificationId = importModel.WorkClassificationId
            };
        }

        /// <summary>
        /// Only the permission template is set; every other user field of the body stays at its
        /// default.
        /// </summary>
        public static ProjectContactAddBody ConvertToProjectContactAddBody(long? permissionTemplateId)
        {
            return new ProjectContactAddBody()
            {
                User = new ProjectContactAddBodyUser()
                {
                    PermissionTemplateId = permissionTemplateId,
                }
            };
        }

        /// <summary>
        /// Wraps exactly one user-to-template pair in the assignment body.
        /// </summary>
        public static PermissionTemplateAssignmentsBody ConvertToPermissionTemplateUpdateBody(long projectPermissionTemplateId, long userId)
        {
            return new PermissionTemplateAssignmentsBody()
            {
                PermissionTemplateAssignments = new PermissionTemplateAssignmentsBodyPermissionTemplateAssignments()
                {
                    PermissionTemplateId = projectPermissionTemplateId,
                    UserId = userId,
                }
            };
        }

        /// <summary>
        /// Work classification is looked up only when a list is given and the id is positive. No
        /// match or no list yields null, and when ids are duplicated the first entry wins.
        /// </summary>
        public static ImportUserModel ConvertToImportUserModel(CompanyUser user, bool isProjectLevel, IList<WorkClassification>? workClassificationList = null)
        {
            string? workClassificationName = null;
            if (workClassificationList is not null && user.WorkClassificationId > 0)
            {
                workClassificationName = workClassificationList.FirstOrDefault(wc => wc.Id == user.WorkClassificationId)?.Name;
            }

            // The company and template columns come from navigation objects, and each is null when
            // its object is absent. The extension number is written back as text, e.g. 12 becomes
            // "12".
            return new ImportUserModel
            {
                Address = user.Address,
                BusinessPhone = user.BusinessPhone,
                BusinessPhoneExtension = user.BusinessPhoneExtension?.ToString(),
                City = user.City,
                Company = user.Vendor?.Name,
                CompanyPermissionTemplate = user.CompanyPermissionTemplate?.Name,
                Country = user.CountryCode,
                DefaultPermissionTemplate = user.PermissionTemplate?.Name,
                EmailAddress = user.EmailAddress,
                EmployeeId = user.EmployeeId,
                FaxNumber = user.FaxNumber,
                FirstName = user.FirstName,
                IsEmployeeOf = StringHelper.ToYesNoString(user.IsEmployee),
                IsProjectLevel = isProjectLevel,
                JobTitle = user.JobTitle,
                LastName = user.LastName,
                MobilePhone = user.MobilePhone,
                Notes = user.Notes,
                State = user.StateCode,
                WorkClassification = workClassificationName,
                Zip = user.Zip,
            };
        }

        /// <summary>
        /// Same mapping as the company user overload, applied to project users; keep the two in
        /// step.
        /// </summary>
        public static ImportUserModel ConvertToImportUserModel(ProjectUser user, bool isProjectLevel, IList<WorkClassification>? workClassificationList = null)
        {
            string? workclassificationName = null;
            if (workClassificationList is not null && user.WorkClassificationId > 0)
            {
                workclassificationName = workClassificationList.FirstOrDefault(wc => wc.Id == user.WorkClassificationId)?.Name;
            }

            return new ImportUserModel
            {
                Address = user.Address,
                BusinessPhone = user.BusinessPhone,
                BusinessPhoneExtension = user.BusinessPhoneExtension?.ToString(),
                City = user.City,
                Company = user.Vendor?.Name,
                CompanyPermissionTemplate = user.CompanyPermissionTemplate?.Name,
                Country = user.CountryCode,
                DefaultPermissionTemplate = user.PermissionTemplate?.Name,
                EmailAddress = user.EmailAddress,
                EmployeeId = user.EmployeeId,
                FaxNumber = user.FaxNumber,
                FirstName = user.FirstName,
                IsEmployeeOf = StringHelper.ToYesNoString(user.IsEmployee),
                IsProjectLevel = isProjectLevel,
                JobTitle = user.JobTitle,
                LastName = user.LastName,
                MobilePhone = user.MobilePhone,
                Notes = user.Notes,
                State = user.StateCode,
                WorkClassification = workclassificationName,
                Zip = user.Zip,
            };
        }
    }
}
