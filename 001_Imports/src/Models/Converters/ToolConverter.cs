/*
 * Maps a tool permission to a Tool: Name becomes EngineName, and the access level, which must be
 * non-null, collapses to its name.
 */
using Veldalin.Api.Models;

namespace Imports.Models.Converters
{
    public static class ToolConverter
    {
        public static Tool Convert(ToolPermission toolPermission) => new Tool()
        {
            EngineName = toolPermission.Name,
            Id = toolPermission.Id,
            UserAccessLevel = toolPermission.UserAccessLevel.Name,
        };
    }
}
