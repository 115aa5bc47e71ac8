using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must be a whole number from 0 to 100, the form the schedule upload parses, so
    /// "50%" and "12.5" fail. Blank input passes.
    /// </summary>
    public class PercentAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidPercent; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            return long.TryParse(field, out long percent) && percent >= 0 && percent <= 100;
        }
    }
}
