// Stand-in for the Prism library: resolves instances from the application's container.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }
}
