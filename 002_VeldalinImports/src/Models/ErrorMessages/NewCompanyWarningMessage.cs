/*
 * A ResolvableWarning with a caller-chosen column and issue. Its message and instruction are the
 * WarningMessagesCreateCompanies and InstructionalWarningMessagesCreateCompanies resources.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class NewCompanyWarningMessage : ResolvableWarning
    {
        public NewCompanyWarningMessage(string column, string issue)
            : base(column, issue, Resources.WarningMessagesCreateCompanies)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesCreateCompanies;
    }
}
