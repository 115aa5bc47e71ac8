/*
 * Holds parsed import records and validates them alone, against each other, and against existing
 * data, exposing all records plus those with warnings or errors.
 */
using System.Collections.Generic;
using Veldalin.Imports.Models;

namespace Veldalin.Imports.Holders
{
    public interface IImportsHolder
    {
        void ValidateRecordsInternally();
        void ValidateRecordsAgainstEachOther();
        void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary);
        IList<BaseImportModel> ImportsCollection { get; }
        IList<BaseImportModel> ImportsWithWarnings { get; }
        IList<BaseImportModel> ImportsWithErrors { get; }
    }
}
