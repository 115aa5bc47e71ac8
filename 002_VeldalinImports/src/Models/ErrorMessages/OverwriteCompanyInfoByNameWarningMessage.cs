/*
 * Same body as its sibling subtype, so the two differ only by their type.
 */
namespace Veldalin.Imports.Models.ErrorMessages
{
	public class OverwriteCompanyInfoByNameWarningMessage : OverwriteCompanyInfoWarningMessage
	{
		public OverwriteCompanyInfoByNameWarningMessage(string column, string issue) : base(column, issue) { }
	}
}
