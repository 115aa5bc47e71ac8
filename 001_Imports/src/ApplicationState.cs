/*
 * Holds the session's selected company, project, project time zone name and current user as
 * bindable properties, with the auth token fixed at construction; each setter goes through Prism's
 * SetProperty, so bound views are notified only when a value actually changes.
 */
using Prism.Mvvm;
using Veldalin.Api.Models;

namespace Imports;

public class ApplicationState : BindableBase, IApplicationState
{
    private Company? _company;
    private Project? _project;
    private string? _projectTzName;
    private User? _currentUser;

    /// <summary>
    /// Constructs new <see cref="ApplicationState"/>
    /// </summary>
    public ApplicationState(OAuth.IAuthToken authToken)
    {
        AuthToken = authToken;
    }

    public OAuth.IAuthToken AuthToken { get; }

    /// <inheritdoc />
    public Company? Company
    {
        get => _company;
        set => SetProperty(ref _company, value);
    }

    /// <inheritdoc />
    public Project? Project
    {
        get => _project;
        set => SetProperty(ref _project, value);
    }

    /// <inheritdoc />
    public string? ProjectTzName
    {
        get => _projectTzName;
        set => SetProperty(ref _projectTzName, value);
    }

    /// <inheritdoc />
    public void UpdateAccessToken(string accessToken)
    {
        // Sets Token on the same token object held since construction; the property itself is
        // never replaced.
        AuthToken.Token = accessToken;
    }

    /// <inheritdoc />
    public User? CurrentUser
    {
        get => _currentUser;
        set => SetProperty(ref _currentUser, value);
    }
}
