/*
 * Bindable holder for the current access token; setting Token raises a change notification only
 * when the value differs.
 */
using Prism.Mvvm;

namespace Imports.OAuth
{
    public class AuthToken : BindableBase, IAuthToken
    {
        #region Private Fields...

        private string _token;

        #endregion Private Fields...

        #region Public Fields...

        public string Token
        {
            get => _token;
            set => SetProperty(ref _token, value);
        }

        #endregion Public Fields...
    }
}
