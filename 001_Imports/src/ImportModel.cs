using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Models.Settings;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

namespace Imports
{
    /// <summary>
    /// A row of an editable grid whose cells are checked against the Veldalin API as they change.
    /// A failed check is kept in ErrorMessages under the property's name until it passes again.
    /// </summary>
    public class ImportModel : BaseImportModel
    {
        public string JobNumber { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// The job number must be the number of a project of the client's company.
        /// </summary>
        public Task CheckProjectIsSetup(IVeldalinClient client, IEnumerable<GlobalSettingModel> globalSettings)
        {
            return _RecordCheckAsync(nameof(JobNumber), Resources.ErrorMessageProjectNotSetUp, JobNumber, async number =>
                (await client.Projects.ListAllAsync(client.Config.VeldalinCompanyId.Value)).Any(candidate => _SameText(candidate.Number, number)));
        }

        /// <summary>
        /// The location name must be the full name of a location of the project.
        /// </summary>
        public Task CheckLocationIdExists(IVeldalinClient client, Project project)
        {
            return _RecordCheckAsync(nameof(LocationName), Resources.ErrorMessageLocationNotFound, LocationName, async name =>
                (await client.Locations.ListAllAsync(project.Id)).Any(location => _SameText(location.Name, name)));
        }

        protected static bool _SameText(string first, string second)
        {
            return string.Equals(first?.Trim(), second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs a check of a cell's trimmed value and records its result in place of the one from
        /// an earlier run. A blank cell names nothing, so it passes.
        /// </summary>
        protected async Task _RecordCheckAsync(string column, string message, string value, Func<string, Task<bool>> passes)
        {
            var passed = string.IsNullOrWhiteSpace(value) || await passes(value.Trim());
            foreach (var earlier in ErrorMessages.Where(error => error.Column == column && error.Message == message).ToList())
            {
                ErrorMessages.Remove(earlier);
            }

            if (!passed)
            {
                ErrorMessages.Add(new ErrorMessage(column, ErrorType.Error, message));
            }
        }
    }
}
