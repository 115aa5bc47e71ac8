using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Transporters;

namespace Imports.Tests
{
    /// <summary>
    /// Builds small import files in memory and reads a row's messages back as resource keys.
    /// </summary>
    internal static class ImportRulesHelper
    {
        private static readonly Dictionary<string, string> _keysByText = new ResourceManager("Veldalin.Imports.Properties.Resources", typeof(Validator).Assembly)
            .GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>()
            .ToDictionary(entry => (string)entry.Value, entry => (string)entry.Key);

        /// <summary>
        /// Each row is "Header=value;Header=value"; columns left out stay empty.
        /// </summary>
        public static string Csv<T>(params string[] rows) where T : BaseImportModel
        {
            string[] headers = BaseImportModel.GetHeaderNames<T>();
            var csv = new StringBuilder(string.Join(",", headers));
            foreach (var row in rows)
            {
                var cells = row.Split(';').Select(cell => cell.Split(new[] { '=' }, 2)).ToDictionary(cell => cell[0], cell => cell[1]);
                csv.Append("\n").Append(string.Join(",", headers.Select(header => cells.TryGetValue(header, out var value) ? $"\"{value}\"" : "")));
            }

            return csv.ToString();
        }

        public static IList<T> Read<T>(params string[] rows) where T : BaseImportModel, new()
        {
            return ReadCsv<T>(Csv<T>(rows));
        }

        /// <summary>
        /// The rows exported to an xlsx file by the ExcelTransporter; returns the file's path.
        /// </summary>
        public static async Task<string> XlsxAsync<T>(params string[] rows) where T : BaseImportModel, new()
        {
            var xlsx = new MemoryStream();
            await new ExcelTransporter().ExportAsync(xlsx, Read<T>(rows));
            var path = AppContainer.WriteFile("import.xlsx", "");
            File.WriteAllBytes(path, xlsx.ToArray());
            return path;
        }

        public static IList<T> ReadCsv<T>(string csv) where T : BaseImportModel, new()
        {
            return new CSVTransporter().Import<T>(new MemoryStream(Encoding.UTF8.GetBytes(csv)));
        }

        /// <summary>
        /// Runs Validator with the given comparison lists, each a key followed by its items.
        /// </summary>
        public static void Validate<T>(ImportsHolder<T> holder, params object[] keysAndItems) where T : BaseImportModel
        {
            var lists = new Dictionary<string, IList<object>>();
            for (int i = 0; i < keysAndItems.Length; i += 2)
            {
                lists[(string)keysAndItems[i]] = ((IEnumerable)keysAndItems[i + 1]).Cast<object>().ToList();
            }

            Validator.Validate(holder, lists);
        }

        /// <summary>
        /// "Column:ResourceKey" per message, "W " in front of warnings; text that is no resource
        /// (a formatted message) is given as it is.
        /// </summary>
        public static string[] Found(BaseImportModel model)
        {
            return model.ErrorMessages
                .Select(em => (em.ErrorType == ErrorType.Warning ? "W " : "") + em.Column + ":" + (_keysByText.TryGetValue(em.Message, out var key) ? key : em.Message))
                .ToArray();
        }
    }
}
