// Stand-in for the Prism library: the registry handed to PrismApplication.RegisterTypes (the app
// registers through the Unity container from GetContainer instead, so it has no members here).
namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }
}
