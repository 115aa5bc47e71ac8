/*
 * A ResolvableWarning that passes column and issue through unchanged. Its message and instruction
 * are the Resources strings for overwriting company names.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteCompanysNameWarningMessage : ResolvableWarning
    {
        public OverwriteCompanysNameWarningMessage(string column, string issue)
            : base(column, issue, Resources.WarningMessagesOverwriteCompanyNames)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteCompanyNames;
    }
}
