using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// A location tier cannot contain '&gt;', the separator that joins tiers into a full location.
    /// A null field passes.
    /// </summary>
    public class ValidLocationNameAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidLocationName; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            return field == null || field.IndexOf('>') < 0;
        }
    }
}
