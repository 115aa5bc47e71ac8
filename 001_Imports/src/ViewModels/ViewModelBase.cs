namespace Imports.ViewModels;

using Helpers;

using Prism.Mvvm;
using Prism.Regions;

using Serilog;

public class ViewModelBase : BindableBase, INavigationAware
{
    #region Fields

    private bool _isBusy;

    #endregion // Fields

    #region Properties

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// True only when the reported user email ends with the internal domain suffix. A missing email
    /// gives false, and the match is case-sensitive.
    /// </summary>
    public static bool IsInternalUser => BugsnagHelper.GetUserEmail()?.EndsWith("@corp.example") ?? false;

    #endregion // Properties

    #region Methods

    /// <summary>
    /// Called last after view initialization
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Assumes navigationContext.Uri is never null, because its original string is logged.
        Log.Information("View Model Navigated To: Name: {ViewModelName}, Page type: {PageType}", GetType().Name, navigationContext.Uri.OriginalString);
    }

    /// <summary>
    /// Retrieves whether this instance can be navigated to.
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    /// <returns><see langword="true"/> if this instance can be navigate to; otherwise <see langword="false"/>.</returns>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    /// <summary>
    /// Implement when leaving a page
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    public virtual void OnNavigatedFrom(NavigationContext navigationContext)
    {
        Log.Information("View Model Navigated From: {ViewModelName}", GetType().Name);
    }

    #endregion // Methods
}
