namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A user account row for the prime contract's contractor.
    /// </summary>
    public class ImportPrimeContractUserAccountModel : ImportUserAccountModel
    {
    }
}
