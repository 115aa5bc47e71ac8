using System.ComponentModel.DataAnnotations;
using System.Linq;
using Imports;
using Veldalin.Api;

namespace Veldalin.Imports.Models.ValidationAttributes
{
    /// <summary>
    /// The value must be the Veldalin id of a vendor of the current project, the companies
    /// subcontracts can be held with. The validation context's services give the API client and
    /// the application state; a blank value is left to [Required].
    /// </summary>
    public class IsOnSubcontractBookAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var id = value as string;
            if (string.IsNullOrWhiteSpace(id))
            {
                return ValidationResult.Success;
            }

            var client = (IVeldalinClient)validationContext.GetService(typeof(IVeldalinClient));
            var project = ((IApplicationState)validationContext.GetService(typeof(IApplicationState))).Project;
            var vendors = client.Vendors.ListAllProjectVendorsAsync(project.Id).GetAwaiter().GetResult();
            return long.TryParse(id.Trim(), out var vendorId) && vendors.Any(vendor => vendor.Id == vendorId)
                ? ValidationResult.Success
                : new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
        }
    }
}
