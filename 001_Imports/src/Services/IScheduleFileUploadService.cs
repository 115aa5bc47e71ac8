/*
 * Uploads a temporary schedule file, resolving to a long value, and deletes temporary files by
 * path.
 */
using System.Threading.Tasks;
using Veldalin.Imports.Models;

namespace Imports.Services;

public interface IScheduleFileUploadService
{
  Task<long> UploadScheduleFileAsync(ScheduleTempFile scheduleTempFile);
  void DeleteTempScheduleFile(string fileToDelete);
}
