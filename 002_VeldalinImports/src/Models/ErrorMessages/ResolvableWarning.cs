/*
 * The base for warnings that carry an Issue and an instructional message. Its constructor fixes
 * the severity at ErrorType.Warning.
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
    public abstract class ResolvableWarning : ErrorMessage
    {
        protected ResolvableWarning(string column, string issue, string message) : base(column, ErrorType.Warning, message)
        {
            Issue = issue;
        }

        public string Issue { get; }

        public abstract string DisplayInstructionalMessage { get; } 
    }
}
