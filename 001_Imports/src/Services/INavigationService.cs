/*
 * Navigates to a destination string, with an optional parameter that defaults to null.
 */
namespace Imports.Services;

public interface INavigationService
{
  void Navigate(string destination, object navigationParameter = null);
}
