using System.Collections.Generic;

namespace Veldalin.Imports.Transporters
{
    /// <summary>
    /// Shared importer and exporter lists, holding one instance of each transporter.
    /// </summary>
    public static class Transporters
    {
        private static readonly CSVTransporter _CSV_TRANSPORTER = new CSVTransporter();
        private static readonly ExcelTransporter _EXCEL_TRANSPORTER = new ExcelTransporter();

        // Keep track of Importers and Exporters for upload and downloads respectively
        // These can then be encapsulated off at a higher level where it makes sense
        public static readonly List<ICanImport> Importers = new List<ICanImport>()
        {
            _CSV_TRANSPORTER,
            _EXCEL_TRANSPORTER
        };

        /// <summary>
        /// Excel export is off by default; only CSV is listed until the toggle below adds Excel.
        /// </summary>
        public static List<ICanExport> Exporters = new List<ICanExport>()
        {
            _CSV_TRANSPORTER
        };

        /// <summary>
        /// Adds the ExcelTransporter to or removes it from the available exporters.
        /// </summary>
        /// <param name="enable">Whether the ExcelTransporter should be available for export.</param>
        public static void ToggleExcelTransporter(bool enable)
        {
            // The Contains checks make repeated calls harmless: Excel is never listed twice, and
            // removing it when absent does nothing.
            if(enable && !Exporters.Contains(_EXCEL_TRANSPORTER))
                Exporters.Add(_EXCEL_TRANSPORTER);
            else if (!enable && Exporters.Contains(_EXCEL_TRANSPORTER))
                Exporters.Remove(_EXCEL_TRANSPORTER);
        }
    }
}
