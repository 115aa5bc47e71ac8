/*
 * Holds the token string and exposes change notification through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Imports.OAuth;

public interface IAuthToken : INotifyPropertyChanged
{
  string Token { get; set; }
}
