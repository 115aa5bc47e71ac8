using System.Collections.Generic;

namespace Veldalin.Imports.Utilities
{
    //N.B. - These are static variables. Before refactoring anything, TEST THE CURRENT STATE OF THINGS to see if there is a problem.
    public static class RegionAbbreviationConverter
    {
        // Known Country Name Abbreviations
        private static Dictionary<string, string> _knownCountryAbbreviationsFromCS { get; } = new Dictionary<string, string>()
        {
            {"usa", "US" },
            {"america", "US" },
            {"united states of america", "US" },
            {"can", "CA" },
            {"aust", "AU" },
            {"aus", "AU" }
        };

        /// <summary>
        /// Lookup is case-insensitive via ToLower; unknown names come back unchanged. A null name
        /// throws.
        /// </summary>
        public static string SetCountryName(string countryName)
        {
            if (_knownCountryAbbreviationsFromCS.TryGetValue(countryName.ToLower(), out var value))
            {
                return value;
            }
            else
            {
                return countryName;
            }
        }
    }
}
