/*
 * Finds a header equal to an expected name after both are trimmed and lowercased, so a legacy
 * column is caught despite differences in spacing or case.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldalin.Imports.Transporters
{
    internal static class HeaderValidationHelper
    {
        internal static bool TryGetMatchingHeader(IEnumerable<string> headers, string expectedHeader, out string actualHeader)
        {
            actualHeader = headers?.FirstOrDefault(header =>
                string.Equals(_NormalizeHeader(header), _NormalizeHeader(expectedHeader), System.StringComparison.Ordinal));

            // Null headers or no match give a null out value and return false.
            return !string.IsNullOrEmpty(actualHeader);
        }

        private static string _NormalizeHeader(string header)
        {
            // Null becomes empty, so null entries are compared without throwing.
            return (header ?? string.Empty).Trim().ToLowerInvariant();
        }
    }
}
