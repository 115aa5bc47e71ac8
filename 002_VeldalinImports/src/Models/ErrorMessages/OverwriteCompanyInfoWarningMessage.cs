/*
 * A ResolvableWarning with a caller-chosen column and issue. It uses the same two Resources
 * strings as OverwriteCompanyWarningMessage, so only the type tells the two apart.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteCompanyInfoWarningMessage : ResolvableWarning
    {
        public OverwriteCompanyInfoWarningMessage(string column, string issue)
            : base(column, issue, Resources.WarningMessagesOverwriteCompanies)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteCompanies;
    }
}
