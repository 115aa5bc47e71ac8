// Stands in for the Veldalin SDK and service: companies, projects, the signed-in user, sessions,
// tool permissions and regions.
using System.Collections.Generic;

namespace Veldalin.Api.Models
{
    public class Company
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class Project
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public string TzName { get; set; }

        /// <summary>
        /// Not sent by the service: the app sets it for display.
        /// </summary>
        public string DisplayName { get; set; }
    }

    public class ProjectConfiguration
    {
        public bool? AllowManualCalendarEdits { get; set; }
    }

    public class User
    {
        public long Id { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A change to a user's standing in a company; unset fields are left as they are.
    /// </summary>
    public class FullUser
    {
        public long? Id { get; set; }

        public bool? IsActive { get; set; }
    }

    public class AuthSession
    {
        public string AccessToken { get; set; }
    }

    public class Error
    {
        public string Message { get; set; }
    }

    public class PermissionManifest
    {
        public List<ToolPermission> Tools { get; set; }
    }

    public class ToolPermission
    {
        public long Id { get; set; }

        /// <summary>
        /// The tool's engine name, e.g. "admin", "directory", "punch_list", "calendar", "submittal_log".
        /// </summary>
        public string Name { get; set; }

        public AccessLevel UserAccessLevel { get; set; }
    }

    public class AccessLevel
    {
        /// <summary>
        /// "none", "read_only", "standard" or "admin".
        /// </summary>
        public string Name { get; set; }
    }

    public class Tool
    {
        public long Id { get; set; }

        public string EngineName { get; set; }

        public string UserAccessLevel { get; set; }
    }

    public class Region
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class SubRegion
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
