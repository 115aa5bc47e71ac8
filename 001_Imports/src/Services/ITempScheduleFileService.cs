/*
 * Opens a FileStream on, or deletes, a temporary schedule file given its path.
 */
using System.IO;

namespace Imports.Services;

public interface ITempScheduleFileService
{
  void Delete(string filePath);
  FileStream GetFileStream(string filePath);
}
