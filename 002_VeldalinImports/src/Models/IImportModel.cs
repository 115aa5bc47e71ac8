/*
 * Describes one imported record: its source row, validity, import type name and collected error
 * messages.
 */
using System.Collections.Generic;
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Models
{
    public interface IImportModel
    {
        int Row { set; get; }
        bool IsValid { get; }
        string ImportType { get; }
        IList<ErrorMessage> ErrorMessages { get; set; }
    }
}
