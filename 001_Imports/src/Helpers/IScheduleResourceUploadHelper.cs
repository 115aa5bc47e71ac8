/*
 * Uploads schedule resources for a project's schedule import models, returning one response per
 * string key; UpdateModelsWithResources takes that returned dictionary, so the upload runs first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports.Models;

namespace Imports.Helpers;

public interface IScheduleResourceUploadHelper
{
  Task<IDictionary<string, IVeldalinResponse<ScheduleResource>>> UploadScheduleResourcesAsync(
    IEnumerable<ImportScheduleModel> importModels, long projectId
  );

  void UpdateModelsWithResources(IEnumerable<ImportScheduleModel> importModels,
    IDictionary<string, IVeldalinResponse<ScheduleResource>> resourcesDictionary);
}
