/*
 * Defines an exception that adds nothing to Exception beyond the three standard constructors,
 * which forward message and inner exception to the base.
 */
using System;

namespace Veldalin.Imports.Models
{
    public class MapMethodNotInvokedException : Exception
    {
        public MapMethodNotInvokedException()
        {
        }

        public MapMethodNotInvokedException(string message) : base(message)
        {
        }

        public MapMethodNotInvokedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
