/*
 * An ErrorMessage of ErrorType.Error for a given column, whose text is always
 * Resources.ErrorMessageOverwriteContact.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class OverwriteContactErrorMessage : ErrorMessage
    {
        public OverwriteContactErrorMessage(string column)
            : base(column, ErrorType.Error, Resources.ErrorMessageOverwriteContact)
        {
        }
    }
}
