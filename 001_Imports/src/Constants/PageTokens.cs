/*
 * Holds the string keys for the app's pages; each value spells its constant's name in PascalCase,
 * so the keys stay unique as long as the constant names do.
 */
namespace Imports.Constants;

public static class PageTokens
{
  public const string COMPANY_PROJECT_PAGE = "CompanyProjectPage";
  public const string DEACTIVATE_PAGE = "DeactivatePage";
  public const string TEMPLATE_PAGE = "TemplatePage";
  public const string SELECT_TEMPLATE_PAGE = "SelectTemplatePage";
  public const string INFO_PAGE = "InfoPage";
  public const string UPLOAD_PAGE = "UploadPage";
  public const string TOOL_PAGE = "ToolPage";
  public const string VALIDATIONS_PAGE = "ValidationsPage";
}
