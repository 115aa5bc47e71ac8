/*
 * An error tied to a schedule id column, with Error severity and a fixed resource message; callers
 * pass only the column.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class ScheduleIdPresentErrorMessage: ErrorMessage
    {
        public ScheduleIdPresentErrorMessage(string column) : base(column, ErrorType.Error, Resources.ErrorMessageScheduleIdPresent) { }
    }
}
