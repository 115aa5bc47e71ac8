// Stand-in for the Prism library: the IContainerProvider and IContainerRegistry over the Unity
// container that PrismApplication builds.
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public UnityContainerExtension(IUnityContainer instance)
        {
            Instance = instance;
        }

        public IUnityContainer Instance { get; }

        public T Resolve<T>()
        {
            return Instance.Resolve<T>();
        }
    }
}
