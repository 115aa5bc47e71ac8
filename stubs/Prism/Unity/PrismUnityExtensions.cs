// Stand-in for the Prism library: extensions between Prism's container interfaces and Unity.
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public static class PrismUnityExtensions
    {
        public static IUnityContainer GetContainer(this IContainerProvider containerProvider)
        {
            return ((UnityContainerExtension)containerProvider).Instance;
        }

        /// <summary>
        /// Registers the view type T for region navigation under the given name, by default its
        /// type name; a navigation to that name shows a T.
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<T>(this IUnityContainer container, string name = null)
        {
            return container.RegisterType(typeof(object), typeof(T), name ?? typeof(T).Name);
        }
    }
}
