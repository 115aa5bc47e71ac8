/*
 * Exception with no message or data, identified only by its type.
 */
using System;
namespace Veldalin.Imports.Exceptions
{
    public class NoImportDataException : Exception
    {
        public NoImportDataException()
        {
        }
    }
}
