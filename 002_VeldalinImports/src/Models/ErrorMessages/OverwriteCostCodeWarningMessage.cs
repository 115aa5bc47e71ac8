/*
 * A ResolvableWarning whose message is the ErrorMessageCostCodeAlreadyExists resource and whose
 * instruction is InstructionalWarningMessagesOverwriteCostCodes.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteCostCodeWarningMessage : ResolvableWarning
    {
        public OverwriteCostCodeWarningMessage(string column, string issue)
            : base(column, issue, Resources.ErrorMessageCostCodeAlreadyExists)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteCostCodes;
    }
}
