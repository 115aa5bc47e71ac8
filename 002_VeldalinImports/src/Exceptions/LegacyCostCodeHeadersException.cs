/*
 * A header-mismatch exception subtype that forwards its expected and actual strings unchanged to
 * the base constructor.
 */
namespace Veldalin.Imports.Exceptions
{
    public class LegacyCostCodeHeadersException : HeaderMismatchException
    {
        public LegacyCostCodeHeadersException(string expected, string actual) : base(expected, actual) { }
    }
}
