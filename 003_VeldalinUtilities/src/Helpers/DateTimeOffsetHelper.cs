/*
 * Parses, normalizes and formats date-times against a project time zone given by name.
 * ConvertDateTime and ToString both rely on _GetTimezoneOffset. It resolves the name through
 * TZConvert and derives the UTC offset, falling back to the machine's local offset when the name
 * is null or unknown.
 */
using System;
using System.Globalization;
using System.Linq;
using TimeZoneConverter;

namespace Veldalin.Utilities.Helpers
{
    public class DateTimeOffsetHelper
    {
        private const string _OUTPUT_DATE_FORMAT = "MM/dd/yyyy HH:mm zzz";
        /// <summary>
        /// These formats carry no offset; "d" and "g" are the en-US short date and short date-time
        /// patterns.
        /// </summary>
        private static readonly string[] _DATE_FORMAT = { "d", "g", "MM/dd/yyyy HH:mm" };
        private static readonly string[] _DATE_FORMAT_WITH_TIME_ZONE = { "MM/dd/yyyy hh:mm tt zzz", "MM/dd/yyyy HH:mm zzz" };
        private static readonly IFormatProvider _FORMAT_PROVIDER = CultureInfo.CreateSpecificCulture("en-US");

        public static DateTimeOffset? ConvertDateTime(string dateTimeString, string projectTimeZone)
        {
            // Text that carries its own offset is kept as written. Only offset-less text takes the
            // project zone's offset, and anything else yields null.
            if (DateTimeOffset.TryParseExact(dateTimeString, _DATE_FORMAT_WITH_TIME_ZONE, _FORMAT_PROVIDER, DateTimeStyles.None, out DateTimeOffset dateTimeWithTimeZone))
            {
                return dateTimeWithTimeZone;
            }
            else if (DateTime.TryParseExact(dateTimeString, _DATE_FORMAT, _FORMAT_PROVIDER, DateTimeStyles.None, out DateTime dateTimeWithNoTimeZone))
            {
                return _ConvertToProjectOrUserDateTime(dateTimeWithNoTimeZone, projectTimeZone);
            }
            else
            {
                return null;
            }
        }

        public static DateTimeOffset? GetEndOfDay(DateTimeOffset? dateTimeOffset)
        {
            if (dateTimeOffset is null)
            {
                return null;
            }

            DateTimeOffset safeDateTimeOffset = dateTimeOffset.Value;
            // Keeps the date and offset but sets the time to 23:59:00.
            return new DateTimeOffset(safeDateTimeOffset.Year, safeDateTimeOffset.Month, safeDateTimeOffset.Day, 23, 59, 0, safeDateTimeOffset.Offset);
        }

        public static string ToString(DateTimeOffset? dateTimeOffset, string projectTimezone)
        {
            if (dateTimeOffset is null)
            {
                return null;
            }

            TimeSpan timezoneOffset = _GetTimezoneOffset(dateTimeOffset.Value, projectTimezone);
            // Shifts the instant into the project zone's offset before formatting; the instant
            // itself is unchanged.
            return dateTimeOffset.Value.ToOffset(timezoneOffset).ToString(_OUTPUT_DATE_FORMAT);
        }

        private static DateTimeOffset _ConvertToProjectOrUserDateTime(DateTime dateTime, string projectTimeZone)
        {
            // The DateTime converts implicitly to DateTimeOffset, which reads an unspecified kind
            // as machine-local time, so the daylight check sees that local instant.
            TimeSpan timezoneOffset = _GetTimezoneOffset(dateTime, projectTimeZone);
            return new DateTimeOffset(dateTime, timezoneOffset);
        }

        private static TimeSpan _GetTimezoneOffset(DateTimeOffset dateTimeOffset, string projectTimezone)
        {
            TimeZoneInfo timeZoneInfo = _ConvertTzToWindowsTimeZoneInfo(projectTimezone);
            TimeSpan timespan = timeZoneInfo?.BaseUtcOffset ?? TimeSpan.Zero;

            if (timeZoneInfo is null)
            {
                // Without a resolvable zone, the offset comes from the machine's local time zone
                // at that instant.
                return dateTimeOffset.ToLocalTime().Offset;
            }

            DateTime originalDateTime = dateTimeOffset.UtcDateTime;
            bool isDaylightSavingsTime = _IsDaylightSavingsTime(timeZoneInfo, originalDateTime);

            if (isDaylightSavingsTime)
            {
                // Adds the daylight delta of the rule whose date range covers the UTC date. For
                // example, a base of -05:00 with a one-hour delta gives -04:00; no covering rule
                // adds nothing.
                TimeSpan adjustment = timeZoneInfo.GetAdjustmentRules().FirstOrDefault(rule => rule.DateStart <= originalDateTime.Date && originalDateTime.Date <= rule.DateEnd)?.DaylightDelta ?? TimeSpan.Zero;
                timespan += adjustment;
            }

            return timespan;
        }

        internal static TimeZoneInfo _ConvertTzToWindowsTimeZoneInfo(string timeZone)
        {
            try
            {
                // TZConvert finds the zone by its IANA name on Windows and on Mono alike.
                return TZConvert.GetTimeZoneInfo(timeZone);
            }
            catch (ArgumentNullException)
            {
                // Null, unknown and invalid zone names all yield null, which the caller treats as
                // local time.
                return null;
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            catch (InvalidTimeZoneException)
            {
                return null;
            }
        }

        internal static bool _IsDaylightSavingsTime(TimeZoneInfo timeZoneInfo, DateTimeOffset dateTimeOffset)
        {
            return timeZoneInfo.SupportsDaylightSavingTime && timeZoneInfo.IsDaylightSavingTime(dateTimeOffset);
        }
    }
}
