/*
 * Exception with no message or data, signalled only by its type.
 */
using System;
namespace Veldalin.Imports.Exceptions
{
    public class HeadersMissingException : Exception
    {
        public HeadersMissingException()
        {
        }
    }
}
