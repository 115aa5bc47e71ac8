using System;
using System.Globalization;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// Checks date-times in the en-US forms DateTimeOffsetHelper.ConvertDateTime reads, with or
    /// without an offset, for example "3/14/2024 1:30 PM" or "03/14/2024 13:30 -05:00". A date
    /// alone also passes. Blank input passes.
    /// </summary>
    public class DateTimeFormatAttribute : Attribute, IValidationAttribute
    {
        private static readonly string[] _DATE_FORMAT = { "d", "g", "MM/dd/yyyy HH:mm" };
        private static readonly string[] _DATE_FORMAT_WITH_TIME_ZONE = { "MM/dd/yyyy hh:mm tt zzz", "MM/dd/yyyy HH:mm zzz" };

        public string InvalidMessage { get { return Resources.ValidationAttributeMessageInvalidDateTimeFormat; } }
        public ErrorType ErrorType { get { return ErrorType.Error; } }

        public bool IsValid(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return true;
            }

            var culture = CultureInfo.CreateSpecificCulture(@"en-US");
            return DateTimeOffset.TryParseExact(field, _DATE_FORMAT_WITH_TIME_ZONE, culture, DateTimeStyles.None, out var _offset) ||
                DateTime.TryParseExact(field, _DATE_FORMAT, culture, DateTimeStyles.None, out var _d);
        }
    }
}
