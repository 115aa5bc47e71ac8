/*
 * A ResolvableWarning for one punch row, always under the column "Punch Item Number". Its issue
 * text is PunchItemNumber and ItemName joined by three spaces, e.g. "12   Door", and both of its
 * texts come from Resources.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class ExistingPunchItemNumberWarningMessage : ResolvableWarning
    {
        public ExistingPunchItemNumberWarningMessage(ImportPunchModel importModel) : base(
            "Punch Item Number", $"{importModel.PunchItemNumber}   {importModel.ItemName}",
            Resources.WarningMessageExistingPunchItemNumber)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessageExistingPunchItemNumber;
    }
}
