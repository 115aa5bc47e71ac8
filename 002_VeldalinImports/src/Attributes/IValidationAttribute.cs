/*
 * Declares a field-validator contract returning a message and ErrorType on failure, plus a
 * three-value Color enum.
 */
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Attributes
{
    public enum Color
    {
        Red,
        Orange,
        Green
    }

    public interface IValidationAttribute
    {
        string InvalidMessage { get; }
        ErrorType ErrorType { get; }
        bool IsValid(string field);
    }
}
