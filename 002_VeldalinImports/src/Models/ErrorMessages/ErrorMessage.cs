/*
 * Holds one validation problem: a column, an ErrorType and text. DisplayMessage is rebuilt on each
 * read, so "City" and "is too long" give "City: is too long".
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
    public class ErrorMessage
    {
        public ErrorMessage(string column, ErrorType errorType, string message)
        {
            Column = column;
            ErrorType = errorType;
            Message = message;
        }

        public string Column { get; set; }
        public ErrorType ErrorType { get; set; }
        public string Message { get; set; }

        public string DisplayMessage => Column + ": " + Message;
    }
}
