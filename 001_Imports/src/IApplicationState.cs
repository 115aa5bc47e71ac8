/*
 * Holds shared session state; AuthToken has no setter here, so UpdateAccessToken is the member for
 * changing the access token.
 */
using Imports.OAuth;
using Veldalin.Api.Models;

namespace Imports;

public interface IApplicationState
{
  public IAuthToken AuthToken { get; }

  void UpdateAccessToken(string accessToken);

  Company Company { get; set; }

  Project Project { get; set; }

  string ProjectTzName { get; set; }

  User CurrentUser { get; set; }
}
