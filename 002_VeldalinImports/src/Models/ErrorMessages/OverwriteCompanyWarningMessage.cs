/*
 * A ResolvableWarning that passes column and issue through. It uses
 * WarningMessagesOverwriteCompanies as its message and
 * InstructionalWarningMessagesOverwriteCompanies as its instruction.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteCompanyWarningMessage : ResolvableWarning
    {
        public OverwriteCompanyWarningMessage(string column, string issue)
            : base(column, issue, Resources.WarningMessagesOverwriteCompanies)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteCompanies;
    }
}
