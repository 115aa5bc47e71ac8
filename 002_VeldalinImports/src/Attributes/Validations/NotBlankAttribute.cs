using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// Marks a required column: null, empty and whitespace-only fields fail.
    /// </summary>
    public class NotBlankAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageNotBlank; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            return !string.IsNullOrWhiteSpace(field);
        }
    }
}
