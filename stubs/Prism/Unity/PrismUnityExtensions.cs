// Stand-in for the Prism library: extensions between Prism's container interfaces and Unity.
using System;
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public static class PrismUnityExtensions
    {
        public static IUnityContainer GetContainer(this IContainerProvider containerProvider)
        {
            if (!(containerProvider is UnityContainerExtension extension))
            {
                throw new ArgumentException("The container provider is not backed by Unity.", nameof(containerProvider));
            }

            return extension.Instance;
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
