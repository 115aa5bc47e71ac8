// Stand-in for the Prism library: RegionManager, which ties ContentControls named by the attached
// RegionName to a region manager and navigates them to views registered for navigation.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Unity;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName",
            typeof(string),
            typeof(RegionManager),
            new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager",
            typeof(IRegionManager),
            typeof(RegionManager),
            new PropertyMetadata(null));

        // Hosts whose RegionName is set but that no region manager has taken yet (UI thread only).
        private static readonly List<ContentControl> _unattachedHosts = new List<ContentControl>();

        private readonly IUnityContainer _container;
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        // A navigation asked for before its region's host is attached is done once it is.
        private readonly Dictionary<string, NavigationRequest> _pendingNavigations = new Dictionary<string, NavigationRequest>();

        public RegionManager(IUnityContainer container)
        {
            _container = container;
        }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        public static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        /// <summary>
        /// Gives each region host that is not yet attached to the region manager found on it or
        /// on one of its ancestors.
        /// </summary>
        public static void UpdateRegions()
        {
            foreach (var host in _unattachedHosts.ToArray())
            {
                TryAttach(host);
            }
        }

        public void RequestNavigate(string regionName, string target)
        {
            RequestNavigate(regionName, target, new NavigationParameters());
        }

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
        {
            var parameters = navigationParameters ?? new NavigationParameters();
            if (_regions.TryGetValue(regionName, out var region))
            {
                region.Navigate(target, parameters);
            }
            else
            {
                // A navigation to a region not yet attached is queued here, and only the latest
                // one per region is kept. Prism instead reports a failed NavigationResult to its
                // callback.
                _pendingNavigations[regionName] = new NavigationRequest(target, parameters);
            }
        }

        private void AddRegion(string regionName, ContentControl host)
        {
            var region = new Region(host, _container);
            // A second host with the same name replaces the region here, whereas Prism's region
            // collection throws ArgumentException for a duplicate name.
            _regions[regionName] = region;

            if (_pendingNavigations.TryGetValue(regionName, out var request))
            {
                _pendingNavigations.Remove(regionName);
                region.Navigate(request.Target, request.Parameters);
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hosts must be ContentControls here, or this cast throws, whereas Prism's default
            // adapters also accept ItemsControl and Selector hosts.
            var host = (ContentControl)d;
            if (e.NewValue == null || _unattachedHosts.Contains(host))
            {
                return;
            }

            _unattachedHosts.Add(host);
            // A host inside a template has no ancestors until it is loaded.
            host.Loaded += OnHostLoaded;
            TryAttach(host);
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            TryAttach((ContentControl)sender);
        }

        private static void TryAttach(ContentControl host)
        {
            if (!(FindRegionManager(host) is RegionManager regionManager))
            {
                return;
            }

            _unattachedHosts.Remove(host);
            host.Loaded -= OnHostLoaded;
            regionManager.AddRegion(GetRegionName(host), host);
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                if (element.GetValue(RegionManagerProperty) is IRegionManager regionManager)
                {
                    return regionManager;
                }

                element = LogicalTreeHelper.GetParent(element)
                    ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }

            return null;
        }

        private sealed class NavigationRequest
        {
            public NavigationRequest(string target, NavigationParameters parameters)
            {
                Target = target;
                Parameters = parameters;
            }

            public string Target { get; }

            public NavigationParameters Parameters { get; }
        }
    }
}
