using System;
using System.Linq;

namespace Imports.Models
{
    /// <summary>
    /// A user's access level to a Veldalin tool, ordered from None to Admin.
    /// </summary>
    public class ToolAccess : Enumeration
    {
        public static readonly ToolAccess None = new ToolAccess(0, "none");
        public static readonly ToolAccess ReadOnly = new ToolAccess(1, "read_only");
        public static readonly ToolAccess Standard = new ToolAccess(2, "standard");
        public static readonly ToolAccess Admin = new ToolAccess(3, "admin");

        private static readonly ToolAccess[] _all = { None, ReadOnly, Standard, Admin };

        private ToolAccess(int value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// The level named by the API's user access level, or null when the name is unknown.
        /// </summary>
        public static ToolAccess Parse(string userAccessLevelName)
        {
            return _all.FirstOrDefault(access => string.Equals(access.Name, userAccessLevelName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool operator <(ToolAccess left, ToolAccess right) => left.Value < right.Value;

        public static bool operator >(ToolAccess left, ToolAccess right) => left.Value > right.Value;
    }
}
