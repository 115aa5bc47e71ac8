/*
 * A warning that an imported custom segment already exists; it carries the issue text and
 * instructions about overwriting segments.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteCustomSegmentWarningMessage: ResolvableWarning
    {
        public OverwriteCustomSegmentWarningMessage(string column, string issue) : base(column, issue, Resources.ErrorMessageCustomSegmentAlreadyExists) { }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesOverwriteSegments;
    }
}
