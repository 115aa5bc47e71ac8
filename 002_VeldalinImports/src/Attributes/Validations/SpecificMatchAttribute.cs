using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using System;
using System.Linq;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// The field must be one of the given values. Case-sensitive matching is meant for values
    /// sent to the API as they are, such as "yes_known"; blank input passes.
    /// </summary>
    public class SpecificMatchAttribute : Attribute, IValidationAttribute
    {
        private readonly bool _caseSensitive;
        private readonly string[] _matches;

        public SpecificMatchAttribute(bool caseSensitive, params string[] matches)
        {
            _caseSensitive = caseSensitive;
            _matches = matches;
        }

        public string InvalidMessage { get { return string.Format(Resources.ValidationAttributeMessageSpecificMatch, string.Join(", ", _matches)); } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            return _matches.Contains(field, _caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
        }
    }
}
