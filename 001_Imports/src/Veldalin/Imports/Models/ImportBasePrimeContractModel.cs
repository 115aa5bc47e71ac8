namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A prime contract row's company part: the contractor the contract is with.
    /// </summary>
    public class ImportBasePrimeContractModel : ImportCompanyModel
    {
    }
}
