/*
 * Parses loose yes/no text into a bool and formats a nullable bool back as "yes", "no" or empty.
 * ParseToBool and ParseToBoolOrDefault both delegate to TryParseToBool and differ only on failure.
 */
using System;

namespace Veldalin.Utilities.Helpers
{
    public static class StringHelper
    {
        public static bool TryParseToBool(string stringToParse, out bool result)
        {
            result = false;

            if (string.IsNullOrWhiteSpace(stringToParse))
            {
                return false;
            }
            else if (bool.TryParse(stringToParse, out result))
            {
                // bool.TryParse accepts "true" and "false" in any letter case; only other text
                // falls through to the yes/no forms.
                return true;
            }
            else
            {
                // Trimming and lowercasing let " Y " parse as true and "NO" as false.
                string safeString = stringToParse.Trim().ToLower();

                if (safeString == "yes" || safeString == "y")
                {
                    result = true;
                    return true;
                }
                else if (safeString == "no" || safeString == "n")
                {
                    result = false;
                    return true;
                }
                else
                {
                    return false;

                }
            }
        }

        public static bool ParseToBool(string stringToParse)
        {
            if (TryParseToBool(stringToParse, out bool result))
            {
                return result;
            }
            else
            {
                throw new FormatException($"Could not parse stringToParse into a bool.");
            }
        }

        public static bool ParseToBoolOrDefault(this string stringToParse)
        {
            if (TryParseToBool(stringToParse, out bool result))
            {
                return result;
            }
            else
            {
                // Unparseable or blank text returns false, which cannot be told apart from a
                // parsed "no".
                return default;
            }
        }

        public static string ToYesNoString(this bool? boolToConvert)
        {
            if (boolToConvert is null)
            {
                // Null maps to an empty string, which TryParseToBool rejects, so null does not
                // round-trip to a value.
                return string.Empty;
            }

            return boolToConvert.Value ? "yes" : "no";
        }
    }
}
