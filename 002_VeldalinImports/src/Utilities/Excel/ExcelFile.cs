/*
 * Converts between an Open XML spreadsheet and the in-memory ExcelSheet. Open reads one worksheet
 * from a stream, turning shared-string indexes, booleans and date-formatted numbers into text,
 * takes the first row as headers and stores each later row's cells under the header at the same
 * column position. Save does the reverse, writing headers to row 1 and records to the rows below
 * in a new single-sheet workbook, with column letters from a CharacterCounter and non-numeric text
 * pooled in a shared-string table.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Veldalin.Imports.Utilities.Excel
{
    public static class ExcelFile
    {
        /// <summary>
        /// Opens an Excel Document from a given stream provided to this wrapper.
        /// Reads the sheet named "Add Data Here", or the first sheet if there is none with that name.
        /// </summary>
        /// <param name="stream">
        /// Stream containing the document
        /// </param>
        /// <returns>
        /// Returns an `ExcelSheet` object containing the filled excel sheet w/ the headers.
        /// </returns>
        public static ExcelSheet Open(Stream stream)
        {
            var excelSheet = new ExcelSheet();

            using (var spreadsheetDocument = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = spreadsheetDocument.WorkbookPart;
                // Falls back to the first sheet when no sheet has that exact, case-sensitive name;
                // a workbook with no sheets makes First throw.
                var sheetId = (workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => s.Name.Value.Equals("Add Data Here"))
                                    ?? workbookPart.Workbook.Descendants<Sheet>().First()).Id;
                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheetId);
                // String cells store only a zero-based position in the shared table, so positions
                // are mapped to their text here.
                var sharedData = new Dictionary<int, string>();
                // A workbook of numbers and dates alone may have no shared string part.
                var sharedDataList = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().ToList() ?? new List<SharedStringItem>();
                for (var i = 0; i < sharedDataList.Count; i++)
                {
                    sharedData.Add(i, sharedDataList[i].InnerText);
                }
                var dataRows = worksheetPart.Worksheet.Elements<SheetData>().Last().Elements<Row>().ToList();

                // Here i counts every row element, including skipped blank ones, so headers are
                // taken only when the row at index 0 has text.
                for (var i = 0; i < dataRows.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(dataRows[i].InnerText))
                    {
                        continue;
                    }

                    var record = new ExcelRow();
                    // GetRowCells pads gaps with empty cells, so j equals the zero-based column
                    // index and lines up with the header at the same position.
                    var cells = ExcelRow.GetRowCells(dataRows[i]).ToList();
                    for (var j = 0; j < cells.Count; j++)
                    {
                        var type = cells[j].DataType;
                        // A formula cell holds its formula besides its value, so the value is read
                        // where there is one.
                        var text = cells[j].CellValue?.Text ?? cells[j].InnerText;
                        if (type != null)
                        {
                            var value = type.Value;
                            if (value != CellValues.Boolean)
                            {
                                if (value == CellValues.SharedString)
                                {
                                    text = _GetCellText(cells[j], sharedData);
                                }
                            }
                            else
                            {
                                // Boolean cells store 0 or 1; "0" becomes "FALSE" and any other
                                // value "TRUE".
                                text = text == "0" ? "FALSE" : "TRUE";

                            }
                        }
                        else
                        {
                            // Untyped cells hold numbers whose number format decides whether they
                            // show as dates; a missing stylesheet, an out-of-range style index or
                            // non-numeric text throws inside the try and leaves the raw text in
                            // place.
                            try
                            {
                                // A cell with no style index uses the first cell format.
                                var styleIndex = 0;
                                if (cells[j].StyleIndex != null)
                                    styleIndex = (int)cells[j].StyleIndex.Value;

                                var numberFormatId = ((CellFormat)workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements[styleIndex]).NumberFormatId.Value;
                                // Format 14 and formats 165 through 166 are read as dates: the
                                // stored serial number goes through DateTime.FromOADate and is
                                // written as a US short date, month/day/year.
                                if (numberFormatId == 14 || numberFormatId >= 165 && numberFormatId <= 166)
                                {
                                    text = DateTime.FromOADate(double.Parse(text))
                                        .ToString("d", CultureInfo.CreateSpecificCulture("en-US"));
                                }
                            }
                            catch { }
                        }

                        // First-row cells become headers, with blanks skipped and duplicates
                        // ignored by AddHeader; later rows keep only cells whose column has a
                        // header, so extra columns on the right are dropped, and the header row
                        // itself is never added as a record.
                        if (i == 0 && !string.IsNullOrWhiteSpace(text))
                        {
                            excelSheet.AddHeader(text);
                        }
                        else if (j < excelSheet.Headers.Count)
                        {
                            record[excelSheet.Headers[j]] = new ExcelCell(text);
                        }
                    }

                    if (i > 0)
                    {
                        excelSheet.AddRow(record);
                    }
                }
            }

            return excelSheet;
        }
        
        /// <summary>
        /// Saves a document to a stream.
        /// </summary>
        /// <param name="excelSheet">Excel document</param>
        /// <returns>The stream containing the document</returns>
        public static Stream Save(ExcelSheet excelSheet)
        {
            var stream = new MemoryStream();

            using (var spreadsheetDocument = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new SheetData());

                var sheets = workbookPart.Workbook.AppendChild(new Sheets());
                var sheet = new Sheet()
                {
                    Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Records"
                };
                sheets.Append(sheet);

                var sharedStringTable = workbookPart.AddNewPart<SharedStringTablePart>();
                if (sharedStringTable.SharedStringTable == null)
                {
                    sharedStringTable.SharedStringTable = new SharedStringTable();
                }

                // Supplies column letters A, B, C and so on in header order, continuing with AA
                // after Z.
                var counter = new CharacterCounter();

                foreach (var header in excelSheet.Headers)
                {
                    _InsertCellInPosition(header, counter.CurrentCounter, 1, worksheetPart, sharedStringTable);
                    counter.Increment();
                }

                // Record k (zero-based) goes to sheet row k + 2 because row 1 holds headers, and
                // Reset restarts each row at column A. Every record needs a cell for every header:
                // the row indexer returns null for a missing one and reading Data then throws.
                for (uint i = 2; i <= excelSheet.Rows.Count + 1; i++)
                {
                    counter.Reset();
                    foreach (var header in excelSheet.Headers)
                    {
                        _InsertCellInPosition(excelSheet.Rows[(int)i - 2][header].Data, counter.CurrentCounter, i, worksheetPart, sharedStringTable);
                        counter.Increment();
                    }
                }
                // Each part is saved before the document so the shared strings, cells and sheet
                // list reach the package.
                sharedStringTable.SharedStringTable.Save();
                worksheetPart.Worksheet.Save();
                workbookPart.Workbook.Save();
                spreadsheetDocument.Save();
            }

            // Disposing the document writes the rest of the package, so the stream is rewound after.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        private static string _GetCellText(Cell cell, Dictionary<int, string> sharedData)
        {
            var text = cell.CellValue?.Text;
            if (string.IsNullOrEmpty(text)) return string.Empty;

            int val;
            // The value is read as a shared-string position; one that is not an integer or has no
            // entry comes back as it stands.
            if (int.TryParse(text, out val) && sharedData.ContainsKey(val))
            {
                return sharedData[val];
            }

            return text;
        }

        private static void _InsertCellInPosition(string text, string column, uint rowIndex, WorksheetPart worksheetPart, SharedStringTablePart sharedStringTable, UInt32Value styleIndex = null)
        {
            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            // Column letters plus the one-based row number form the reference, so "B" and 3 give
            // "B3".
            var cellReference = column + rowIndex;

            Cell cell = new Cell
            {
                CellReference = cellReference,
                StyleIndex = styleIndex
            };

            Row row;
            // Reuses the row with this index if there is one, else appends a new row; a cell
            // already at the same reference takes the place of the newly built one.
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
            {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
                if (row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).Count() > 0)
                {
                    cell = row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
                }
            }
            else
            {
                row = new Row
                {
                    RowIndex = rowIndex
                };
                sheetData.Append(row);
            }

            // Looks for the first cell whose reference has the same length and sorts after the new
            // one, ignoring case, and inserts the new cell before it to keep column order;
            // references of another length, such as "AA2" against "B2", are not compared, and with
            // no match a null reference appends to the end.
            Cell refCell = null;
            foreach (Cell c in row.Elements<Cell>())
            {
                if (c.CellReference.Value.Length == cellReference.Length)
                {
                    if (string.Compare(c.CellReference.Value, cellReference, true) > 0)
                    {
                        refCell = c;
                        break;
                    }
                }
            }

            row.InsertBefore(cell, refCell);

            float num;
            // Empty text and anything float.TryParse accepts under the current culture, such as
            // "12.5", is stored as an inline string; other text goes to the shared-string table
            // and the cell keeps only its index.
            if (string.IsNullOrEmpty(text) || float.TryParse(text, NumberStyles.Any, null, out num))
            {
                cell.InlineString = new InlineString(new Text(text));
                cell.DataType = new EnumValue<CellValues>(CellValues.InlineString);
            }
            else
            {
                var index = _InsertSharedStringItem(text, sharedStringTable);

                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
            }
        }

        private static int _InsertSharedStringItem(string text, SharedStringTablePart sharedStringTable)
        {
            // Returns the position of the first item with matching text, or appends a new item at
            // the position equal to the old count: with "Name" and "City" stored, "City" gives 1
            // and "Zip" is added at 2.
            int i = 0;
            foreach (SharedStringItem item in sharedStringTable.SharedStringTable.Elements<SharedStringItem>())
            {
                if (item.InnerText == text)
                {
                    return i;
                }

                i++;
            }

            sharedStringTable.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            return i;
        }
    }
}
