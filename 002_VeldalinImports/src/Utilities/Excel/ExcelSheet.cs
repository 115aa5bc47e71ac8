using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Veldalin.Imports.Utilities.Excel
{
    /// <summary>
    /// This represents an excel sheet.
    /// </summary>
    [DebuggerDisplay("Rows = {_rows.Count}, Columns = {_headers.Count}")]
    public class ExcelSheet
    {
        #region --- Props ---

        private readonly IList<string> _headers = new List<string>();
        private readonly IList<ExcelRow> _rows = new List<ExcelRow>();

        /// <summary>
        /// Table of headers for the current active sheet.
        /// </summary>
        public IReadOnlyList<string> Headers => _headers.ToList();

        /// <summary>
        /// Every row in the current sheet starting at the second row.
        /// The AddRow function is used to actually add rows to the sheet.
        /// </summary>
        public IReadOnlyList<ExcelRow> Rows => _rows.ToList();

        #endregion

        #region --- Public ---

        /// <summary>
        /// Creates a row with an empty cell for each current header and appends it.
        /// </summary>
        public ExcelRow AddRow()
        {
            var row = new ExcelRow();
            foreach (var header in Headers)
            {
                row.SetCell(header, new ExcelCell());
            }

            return AddRow(row);
        }

        public ExcelRow AddRow(ExcelRow row)
        {
            // Rows is a copy, so its Count is the current row count and the row goes at the end.
            return InsertRow(Rows.Count, row);
        }

        public ExcelRow InsertRow(int position, ExcelRow row)
        {
            _rows.Insert(position, row);
            return row;
        }

        /// <summary>
        /// Duplicate headers are ignored, so headers stay unique keys for row cells.
        /// </summary>
        public void AddHeader(string header)
        {
            if (!_headers.Contains(header))
            {
                _headers.Add(header);
            }
        }

        public ExcelRow this[int index] => _rows[index];


        #endregion

    }
}
