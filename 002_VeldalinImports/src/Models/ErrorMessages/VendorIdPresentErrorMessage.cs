/*
 * An error tied to a vendor id column, with Error severity and a fixed resource message; callers
 * pass only the column.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class VendorIdPresentErrorMessage: ErrorMessage
    {
        public VendorIdPresentErrorMessage(string column) : base(column, ErrorType.Error, Resources.ErrorMessageVendorIdPresent) { }
    }
}
