namespace Imports.Models
{
    /// <summary>
    /// The pages of the content region; a member's name is the name its view is registered under.
    /// </summary>
    public enum Page
    {
        CompanyProjectPage,
        DeactivatePage,
        TemplatePage,
    }
}
