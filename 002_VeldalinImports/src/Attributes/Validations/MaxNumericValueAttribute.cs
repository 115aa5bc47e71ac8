using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must be a whole number no greater than the given maximum. Blank input passes.
    /// </summary>
    public class MaxNumericValueAttribute : Attribute, IValidationAttribute
    {
        private readonly long _maxValue;

        public MaxNumericValueAttribute(long maxValue)
        {
            _maxValue = maxValue;
        }

        public string InvalidMessage { get { return string.Format(Resources.ValidationAttributeMessageMaxNumericValue, _maxValue); } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            return long.TryParse(field, out long value) && value <= _maxValue;
        }
    }
}
