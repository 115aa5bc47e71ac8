/*
 * An immutable pair of a file name and a temp file path; default(ScheduleTempFile) has both set to
 * null.
 */
namespace Veldalin.Imports.Models
{
    public struct ScheduleTempFile
    {
        public ScheduleTempFile(string fileName, string tempFilePath)
        {
            FileName = fileName;
            TempFilePath = tempFilePath;
        }

        public string FileName { get; }
        public string TempFilePath { get; }
    }
}
