using System.ComponentModel.DataAnnotations;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models.ValidationAttributes;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A subcontractor user account row. VeldalinId is required and must also pass the
    /// IsOnSubcontractBook check; both failures report the same required-field message.
    /// </summary>
    public class ImportSubcontractorUserAccountModel : ImportUserAccountModel
    {
        [Display(Name = nameof(Resources.Contract_UserAccount_Subcontractor_VeldalinId_Header), ResourceType = typeof(Resources))]
        [Required(ErrorMessageResourceName = nameof(Resources.ImportValidationAttributes_Required_ErrorMessage), ErrorMessageResourceType = typeof(Resources))]
        [IsOnSubcontractBook(ErrorMessageResourceName = nameof(Resources.ImportValidationAttributes_Required_ErrorMessage), ErrorMessageResourceType = typeof(Resources))]
        public string VeldalinId { get; set; }
    }
}
