/*
 * Wraps Prism region navigation. Each Navigate call sends the destination view into the region
 * named ContentRegion and passes one caller object under the NavigationParam key for the target to
 * read.
 */
using Prism.Regions;

namespace Imports.Services
{
    public class NavigationService : INavigationService
    {
        private const string _NAVIGATION_REGION_NAME = "ContentRegion";
        private readonly IRegionManager _regionManager;

        public NavigationService(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void Navigate(string destination, object navigationParameter)
        {
            var navigationParameters = new NavigationParameters
            {
                { "NavigationParam", navigationParameter }
            };

            _regionManager.RequestNavigate(_NAVIGATION_REGION_NAME, destination, navigationParameters);
        }
    }
}
