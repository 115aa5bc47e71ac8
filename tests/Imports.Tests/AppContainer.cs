using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Imports;
using Imports.Helpers;
using Imports.Services;
using Imports.Utilities;
using Prism.Events;
using Prism.Regions;
using Unity;
using Unity.Lifetime;
using Veldalin.Api;
using Veldalin.Api.Config;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Analytics;

// Tests run one at a time: each AppContainer sets the static AnalyticsClient.Current that the
// program reports to, as App does once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Imports.Tests
{
    /// <summary>
    /// A Unity container registered as App.RegisterTypes registers the program's services, over a
    /// fresh API stand-in store. App itself is a WPF Application, which Mono can't load; the
    /// dispatcher runs actions at once and the region manager records where it was sent.
    /// </summary>
    public sealed class AppContainer
    {
        static AppContainer()
        {
            // Settings files go below LocalApplicationData, which Mono takes from XDG_DATA_HOME:
            // a folder of the test run's own keeps the user's files out of it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "imports-tests-" + Guid.NewGuid().ToString("N")));
            // The uploaders' queue consumers each block a pool thread while they wait; on a small
            // machine the pool would grow too slowly for them and the awaits between.
            ThreadPool.SetMinThreads(64, 64);
        }

        public AppContainer()
        {
            Store = VeldalinStore.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, VeldalinStore.DataFileName));
            Client = new VeldalinClient(new VeldalinConfig("client", "secret", new Uri("https://veldalinimports/")), Store);

            Container
                .RegisterType<OAuth.IAuthToken, OAuth.AuthToken>(new ContainerControlledLifetimeManager())
                .RegisterType<IApplicationState, ApplicationState>(new ContainerControlledLifetimeManager())
                .RegisterType<INavigationService, NavigationService>(new ContainerControlledLifetimeManager())
                .RegisterType<IToolService, ToolService>(new ContainerControlledLifetimeManager())
                .RegisterType<ILaunchDarklyService, LaunchDarklyService>(new SingletonLifetimeManager())
                .RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager())
                .RegisterType<Settings.ISettingsService, Settings.SettingsService>(new ContainerControlledLifetimeManager())
                .RegisterType<IAnalyticsClient, AnalyticsClientService>(new ContainerControlledLifetimeManager())
                .RegisterType<ISegmentsHelper, SegmentsHelper>(new ContainerControlledLifetimeManager())
                .RegisterType<IScheduleResourceUploadHelper, ScheduleResourceUploadHelper>(new ContainerControlledLifetimeManager())
                .RegisterType<ITempScheduleFileService, TempScheduleFileService>(new ContainerControlledLifetimeManager())
                .RegisterType<IScheduleFileUploadService, ScheduleFileUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<IProjectConfigurationService, ProjectConfigurationService>(new ContainerControlledLifetimeManager())
                .RegisterSingleton<ViewModels.DeveloperOptionsWindowViewModel>()
                .RegisterSingleton<ViewModels.LoginViewModel>()
                .RegisterSingleton<ViewModels.ImportsHeaderViewModel>()
                .RegisterInstance<IDispatcher>(new ImmediateDispatcher())
                .RegisterInstance<IRegionManager>(Regions)
                .RegisterInstance<IVeldalinClient>(Client);

            AnalyticsClient.Current = Resolve<IAnalyticsClient>();
        }

        public IUnityContainer Container { get; } = new UnityContainer();

        public VeldalinStore Store { get; }

        public VeldalinClient Client { get; }

        public RecordingRegionManager Regions { get; } = new RecordingRegionManager();

        public IApplicationState State => Resolve<IApplicationState>();

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Selects a company and, when given, a project from the stand-in, as CompanyProjectPage
        /// and its Continue do.
        /// </summary>
        public async Task SelectAsync(long companyId, long? projectId = null)
        {
            State.Company = (await Client.Companies.ListAllAsync()).Single(company => company.Id == companyId);
            await Resolve<IAnalyticsClient>().SetCompanyAndProjectAsync(companyId, projectId);
            if (projectId.HasValue)
            {
                State.Project = (await Client.Projects.ListAllAsync(companyId)).Single(project => project.Id == projectId);
                State.ProjectTzName = (await Client.Projects.GetAsync(companyId, projectId.Value)).ResponseObject.TzName;
            }
        }

        /// <summary>
        /// Whether the program sent the analytics event, which reaches the stand-in a moment later.
        /// </summary>
        public async Task<bool> TrackedAsync(string eventName)
        {
            for (var i = 0; i < 40 && Store.AnalyticsEvents.All(e => e.Name != eventName); i++)
            {
                await Task.Delay(50);
            }

            return Store.AnalyticsEvents.Any(e => e.Name == eventName);
        }

        /// <summary>
        /// Writes a file of the test's own into a fresh folder and returns its path.
        /// </summary>
        public static string WriteFile(string name, string content)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The rows UploadPage hands to the uploader: the holder's rows without errors.
        /// </summary>
        public static List<T> ValidRecords<T>(IImportsHolder holder) where T : BaseImportModel
        {
            return holder.ImportsCollection.Where(model => model.IsValid).Cast<T>().ToList();
        }

        private sealed class ImmediateDispatcher : IDispatcher
        {
            public Task InvokeAsync(Action action)
            {
                action();
                return Task.CompletedTask;
            }
        }

        public sealed class RecordingRegionManager : IRegionManager
        {
            public List<(string Target, NavigationParameters Parameters)> Navigations { get; } = new List<(string, NavigationParameters)>();

            public void RequestNavigate(string regionName, string target) => RequestNavigate(regionName, target, null);

            public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
            {
                Navigations.Add((target, navigationParameters));
            }
        }
    }
}
