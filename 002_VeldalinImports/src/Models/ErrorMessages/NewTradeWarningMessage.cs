/*
 * A ResolvableWarning whose column label is the lowercase literal "trades". The issue varies, and
 * both texts come from Resources.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class NewTradeWarningMessage : ResolvableWarning
    {
        public NewTradeWarningMessage(string issue)
            : base("trades", issue, Resources.WarningMessagesCreateTrades)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesCreateTrades;
    }
}
