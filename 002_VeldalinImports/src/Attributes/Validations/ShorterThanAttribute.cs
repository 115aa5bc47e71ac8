using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must have fewer characters than the given length, so ShorterThan(256) allows at
    /// most 255. A null field passes.
    /// </summary>
    public class ShorterThanAttribute : Attribute, IValidationAttribute
    {
        private readonly int _length;

        public ShorterThanAttribute(int length)
        {
            _length = length;
        }

        public string InvalidMessage { get { return string.Format(Resources.ValidationAttributeMessageShorterThan, _length); } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            return field == null || field.Length < _length;
        }
    }
}
