/*
 * A warning about overwriting existing users; it carries the issue text and an instructional
 * message about user overwrites.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteUserWarningMessage : ResolvableWarning
    {
        public OverwriteUserWarningMessage(string column, string issue) : base(column, issue, Resources.WarningMessageOverwriteUsers) { }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteUsers;
    }
}
