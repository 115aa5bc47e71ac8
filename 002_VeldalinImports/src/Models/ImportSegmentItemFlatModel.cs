using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// Import classifications with no hierarchy plotted with a parent code column
    /// </summary>
    public class ImportSegmentItemFlatModel : BaseImportModel
    {
        /// <summary>
        /// A flat classification row. Hierarchy is not derived here, unlike the tiered model.
        /// </summary>
        [NotBlank, AllCharactersValid]
        [HeaderName("Code", 0)]
        public string Code { get; set; }

        [NotBlank, AllCharactersValid]
        [HeaderName("Description", 1)]
        public string Description { get; set; }
    }
}
