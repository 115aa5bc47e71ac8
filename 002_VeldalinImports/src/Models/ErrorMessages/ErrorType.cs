/*
 * Bit-flag kinds; values are powers of two so kinds can combine.
 */
using System;

namespace Veldalin.Imports.Models.ErrorMessages
{
    [Flags]
    public enum ErrorType
    {
        Error = 1,
        Warning = 2,
        UploadError = 4,
    }
}
