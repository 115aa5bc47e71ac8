using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;
using System;
using System.Linq;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// Each item of a field that holds several values, split as CharacterFixer.SplitField splits
    /// them, must have fewer characters than the given length. A null field passes.
    /// </summary>
    public class DelimitedStringShorterThanAttribute : Attribute, IValidationAttribute
    {
        private readonly int _length;

        public DelimitedStringShorterThanAttribute(int length)
        {
            _length = length;
        }

        public string InvalidMessage { get { return string.Format(Resources.ValidationAttributeMessageDelimitedStringShorterThan, _length); } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            return CharacterFixer.SplitField(field).All(item => item.Length < _length);
        }
    }
}
