/*
 * Imports and exports import models as a single Excel sheet, pairing each column with a model
 * property marked with HeaderNameAttribute. Import requires a header row and at least one data
 * row, and it validates the headers as the CSV importer does. It then builds one model per row,
 * looking up each cell by header name. Export places the attributed columns by column index and
 * adds warning, error and upload-error columns according to the error-type flags. It then copies
 * the saved workbook into the caller's stream and closes that stream.
 */
using Veldalin.Imports.Exceptions;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Utilities.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Veldalin.Imports.Transporters
{
    public class ExcelTransporter : ICanImport, ICanExport
    {
        public string Extension => "*.xlsx";
        public string Name => "Excel Spreadsheet";

        private const string _ERROR_HEADER = "errors";
        private const string _WARNING_HEADER = "warnings";
        private const string _UPLOAD_ERROR_HEADER = "upload errors";
        private const string _SEPARATOR = " || ";
        private const string _COST_CODE_LEVEL_1 = "Cost Code Level 1";

        public IList<T> Import<T>(Stream stream) where T : BaseImportModel, new()
        {
            ExcelSheet sheet = ExcelFile.Open(stream);

            var downloadTemplate = typeof(T).GetRuntimeProperties();
            
            var importModelPropertiesTuples = new List<(string header, PropertyInfo property)>();

            foreach (var prop in downloadTemplate)
            {
                var customAttribute = prop.GetCustomAttribute<Attributes.HeaderNameAttribute>();
                if (customAttribute != null)
                {
                    // Import reads cells by header name, so the order of this list does not
                    // matter.
                    importModelPropertiesTuples.Add((customAttribute.Name, prop));
                }
            }

            // A missing header row and a header row with no data rows raise different exceptions,
            // checked in that order.
            if (sheet.Headers.Count == 0)
                throw new HeadersMissingException();

            if (sheet.Rows.Count == 0)
                throw new NoImportDataException();

            string[] headers = sheet.Headers.ToArray();
            string[] expectedHeaders = BaseImportModel.GetHeaderNames<T>();

            // As in the CSV importer, the legacy cost-code header is reported before the general
            // count and position checks.
            if (typeof(T) == typeof(ImportCostCodeModel) &&
                HeaderValidationHelper.TryGetMatchingHeader(headers, _COST_CODE_LEVEL_1, out string legacyHeader))
            {
                throw new LegacyCostCodeHeadersException(_COST_CODE_LEVEL_1, legacyHeader);
            }

            // The count check comes first, then an exact, case-sensitive comparison at each
            // position, so a renamed or moved column is rejected.
            if (expectedHeaders.Length != headers.Length)
                throw new HeaderMismatchException("", "");

            for (int i = 0; i < expectedHeaders.Length; i++)
                if (expectedHeaders[i] != headers[i])
                    throw new HeaderMismatchException(expectedHeaders[i], headers[i]);

            List<T> records = new List<T>();

            foreach (var row in sheet.Rows)
            {
                T record = new T();

                foreach (var tuple in importModelPropertiesTuples)
                {
                    var column = tuple.header;
                    var propertyInfo = tuple.property;

                    // A cell that is missing from the row gives null, so the property is left
                    // null.
                    string cellData = row[column]?.Data;

                    // Cell text is assigned as a string, so every attributed property must be
                    // string-typed, or SetValue throws.
                    propertyInfo.SetValue(record, cellData);
                }

                records.Add(record);
            }

            return records;
        }

        public async Task ExportAsync<T>(Stream stream, IEnumerable<T> exportList, ErrorType? errorType = null, bool useExcelNumberFormat = false) where T : BaseImportModel, new()
        {
            ExcelSheet sheet = new ExcelSheet();

            // Columns follow the header index, as the template and the CSV export do.
            IEnumerable<PropertyInfo> downloadTemplate = typeof(T).GetRuntimeProperties()
                .OrderBy(prop => prop.GetCustomAttribute<Attributes.HeaderNameAttribute>()?.ColumnIndex);

            List<(string header, PropertyInfo property)> importModelPropertiesTuples = new List<(string header, PropertyInfo property)>();
            // Properties without the attribute sort by a null key, but they are dropped here and
            // add no column.
            foreach (var prop in downloadTemplate)
            {
                var headerNameAttr = prop.GetCustomAttribute<Attributes.HeaderNameAttribute>();
                if (headerNameAttr != null)
                {
                    importModelPropertiesTuples.Add((headerNameAttr.Name, prop));
                    sheet.AddHeader(headerNameAttr.Name);
                }
            }

            // Add warning/error header if necessary
            if (errorType?.HasFlag(ErrorType.Warning) ?? false)
                sheet.AddHeader(_WARNING_HEADER);

            // A null error type adds none of these columns. Each set flag adds its own column
            // after the model columns, in the order warnings, errors, upload errors.
            if (errorType?.HasFlag(ErrorType.Error) ?? false)
                sheet.AddHeader(_ERROR_HEADER);

            if (errorType?.HasFlag(ErrorType.UploadError) ?? false)
                sheet.AddHeader(_UPLOAD_ERROR_HEADER);

            // Add the rows (this is all blocking)
            foreach (var exportItem in exportList)
            {
                ExcelRow row = new ExcelRow();

                // We add rows to the sheet, one at a time
                foreach (var tuple in importModelPropertiesTuples)
                {
                    var column = tuple.header;
                    var propInfo = tuple.property;

                    // The cast throws InvalidCastException if an attributed property holds a value
                    // that is not a string.
                    row[column] = new ExcelCell((string)propInfo.GetValue(exportItem));
                }

                if (errorType?.HasFlag(ErrorType.Warning) ?? false)
                {
                    // Only messages typed exactly as Warning are joined here. For example, "Name:
                    // required" and "Code: too long" give "Name: required || Code: too long", and
                    // a row with no warnings gets an empty string.
                    string warningMessage = string.Join(_SEPARATOR, exportItem.ErrorMessages.Where(em => em.ErrorType == ErrorType.Warning).Select(em => $"{em.Column}: {em.Message}"));
                    row[_WARNING_HEADER] = new ExcelCell(warningMessage);
                }

                if (errorType?.HasFlag(ErrorType.Error) ?? false)
                {
                    // Errors are collected the same way, filtered to the Error type.
                    string errorMessage = string.Join(_SEPARATOR, exportItem.ErrorMessages.Where(em => em.ErrorType == ErrorType.Error).Select(em => $"{em.Column}: {em.Message}"));
                    row[_ERROR_HEADER] = new ExcelCell(errorMessage);
                }

                // Upload errors come already formatted from UploadErrorsString, not from
                // ErrorMessages.
                if (errorType?.HasFlag(ErrorType.UploadError) ?? false)
                    row[_UPLOAD_ERROR_HEADER] = new ExcelCell(exportItem.UploadErrorsString);

                sheet.AddRow(row);
            }
            
            // Use Task.Run to exercise the Excel SDK off of the UI thread
            using Stream excelStream = await Task.Run(() => ExcelFile.Save(sheet));
            // Rewinding makes the copy start at the first byte, whatever position Save leaves the
            // stream at.
            excelStream.Position = 0;
            await excelStream.CopyToAsync(stream);
            // Closing the stream means the caller can't write to it after export, which matches
            // the CSV exporter, where disposing the writer closes it.
            stream.Close();
        }
    }
}
