/*
 * Static text helpers for imported field values: CleanString swaps listed look-alike characters
 * for plain ones and trims, NormalizeSpaces and CleanIfNotNull build on it, and the SplitField
 * overloads all funnel into one split-trim-dedupe pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldalin.Imports.Utilities
{
    public static class CharacterFixer
    {
        public static readonly char[] DEFAULT_DELIMITERS = new[] { '\r', '\n', '|', ';' };
        private static readonly Dictionary<char, char> _problemChars = new Dictionary<char, char>()
        {
            // Non-breaking space
            {  Convert.ToChar(160), Convert.ToChar(32) },
            // Non-breaking hyphen
            {  Convert.ToChar(8209), Convert.ToChar(45) }
        };
        private static readonly Regex _multipleSpaces = new Regex(" {2,}", RegexOptions.Compiled);

        public static string CleanString(string fieldData)
        {
            // Null and empty both come back as an empty string, unlike CleanIfNotNull, which hands
            // null back unchanged.
            if (string.IsNullOrEmpty(fieldData)) return string.Empty;

            foreach (var problemChar in _problemChars)
            {
                fieldData = fieldData.Replace(problemChar.Key, problemChar.Value);
            }

            fieldData = fieldData.Trim();
            return fieldData;
        }

        public static string CleanIfNotNull(string fieldData)
        {
            return !string.IsNullOrEmpty(fieldData) ? CleanString(fieldData) : fieldData;
        }

        public static IEnumerable<string> SplitField(string stringToBeSplit)
        {
            return SplitField(stringToBeSplit, DEFAULT_DELIMITERS);
        }

        public static IEnumerable<string> SplitField(string stringToBeSplit, char delimiter)
        {
            return SplitField(stringToBeSplit, new[] { delimiter });
        }

        public static IEnumerable<string> SplitField(string stringToBeSplit, char[] delimiterList)
        {
            // A null input yields an empty sequence; otherwise pieces are trimmed, blank ones
            // dropped and repeats removed, so "a; b|a" with the default delimiters yields "a" and
            // "b".
            return stringToBeSplit?.Split(delimiterList, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).Where(item => !string.IsNullOrWhiteSpace(item)).Distinct() ?? Array.Empty<string>();
        }

        public static string NormalizeSpaces(string fieldData)
        {
            var cleanedText = CleanString(fieldData);
            // Runs after CleanString, so non-breaking spaces already count as spaces; only runs of
            // two or more space characters collapse to one, while tabs and other whitespace stay.
            return !string.IsNullOrEmpty(cleanedText) ? _multipleSpaces.Replace(cleanedText, " ") : cleanedText;
        }

        public static string RemoveNonDigits(string originalString)
        {
            // Keeps only characters char.IsDigit accepts, so "(555) 010-2" becomes "5550102"; null
            // or empty gives an empty string.
            return !string.IsNullOrEmpty(originalString) ? new string(originalString.Where(char.IsDigit).ToArray()) : string.Empty;
        }
    }
}
