// Stand-in for the Prism library: what a navigation is for, handed to INavigationAware.
using System;

namespace Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(Uri uri, NavigationParameters parameters)
        {
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>
        /// The navigation target; its OriginalString is the name the view was registered under.
        /// </summary>
        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }
}
