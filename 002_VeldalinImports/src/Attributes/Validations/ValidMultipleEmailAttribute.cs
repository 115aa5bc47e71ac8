using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field may hold several e-mail addresses, split as CharacterFixer.SplitField splits
    /// them (line breaks, '|' or ';'); every one must be valid. Blank input passes.
    /// </summary>
    public class ValidMultipleEmailAttribute : Attribute, IValidationAttribute
    {

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidEmail; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            return CharacterFixer.SplitField(field).All(email => Regex.IsMatch(email, ValidSingleEmailAttribute.EMAIL_PATTERN));
        }
    }
}
