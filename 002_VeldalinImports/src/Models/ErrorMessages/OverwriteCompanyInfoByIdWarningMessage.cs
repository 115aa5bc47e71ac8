/*
 * Subtype adding no members; column and issue go unchanged to the base constructor.
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
	public class OverwriteCompanyInfoByIdWarningMessage : OverwriteCompanyInfoWarningMessage
	{
		public OverwriteCompanyInfoByIdWarningMessage(string column, string issue) : base(column, issue) { }
	}
}
