/*
 * Lets the user pick a destination and format for exporting a list of import models, then passes
 * the writing to the exporter that matches the chosen file's extension. The save dialog repeats
 * only after an IO or access failure that the user chooses to retry. Cancelling, a successful
 * export or an unmatched extension ends it.
 */
namespace Imports.Utilities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.Win32;

using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Transporters;

public static class ExportHelper
{
    public static async Task ExportAsync<T>(IEnumerable<T> exportList, string suggestedFileName, ErrorType? errorType = null, bool useExcelNumberFormat = false) where T : BaseImportModel, new()
    {
        var picker = new SaveFileDialog
        {
            FileName = suggestedFileName,
            Filter = string.Join("|", Transporters.Exporters.Select(e => $"{e.Name}|{e.Extension}"))
        };
        while (picker.ShowDialog() == true)
        {
            try
            {
                string extension;
                using (var file = (FileStream)picker.OpenFile())
                {
                    extension = Path.GetExtension(file.Name)?.ToLower() ?? string.Empty;
                    // Matching uses Contains, so an extension like ".csv" finds an exporter whose
                    // pattern is, for example, "*.csv".
                    var transporter = Transporters.Exporters.FirstOrDefault(transporter => transporter.Extension.Contains(extension));
                    if (transporter == null) break;

                    // The export is awaited inside the using block so the stream stays open until
                    // writing ends, and IO errors raised during the write also reach the retry
                    // prompt.
                    await transporter.ExportAsync(file, exportList, errorType, useExcelNumberFormat);
                    break;
                }
            }
            catch (IOException)
            {
                if (MessageBox.Show(Properties.Resources.ErrorMessageIOExceptionWhileExporting, Properties.Resources.Error, MessageBoxButton.YesNo) != MessageBoxResult.Yes) break;
            }
            catch (UnauthorizedAccessException)
            {
                if (MessageBox.Show(Properties.Resources.ErrorMessageUnauthorizedExceptionWhileExporting, Properties.Resources.Error, MessageBoxButton.YesNo) != MessageBoxResult.Yes) break;
            }
        }
    }
}
