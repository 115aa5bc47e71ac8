/*
 * Reads and writes CSV data for import models through CsvHelper, using a class map built for each
 * model type. Import registers the map and checks the header row against the model's expected
 * headers. It rejects a legacy cost-code layout first and then reads every remaining row into a
 * list. Export writes the header and rows through ExcelFormatCsvWriter, which does its own quoting
 * and can wrap digit-only values in a spreadsheet formula so their digits survive in Excel. Both
 * directions dispose their reader or writer, which also closes the caller's stream.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Veldalin.Imports.Exceptions;
using Veldalin.Imports.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Veldalin.Imports.Transporters
{
    public class CSVTransporter : ICanImport, ICanExport
    {
        public string Extension => "*.csv";

        public string Name => "Comma-Separated Values";

        private const string _COST_CODE_LEVEL_1 = "Cost Code Level 1";

        public IList<T> Import<T>(Stream stream) where T : BaseImportModel, new()
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            using (CsvReader csv = new CsvReader(reader, System.Globalization.CultureInfo.CurrentCulture))
            {
                CsvMap<T> configMap = new CsvMap<T>(isExport: false);
                csv.Configuration.RegisterClassMap(configMap);
                // Null turns off CsvHelper's missing-field exception, so a short row leaves the
                // unmatched properties at their defaults instead of stopping the import.
                csv.Configuration.MissingFieldFound = null;
                // Rows whose fields are all empty, such as trailing blank lines, are skipped
                // instead of becoming empty records.
                csv.Configuration.ShouldSkipRecord = (record) => record.All(string.IsNullOrEmpty);
                // Lowercasing makes the matching of properties to columns ignore case, but the
                // validation below compares the raw header text exactly.
                csv.Configuration.PrepareHeaderForMatch = (string header, int index) => header.ToLower();
                
                // 1. Validate the headers of the CSV
                csv.Read(); // Prime the first line which is the header row
                
                if(csv.ReadHeader())
                {
                    string[] expectedHeaders = BaseImportModel.GetHeaderNames<T>();
                    string[] headers = csv.Context.HeaderRecord;

                    // This runs before the count test so that a file using the old "Cost Code
                    // Level 1" column gets the specific legacy error instead of a generic
                    // mismatch. The match ignores case and surrounding spaces.
                    if (typeof(T) == typeof(ImportCostCodeModel) &&
                        HeaderValidationHelper.TryGetMatchingHeader(headers, _COST_CODE_LEVEL_1, out string legacyHeader))
                    {
                        throw new LegacyCostCodeHeadersException(_COST_CODE_LEVEL_1, legacyHeader);
                    }

                    // The counts must agree first, because the positional loop would otherwise
                    // index past the end of the shorter array.
                    if (expectedHeaders.Length != headers.Length)
                        throw new HeaderMismatchException("", "");

                    // The comparison is positional and case-sensitive, so reordered names, or
                    // "name" given for "Name", fail at the first column that differs.
                    for (int i = 0; i < expectedHeaders.Length; i++)
                        if (expectedHeaders[i] != headers[i])
                            throw new HeaderMismatchException(expectedHeaders[i], headers[i]);
                }

                // 2. Parse the CSV
                return csv.GetRecords<T>().ToList();
            }
        }

        public async Task ExportAsync<T>(Stream stream, IEnumerable<T> exportList, Models.ErrorMessages.ErrorType? errorType, bool useExcelNumberFormat = false) where T : BaseImportModel, new()
        {
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            using (ExcelFormatCsvWriter csv = new ExcelFormatCsvWriter(writer, System.Globalization.CultureInfo.CurrentCulture) { UseExcelLeadingZerosFormat = true, UseExcelNumberFormat = useExcelNumberFormat})
            {
                // The error-type map is used only when an error type is given; otherwise the plain
                // export map applies.
                CsvMap<T> configMap = errorType != null ? new CsvMap<T>(errorType.Value, isExport: true) : new CsvMap<T>(isExport: true);
                
                csv.Configuration.RegisterClassMap(configMap);
                // Writing is synchronous, so it runs on the thread pool, and NextRecord ends the
                // header line before the data rows start.
                await Task.Run(() =>
                {
                    csv.WriteHeader<T>();
                    csv.NextRecord();
                    csv.WriteRecords(exportList);
                }).ConfigureAwait(false);
            }
        }
    }

    public class ExcelFormatCsvWriter : CsvHelper.CsvWriter
    {
        public ExcelFormatCsvWriter(TextWriter writer, System.Globalization.CultureInfo cultureInfo) : base(writer, cultureInfo)
        {
        }

        public bool UseExcelLeadingZerosFormat { get; set; }
        public bool UseExcelNumberFormat { get; set; }
        
        /// <summary>
        /// This override replaces the base logic and appends straight to the record, so all
        /// escaping and quoting must happen here.
        /// </summary>
        public override void WriteField(string field, bool shouldQuote)
        {
            if (shouldQuote && !string.IsNullOrEmpty(field))
                field = field.Replace(Context.WriterConfiguration.QuoteString, Context.WriterConfiguration.DoubleQuoteString);

            // A digit-only value that starts with zero, such as 00123, becomes ="00123" so that
            // Excel keeps the zeros. A value like 0A-1 is only quoted, and only when quoting is
            // requested.
            if (UseExcelLeadingZerosFormat && !string.IsNullOrEmpty(field) && field[0] == '0')
            {
                if (field.All(c => char.IsDigit(c)))
                {
                    field = $"={Context.WriterConfiguration.QuoteString}{field}{Context.WriterConfiguration.QuoteString}";
                }
                else
                {
                    if (shouldQuote)
                    {
                        field = $"{Context.WriterConfiguration.Quote}{field}{Context.WriterConfiguration.Quote}";
                    }
                }
            }
            else if (UseExcelNumberFormat && !string.IsNullOrEmpty(field))
            {
                // With number formatting on, any digit-only value, such as 12345, is wrapped the
                // same way so that Excel reads it as text.
                if (field.All(c => char.IsDigit(c)))
                {
                    field = $"={Context.WriterConfiguration.QuoteString}{field}{Context.WriterConfiguration.QuoteString}";

                }
                else
                {
                    if (shouldQuote)
                    {
                        field = $"{Context.WriterConfiguration.Quote}{field}{Context.WriterConfiguration.Quote}";
                    }
                }
            }
            else
            {
                // When no formula is needed, the field is quoted only on request, and any embedded
                // quotes were already doubled above.
                if (shouldQuote)
                {
                    field = $"{Context.WriterConfiguration.Quote}{field}{Context.WriterConfiguration.Quote}";
                }
            }

            Context.Record.Add(field);
        }
    }
}
