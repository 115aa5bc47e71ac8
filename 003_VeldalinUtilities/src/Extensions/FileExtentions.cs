/*
 * Provides file helpers: IsImageFile matches a path's extension against a fixed list, and
 * ToFileSize turns a byte count into a short readable size through ThreeNonZeroDigits.
 */
using System;
using System.IO;
using System.Linq;

namespace Veldalin.Utilities.Extensions
{
    public static class FileExtentions
    {
        public static bool IsImageFile(this string path)
        {

            // Only the part before the first '?' is checked, so a URL with a query string still
            // yields its extension. Lowercasing makes the match case-insensitive.
            if (path.Contains("?"))
            {
                //Remove image processing params "?quality=80&auto=format"
                path = path.Substring(0, path.IndexOf('?'));
            }
            return _imageExtensions.Contains(Path.GetExtension(path.ToLower()));
        }

        public static string ToFileSize(this ulong value)
        {
            string[] suffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

            for (int i = 0; i < suffixes.Length; i++)
            {
                // Picks the first unit whose next power of 1024 exceeds the value. For example,
                // 1536 fails 1536 < 1024 and passes 1536 < 1048576, giving 1536/1024 = 1.5 and
                // "1.50 KB".
                if (value < Math.Pow(1024, i + 1))
                {
                    return ThreeNonZeroDigits(value / Math.Pow(1024, i)) + " " + suffixes[i];
                }
            }

            return ThreeNonZeroDigits(value / Math.Pow(1024, suffixes.Length - 1)) + " " + suffixes[suffixes.Length - 1];
        }

        static string ThreeNonZeroDigits(double value)
        {
            // Keeps about three significant digits: 512 gives "512", 15.5 gives "15.5" and 1.5
            // gives "1.50".
            if (value >= 100)
            {
                //3 Digits before decimal case
                return value.ToString("0,0");
            }
            else if (value >= 10)
            {
                //2 Digits before decimal case
                return value.ToString("0.0");
            }
            else
            {
                //1 Digit before decimal case
                return value.ToString("0.00");
            }
        }

        static readonly string[] _imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff" };
    }
}
