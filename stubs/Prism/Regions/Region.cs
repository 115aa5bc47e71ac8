// Stand-in for the Prism library: one region, a ContentControl that shows one view at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace Prism.Regions
{
    internal sealed class Region
    {
        private readonly ContentControl _host;
        private readonly IUnityContainer _container;

        // The views made for each target name, kept so that a page can be shown again.
        private readonly Dictionary<string, List<object>> _viewsByTarget = new Dictionary<string, List<object>>();

        private object _activeView;

        public Region(ContentControl host, IUnityContainer container)
        {
            _host = host;
            _container = container;
        }

        /// <summary>
        /// Calls OnNavigatedFrom on the current page's view model, shows the target page (reused
        /// when its view model says it is the navigation target, otherwise made by the container),
        /// then calls OnNavigatedTo on its view model. A navigation started from inside
        /// OnNavigatedTo runs to its end before this one returns, so the later one is shown.
        /// </summary>
        public void Navigate(string target, NavigationParameters parameters)
        {
            var context = new NavigationContext(new Uri(target, UriKind.RelativeOrAbsolute), parameters);

            GetNavigationAware(_activeView)?.OnNavigatedFrom(context);

            var view = FindView(target, context) ?? CreateView(target);
            _activeView = view;
            _host.Content = view;

            GetNavigationAware(view)?.OnNavigatedTo(context);
        }

        private object FindView(string target, NavigationContext context)
        {
            if (!_viewsByTarget.TryGetValue(target, out var views))
            {
                return null;
            }

            return views.FirstOrDefault(view => GetNavigationAware(view)?.IsNavigationTarget(context) ?? true);
        }

        private object CreateView(string target)
        {
            var view = _container.Resolve(typeof(object), target);
            if (!_viewsByTarget.TryGetValue(target, out var views))
            {
                views = new List<object>();
                _viewsByTarget.Add(target, views);
            }

            views.Add(view);
            return view;
        }

        private static INavigationAware GetNavigationAware(object view)
        {
            return (view as FrameworkElement)?.DataContext as INavigationAware;
        }
    }
}
