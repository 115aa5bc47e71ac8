/*
 * Holds one spreadsheet row as cells keyed by header text, and turns an Open XML row into a
 * gap-free cell sequence. GetRowCells reads each cell's column letters, converts them to a
 * zero-based index and emits empty cells for skipped columns, so a cell's position in the result
 * equals its column.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Veldalin.Imports.Utilities.Excel
{
    /// <summary>
    /// This represents a row in Excel.
    /// </summary>
    [DebuggerDisplay("Columns = {_cells.Count}")]
    public class ExcelRow
    {
        public ExcelRow() { }

        private readonly Dictionary<string, ExcelCell> _cells = new Dictionary<string, ExcelCell>();

        /// <summary>
        /// A missing header gives null rather than throwing, and the indexer's getter returns that
        /// null.
        /// </summary>
        private ExcelCell _GetCell(string header)
        {
            if (!_cells.ContainsKey(header))
            {
                return null;
            }

            return _cells[header];
        }

        #region --- Public ---

        /// <summary>
        /// Adds the cell, or replaces the one already stored under that header.
        /// </summary>
        public void SetCell(string header, ExcelCell cell)
        {
            _cells[header] = cell;
        }

      
        public ExcelCell this[string header]
        {
            get => _GetCell(header);
            set => SetCell(header, value);
        }

        public static IEnumerable<Cell> GetRowCells(Row row)
        {
            int currentCount = 0;

            foreach (Cell cell in row.Descendants<Cell>())
            {
                string columnName = _GetColumnName(cell.CellReference);

                int currentColumnIndex = _ConvertColumnNameToIndex(columnName);

                // With cells only at A1 and D1, this yields A1, two empty cells, then D1.
                for (; currentCount < currentColumnIndex; currentCount++)
                {
                    yield return new Cell();
                }

                yield return cell;
                currentCount++;
            }
        }

        #endregion
        private static string _GetColumnName(string cellReference)
        {
            // Create a regular expression to match the column name portion of the cell name. 

            Regex regex = new Regex("[A-Za-z]+");

            Match match = regex.Match(cellReference);

            return match.Value;
        }

        private static int _ConvertColumnNameToIndex(string columnName)
        {
            Regex alpha = new Regex("^[A-Z]+$");
            // Lowercase references pass _GetColumnName but fail here with an ArgumentException.
            if (!alpha.IsMatch(columnName)) throw new ArgumentException("columnName not all uppercase letters", "columnName");

            char[] colLetters = columnName.ToCharArray();
            Array.Reverse(colLetters);

            int convertedValue = 0;
            for (int i = 0; i < colLetters.Length; i++)
            {
                char letter = colLetters[i];
                // The last letter counts from 0 and earlier letters from 1, giving a zero-based
                // index: "C" is 2, "AA" is 0 + 1×26 = 26, and "AB" is 1 + 26 = 27.
                int current = i == 0 ? letter - 65 : letter - 64; // ASCII 'A' = 65
                convertedValue += current * (int)Math.Pow(26, i);
            }

            return convertedValue;
        }
    }
}
