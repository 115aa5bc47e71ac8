/*
 * Wraps deleting a file and opening an existing file read-only; the caller owns and must dispose
 * the returned stream.
 */
using System.IO;

namespace Imports.Services
{
    public class TempScheduleFileService : ITempScheduleFileService
    {
        public void Delete(string filePath)
        {
            File.Delete(filePath);
        }

        public FileStream GetFileStream(string filePath)
        {
            return new FileStream(filePath, FileMode.Open, FileAccess.Read);
        }
    }
}
