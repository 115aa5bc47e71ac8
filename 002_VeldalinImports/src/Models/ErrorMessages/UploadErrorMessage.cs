/*
 * An error with a caller-supplied message; a null column becomes an empty string.
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
    public class UploadErrorMessage: ErrorMessage
    {
        public UploadErrorMessage(string column, string message) : base(column ?? "", ErrorType.Error, message) { }
    }
}
