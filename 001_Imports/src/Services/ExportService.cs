/*
 * Base class for exporting models of type T to a file. Subclasses supply the models, the analytics
 * keys and the type name used in the file name. DownloadDataAsync resolves the current level's id,
 * fetches the models, tracks an analytics event for backups only, and hands the models to
 * ExportHelper under the built file name.
 */
using Imports.Properties;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Imports.Services
{
    public abstract class ExportService<T> where T : BaseImportModel, new()
    {
        private const string _DATE_FORMAT = "yyyyMMdd";

        protected readonly IVeldalinClient _veldalinClient;
        protected readonly IApplicationState _applicationState;

        protected bool UseExcelNumberFormat { get; set; } = false;

        protected ExportService(IVeldalinClient veldalinClient, IApplicationState applicationState)
        {
            _veldalinClient = veldalinClient;
            _applicationState = applicationState;
        }

        public async Task DownloadDataAsync(bool isProjectLevel, bool isBackup)
        {
            // Captured before the models are fetched, so the backup name reflects when the
            // download started, as local date digits in yyyyMMdd form.
            var dateTimeOfBackup = DateTime.Now.ToString(_DATE_FORMAT);

            // The Project or Company on the application state must be set for the chosen level,
            // since its Id is read directly.
            var currentLevelId = isProjectLevel ? _applicationState.Project.Id.ToString() : _applicationState.Company.Id.ToString();

            var fileBlankTemplateWithId = string.Format(Resources.FileBlankTemplateName, currentLevelId);

            var existingModels = await _PopulateModelsAsync(isProjectLevel, isBackup);

            if (isBackup)
            {
                await AnalyticsClient.Current.TrackEventAsync(isProjectLevel ? ProjectDataDownloadedAnalyticsKey : CompanyDataDownloadedAnalyticsKey);
            }

            var fileToDownloadTo = Type + "_" + fileBlankTemplateWithId;
            // A plain download is named Type + "_" + the formatted template name. A backup adds
            // Resources.Backup + "_" in front and "_" plus the date digits at the end.
            fileToDownloadTo = isBackup ? Resources.Backup + "_" + fileToDownloadTo + "_" + dateTimeOfBackup : fileToDownloadTo;

            await ExportHelper.ExportAsync(existingModels, fileToDownloadTo, useExcelNumberFormat: UseExcelNumberFormat);
        }

        protected abstract Task<IList<T>> _PopulateModelsAsync(bool isProjectLevel, bool isBackup);

        protected abstract string CompanyDataDownloadedAnalyticsKey { get; }
        protected abstract string ProjectDataDownloadedAnalyticsKey { get; }

        protected abstract string Type { get; }
    }
}
