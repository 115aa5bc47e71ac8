using System.Diagnostics;

namespace Veldalin.Imports.Utilities.Excel
{
    /// <summary>
    /// This represents a cell in Excel.
    /// </summary>
    [DebuggerDisplay("Cell: {Data}")]
    public class ExcelCell
    {
        public ExcelCell() { }
        /// <summary>
        /// Data may be null; Save then writes an empty inline cell.
        /// </summary>
        public ExcelCell(string data)
        {
            Data = data;
        }

        public string Data { set; get; }
    }
}
