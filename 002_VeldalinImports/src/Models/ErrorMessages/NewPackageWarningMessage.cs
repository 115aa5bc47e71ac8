/*
 * A ResolvableWarning always labelled "Package Number". Only the issue string varies; the message
 * and instruction are fixed Resources strings.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class NewPackageWarningMessage : ResolvableWarning
    {
        public NewPackageWarningMessage(string issue)
            : base("Package Number", issue, Resources.WarningMessagesCreatePackages)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesCreatePackages;
    }
}
