// Stand-in for the Prism library: the region manager the view models navigate through.
namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string target);

        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    }
}
