// Stands in for the Veldalin SDK and service: directory users, contacts (people), permission
// templates and work classifications.
using System.Collections.Generic;

namespace Veldalin.Api.Models
{
    /// <summary>
    /// The contact fields a directory user and a user sync row share.
    /// </summary>
    public abstract class UserFields
    {
        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string JobTitle { get; set; }

        public string EmployeeId { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string StateCode { get; set; }

        public string Zip { get; set; }

        public string CountryCode { get; set; }

        public string BusinessPhone { get; set; }

        public int? BusinessPhoneExtension { get; set; }

        public string FaxNumber { get; set; }

        public string MobilePhone { get; set; }

        public string Notes { get; set; }

        public long? WorkClassificationId { get; set; }
    }

    /// <summary>
    /// The fields a company user and a project user share.
    /// </summary>
    public abstract class DirectoryUser : UserFields
    {
        public long? Id { get; set; }

        public bool? IsEmployee { get; set; }

        public VendorCompact Vendor { get; set; }

        /// <summary>
        /// The default (project) permission template; for a project user, the one held in that project.
        /// </summary>
        public PermissionTemplate PermissionTemplate { get; set; }

        public PermissionTemplate CompanyPermissionTemplate { get; set; }
    }

    public class CompanyUser : DirectoryUser
    {
    }

    public class ProjectUser : DirectoryUser
    {
    }

    public class CompanyUserSyncBody
    {
        public CompanyUserSyncBodyUpdate[] Updates { get; set; }
    }

    public class CompanyUserSyncBodyUpdate : UserFields
    {
        public bool IsEmployee { get; set; }

        public long? VendorId { get; set; }

        public long? DefaultPermissionTemplateId { get; set; }

        public long? CompanyPermissionTemplateId { get; set; }
    }

    public class CompanyUserSyncResponse
    {
        public CompanyUser[] Entities { get; set; }

        public CompanyUserSyncError[] Errors { get; set; }
    }

    public class CompanyUserSyncError
    {
        public string EmailAddress { get; set; }

        public IDictionary<string, IEnumerable<string>> Errors { get; set; }
    }

    public class ProjectContactAddBody
    {
        public ProjectContactAddBodyUser User { get; set; }
    }

    public class ProjectContactAddBodyUser
    {
        public long? PermissionTemplateId { get; set; }
    }

    public class PermissionTemplateAssignmentsBody
    {
        public PermissionTemplateAssignmentsBodyPermissionTemplateAssignments PermissionTemplateAssignments { get; set; }
    }

    public class PermissionTemplateAssignmentsBodyPermissionTemplateAssignments
    {
        public long PermissionTemplateId { get; set; }

        public long UserId { get; set; }
    }

    public class PermissionTemplate
    {
        public long ServerId { get; set; }

        public string Name { get; set; }

        public bool? IsProjectSpecific { get; set; }
    }

    public class WorkClassification
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class FullPerson
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmployeeId { get; set; }

        public bool IsEmployee { get; set; }

        public long? WorkClassificationId { get; set; }
    }

    /// <summary>
    /// A project contact who is not a user.
    /// </summary>
    public class Person : FullPerson
    {
        public long Id { get; set; }
    }
}
