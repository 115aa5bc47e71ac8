/*
 * Validates an import field as a number. Whole numbers are parsed as long; when decimals are
 * allowed, any number is parsed as decimal. Both use the invariant culture, and the invalid
 * message matches the mode.
 */
using System;
using System.Globalization;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must be a whole number, or any number when decimals are allowed, for example
    /// "1,250.50". Blank input passes.
    /// </summary>
    public class NumericAttribute : Attribute, IValidationAttribute
    {
        private readonly bool _allowDecimals;

        public NumericAttribute(bool allowDecimals)
        {
            _allowDecimals = allowDecimals;
        }

        public string InvalidMessage { get { return _allowDecimals ? Resources.ValidationAttributeMessageInvalidNumber : Resources.ValidationAttributeMessageInvalidWholeNumber; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            // NumberStyles.Number allows thousands separators and a decimal point, while Integer
            // allows only a sign and surrounding white space. So "1,250" fails as a whole number,
            // as does any value outside long's range.
            return _allowDecimals
                ? decimal.TryParse(field, NumberStyles.Number, CultureInfo.InvariantCulture, out var _decimal)
                : long.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out var _long);
        }
    }
}
