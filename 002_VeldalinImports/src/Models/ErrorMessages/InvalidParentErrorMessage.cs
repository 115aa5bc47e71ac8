/*
 * An ErrorMessage fixed at ErrorType.Error, with column and text from the caller.
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
    public class InvalidParentErrorMessage : ErrorMessage
    {
        public InvalidParentErrorMessage(string column, string message) : base(column, ErrorType.Error, message)
        {
        }
    }
}
