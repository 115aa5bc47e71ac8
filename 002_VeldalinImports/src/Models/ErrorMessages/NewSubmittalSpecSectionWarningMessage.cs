/*
 * A ResolvableWarning always labelled "Submittal Spec Section Number". The caller passes only the
 * issue, and both displayed texts are fixed Resources strings.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class NewSubmittalSpecSectionWarningMessage : ResolvableWarning
    {
        public NewSubmittalSpecSectionWarningMessage(string issue)
            : base("Submittal Spec Section Number", issue, Resources.WarningMessagesCreateSpecSections)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesCreateSpecSections;
    }
}
