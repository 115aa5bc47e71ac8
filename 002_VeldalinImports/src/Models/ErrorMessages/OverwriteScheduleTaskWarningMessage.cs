/*
 * A warning about overwriting an existing schedule task; it carries the issue text and a matching
 * instructional message for display.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteScheduleTaskWarningMessage: ResolvableWarning
    {
        public OverwriteScheduleTaskWarningMessage(string column, string issue) : base(column, issue, Resources.WarningMessageOverwriteScheduleTask) { }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteScheduleTasks;
    }
}
