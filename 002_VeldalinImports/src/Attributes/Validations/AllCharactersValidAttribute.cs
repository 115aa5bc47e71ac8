/*
 * Validation attribute that accepts null and rejects any string containing the character with code
 * 65533, reporting an Error-type result with the invalid-characters resource message.
 */
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    public class AllCharactersValidAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidCharacters; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (field == null)
            {
                return true;
            }

            return !field.Contains(Convert.ToChar(65533).ToString());
        }
    }
}
