/*
 * Exception carrying expected and actual header values; the single-argument constructor sets
 * ActualValue to an empty string, and no message reaches the base Exception.
 */
using System;
namespace Veldalin.Imports.Exceptions
{
    public class HeaderMismatchException : Exception
    {
        public string ActualValue { get; }
        public string ExpectedValue { get; }

        public HeaderMismatchException(string expected) : this (expected, string.Empty)
        {                        
        }

        public HeaderMismatchException(string expected, string actual)
        {
            ExpectedValue = expected;
            ActualValue = actual;
        }
    }
}
