/*
 * Plain region data: a Region has a Code, a FullName and an initially empty list of SubRegion
 * entries, each with its own Code and FullName.
 */
using System.Collections.Generic;

namespace Veldalin.Imports.Models
{
    public class Region
    {
        public Region(string fullName, string code)
        {
            FullName = fullName;
            Code = code;
        }
        /// <summary>
        /// Code and FullName have only getters, so an instance built with no arguments keeps both
        /// null.
        /// </summary>
        public Region()
        {
        }

        public List<SubRegion> Subregions { get; set; } = new List<SubRegion>();

        public string Code { get; }

        public string FullName { get; }
    }

    public class SubRegion
    {
        public SubRegion()
        {
        }

        public SubRegion(string fullName, string code)
        {
            FullName = fullName;
            Code = code;
        }

        public string Code { get; }

        public string FullName { get; }
    }
}
