/*
 * Validation attribute that passes blank or whitespace input and otherwise requires an exact parse
 * with the en-US short date pattern "d" (M/d/yyyy), so dashed forms fail; failures are reported as
 * Error type.
 */
using System;
using System.Globalization;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Attributes.Validations
{
    public class DateFormatAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidDateFormat; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }
            return DateTime.TryParseExact(field, @"d", CultureInfo.CreateSpecificCulture(@"en-US"), DateTimeStyles.None, out var _d);
        }
    }
}
