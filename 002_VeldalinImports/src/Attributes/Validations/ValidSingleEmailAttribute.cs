using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;
using System.Text.RegularExpressions;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must be one e-mail address, checked with the pattern the holders use; a list of
    /// addresses fails. Blank input passes.
    /// </summary>
    public class ValidSingleEmailAttribute : Attribute, IValidationAttribute
    {
        internal const string EMAIL_PATTERN = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidEmail; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            return Regex.IsMatch(field, EMAIL_PATTERN);
        }
    }
}
