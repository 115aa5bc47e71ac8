// Stand-in for the Prism library: PrismApplication, the WPF application base that builds the Unity
// container, the region manager and the service locator, then the shell.
using System.Windows;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private UnityContainerExtension _containerExtension;

        /// <summary>
        /// The application's container; set before RegisterTypes is called.
        /// </summary>
        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainer();
            _containerExtension = new UnityContainerExtension(container);
            container.RegisterInstance<IContainerProvider>(_containerExtension);
            container.RegisterSingleton<IRegionManager, RegionManager>();

            RegisterTypes(_containerExtension);

            var serviceLocator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => serviceLocator);

            // The app makes its window itself and returns no shell.
            CreateShell();
            InitializeModules();
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        /// <summary>
        /// The stand-in has no modules.
        /// </summary>
        protected virtual void InitializeModules()
        {
        }

        /// <summary>
        /// Shows the main window, the first window the application made.
        /// </summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
