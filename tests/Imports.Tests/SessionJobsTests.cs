/*
 * Drives the app's session flow the way the UI would: it resolves view models from an
 * AppContainer, fires their navigation hooks and commands, then checks the shared state, the
 * in-memory store, the recorded region navigations and the client config. Each test builds its own
 * container, so view models see each other's changes only when resolved from the same one. Many
 * commands start work without returning a task, so tests poll with Until instead of awaiting. The
 * helpers at the end build a container over custom company JSON, make navigation contexts, load
 * the company page, refresh the tool page and list the tools shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Imports.Models;
using Imports.Properties;
using Imports.Services;
using Imports.ViewModels;
using Prism.Regions;
using Unity;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Transporters;
using Veldalin.Utilities.Analytics;
using Xunit;

namespace Imports.Tests
{
    /// <summary>
    /// The session jobs (jobs.md 5, 8-13, 36) through the view models as App joins them: sign in
    /// and out, company and project, home, info, tool list, deactivate, analytics.
    /// </summary>
    public class SessionJobsTests
    {
        // One company the app is not connected to; one (the only one) with an unknown access level
        // and no projects.
        private const string OfflineCompany = "[{\"id\":7,\"name\":\"Offline Co\",\"appConnected\":false}]";
        /// <summary>
        /// The admin tool's "owner" level is the unknown one, which the tool service must read as
        /// None, while the directory tool's "admin" level reads as Admin.
        /// </summary>
        private const string OnlyCompany = "[{\"id\":8,\"name\":\"Solo Co\",\"tools\":[{\"name\":\"admin\",\"accessLevel\":\"owner\"},{\"name\":\"directory\",\"accessLevel\":\"admin\"}]}]";

        [Fact]
        public async Task SignIn_StoresTheTokenLoadsTheUserAndOpensCompanyProjectPage()
        {
            var app = new AppContainer();
            // The main window is resolved before sign-in so it is already listening when the token
            // is set; its Token is compared with the state's afterwards.
            var window = app.Resolve<MainWindowViewModel>();

            // HandleOAuthLogin returns true only when the code led to a stored token and a loaded
            // user.
            Assert.True(await app.Resolve<LoginViewModel>().HandleOAuthLogin("code-1"));

            Assert.True(app.Store.IsTokenActive(app.State.AuthToken.Token));
            Assert.Equal(app.State.AuthToken.Token, window.Token);
            Assert.Equal(1001, app.State.CurrentUser.Id);
            // Assert.Single also proves sign-in navigated exactly once.
            Assert.Equal("CompanyProjectPage", Assert.Single(app.Regions.Navigations).Target);
        }

        [Fact]
        public async Task SignIn_WithAnEmptyCodeLeavesNoTokenAndStaysOnLogin()
        {
            var app = new AppContainer();

            // An empty code makes HandleOAuthLogin return false, and it must leave no token, no
            // user and no navigation behind.
            Assert.False(await app.Resolve<LoginViewModel>().HandleOAuthLogin(""));

            Assert.Null(app.State.AuthToken.Token);
            Assert.Null(app.State.CurrentUser);
            Assert.Empty(app.Regions.Navigations);
        }

        [Fact]
        public async Task SignOut_ResetsTheCompanyPageAndEndsTheSession()
        {
            var app = new AppContainer();
            var login = app.Resolve<LoginViewModel>();
            var window = app.Resolve<MainWindowViewModel>();
            await login.HandleOAuthLogin("code-1");
            // The token is kept before logout because logout clears State.AuthToken, and the store
            // is asked afterwards whether this token is still active.
            var token = app.State.AuthToken.Token;
            // The company page is loaded first so logout has companies, projects and a selection
            // to reset.
            var page = await CompanyPage(app);

            await login.LogoutAsync();

            Assert.Null(page.SelectedCompany);
            Assert.Empty(page.Companies);
            Assert.Empty(page.Projects);
            Assert.Null(app.State.Company);
            Assert.Null(window.Token);
            Assert.False(app.Store.IsTokenActive(token));
        }

        [Fact]
        public async Task CompanyProjectPage_ListsCompaniesAndProjectsThenContinuesToToolPageWithTheTimeZone()
        {
            var app = new AppContainer();
            var page = app.Resolve<CompanyProjectPageViewModel>();
            // OnNavigatedTo starts loading companies, and LoadingTask completes when the list is
            // in; the expected names are in alphabetical order.
            page.OnNavigatedTo(To("CompanyProjectPage"));
            await page.LoadingTask.Task;

            Assert.Equal(new[] { "Harbor Line Builders", "Northgate Civil Group", "Summit Ridge Interiors" }, page.Companies.Select(company => company.Name));
            // Continue stays disabled until a company is chosen.
            Assert.False(page.ContinueCommand.CanExecute(null));

            // Selecting a company starts the project load and, as asserted below, writes it to
            // State.Company, to the header's SelectedCompany and to the client config's company
            // id.
            page.SelectedCompany = page.Companies[0];
            await page.LoadingTask.Task;

            // The placeholder always comes first, and a project with a number shows as number, " -
            // ", then name.
            Assert.Equal(new[] { Resources.NoProjectSelected, "Bayview Library", "HL-101 - Pier 9 Terminal" }, page.Projects.Select(project => project.DisplayName));
            // The placeholder is offered, but no project is selected.
            Assert.Null(page.SelectedProject);
            Assert.Same(page.Companies[0], app.State.Company);
            Assert.Same(page.Companies[0], app.Resolve<ImportsHeaderViewModel>().SelectedCompany);
            Assert.Equal(10, app.Client.Config.VeldalinCompanyId);

            // Projects[2] is the numbered project, id 101.
            page.SelectedProject = page.Projects[2];
            page.ContinueCommand.Execute(null);
            // Continue navigates asynchronously, so the test polls until the navigation is
            // recorded.
            await Until(() => app.Regions.Navigations.Any());

            Assert.Equal("ToolPage", app.Regions.Navigations.Single().Target);
            Assert.Equal(101, app.State.Project.Id);
            Assert.Equal("America/Los_Angeles", app.State.ProjectTzName);
        }

        [Fact]
        public async Task CompanyProjectPage_PicksTheOnlyCompanyAndOffersOnlyThePlaceholderWhenItHasNoProjects()
        {
            // Over swaps in a client whose only company is 8, so the page must pick it without the
            // user choosing.
            var app = Over(OnlyCompany);
            var page = app.Resolve<CompanyProjectPageViewModel>();
            page.OnNavigatedTo(To("CompanyProjectPage"));
            await page.LoadingTask.Task;
            // Projects fill after LoadingTask completes, so the test also waits for the project
            // load to end with at least the placeholder present.
            await Until(() => !page.IsProjectsLoading && page.Projects.Any());

            Assert.Equal(8, page.SelectedCompany.Id);
            Assert.Equal(8, app.State.Company.Id);
            Assert.Equal(Resources.NoProjectSelected, Assert.Single(page.Projects).DisplayName);
            Assert.Null(app.State.Project);
            // Continue is allowed with only the placeholder, leaving State.Project null, so the
            // user works at company level.
            Assert.True(page.ContinueCommand.CanExecute(null));
        }

        [Fact]
        public async Task ToolPage_ShowsEachToolByTheUsersAccessAtCompanyAndProjectLevel()
        {
            var app = new AppContainer();

            // SelectAsync puts company 10, and no project, into the shared state before the tool
            // page reads it.
            await app.SelectAsync(10);
            var companyAdmin = await ToolPage(app);
            // Shown lists the names in ordinal order, so these strings are stable.
            Assert.Equal("CompanyCostCodes,CompanyUsers,CompanyVendors", Shown(companyAdmin));
            Assert.True(companyAdmin.AllowAppUsage);
            // The banner property is read through reflection, and its value is compared as text.
            Assert.Equal("Collapsed", companyAdmin.GetType().GetProperty("AppIsNotConnectedToTheCompany").GetValue(companyAdmin).ToString());

            await app.SelectAsync(10, 102);
            Assert.Equal("Contacts,Locations,ProjectCostCodes,ProjectUsers,ProjectVendors", Shown(await ToolPage(app)));

            // In company 30 the user has no admin rights, so no tool shows and the app may not be
            // used.
            await app.SelectAsync(30, 301);
            var withoutAdminRights = await ToolPage(app);
            Assert.Equal("", Shown(withoutAdminRights));
            Assert.False(withoutAdminRights.AllowAppUsage);
        }

        [Fact]
        public async Task ToolPage_ShowsTheBannerAndNoToolsForACompanyTheAppIsNotConnectedToUntilAConnectedOne()
        {
            // Trimming the first array's closing bracket and the second's opening bracket joins
            // them: "[A]" + "," + "[B]" becomes "[A,B]", giving companies 8 and 7.
            var app = Over(OnlyCompany.TrimEnd(']') + "," + OfflineCompany.TrimStart('['));
            // The company is set in state directly instead of through the company page.
            app.State.Company = new Company { Id = 8, Name = "Solo Co" };
            var tools = await ToolPage(app);
            // Only the directory tool has a known level here, so only the users and vendors tools
            // show.
            Assert.Equal("CompanyUsers,CompanyVendors", Shown(tools));
            var raised = new System.Collections.Generic.List<string>();
            // Records every property-change name, to prove the view is told when tool visibility
            // changes.
            tools.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            app.State.Company = new Company { Id = 7, Name = "Offline Co" };
            // The same instance is passed back so the refresh path of a reused page is tested, not
            // a fresh page.
            await ToolPage(app, tools);

            Assert.Equal("Visible", tools.GetType().GetProperty("AppIsNotConnectedToTheCompany").GetValue(tools).ToString());
            Assert.Equal("", Shown(tools));
            Assert.Contains("CompanyUsersToolVisibility", raised);
            Assert.False(tools.AllowAppUsage);
            // An unconnected company shows the banner but causes no navigation away.
            Assert.Empty(app.Regions.Navigations);

            // Switching back to a connected company must hide the banner again on the same
            // instance.
            app.State.Company = new Company { Id = 8, Name = "Solo Co" };
            await ToolPage(app, tools);
            Assert.Equal("Collapsed", tools.GetType().GetProperty("AppIsNotConnectedToTheCompany").GetValue(tools).ToString());
        }

        [Fact]
        public async Task ToolPage_OffersTheExcelExportOnlyWhenTheFlagFileTurnsItOn()
        {
            // Exporters is a static list shared by every test, and the tool page changes it, so it
            // is copied here and restored in finally.
            var exporters = Transporters.Exporters.ToList();
            // The earlier value of the variable is kept so the finally block can put it back.
            var named = Environment.GetEnvironmentVariable("LAUNCHDARKLY_FLAGS");
            try
            {
                // WriteFile's result, the flag file's path, is stored in the environment variable
                // that the tool page reads its flags from.
                Environment.SetEnvironmentVariable("LAUNCHDARKLY_FLAGS", AppContainer.WriteFile("flags.json", "{ \"enable-excel-exports\": true }"));
                await ToolPage(new AppContainer());
                Assert.Contains(Transporters.Exporters, exporter => exporter is ExcelTransporter);

                // A flag file without the Excel flag must take away the Excel exporter added by
                // the previous navigation, leaving only CSV.
                Environment.SetEnvironmentVariable("LAUNCHDARKLY_FLAGS", AppContainer.WriteFile("flags.json", "{ \"is-fedramp-enabled\": true }"));
                await ToolPage(new AppContainer());
                Assert.IsType<CSVTransporter>(Assert.Single(Transporters.Exporters));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LAUNCHDARKLY_FLAGS", named);
                // Clear then AddRange restores the original exporters in their original order.
                Transporters.Exporters.Clear();
                Transporters.Exporters.AddRange(exporters);
            }
        }

        [Fact]
        public async Task ToolService_CountsAnUnknownAccessLevelAsNone()
        {
            var toolService = Over(OnlyCompany).Resolve<IToolService>();

            await toolService.RefreshCompanyToolAccessAsync(8);

            // Assert.Same shows that ToolAccess values are shared instances, so an unknown level
            // maps to the one None object.
            Assert.Same(ToolAccess.None, toolService.CompanyAdminToolAccess);
            Assert.Same(ToolAccess.Admin, toolService.CompanyDirectoryToolAccess);
        }

        [Fact]
        public async Task Home_ConfirmedFromTheHeaderGoesBackToCompanyProjectPage()
        {
            var app = new AppContainer();
            var header = app.Resolve<ImportsHeaderViewModel>();
            var content = app.Resolve<ContentPageViewModel>();
            var companyPage = app.Resolve<CompanyProjectPageViewModel>();
            companyPage.OnNavigatedTo(To("CompanyProjectPage"));
            // The home button stays hidden while the company page is showing.
            Assert.False(header.ShowHomeButton);
            // It appears once the company page is left for the tool page.
            companyPage.OnNavigatedFrom(To("ToolPage"));
            Assert.True(header.ShowHomeButton);

            // The home command only raises the confirmation dialog on the content page, and
            // navigation happens when NavigateHomeCommand confirms it.
            header.NavigateToHomeCommand.Execute(null);
            await Until(() => content.ShowConfirmHomeNavDialog);
            content.NavigateHomeCommand.Execute(null);

            Assert.Equal("CompanyProjectPage", Assert.Single(app.Regions.Navigations).Target);
            Assert.False(content.ShowConfirmHomeNavDialog);
        }

        [Fact]
        public async Task Info_OpensFromTheHeaderAndItsDeactivateLinkClosesItOnTheDeactivatePage()
        {
            var app = new AppContainer();
            var content = app.Resolve<ContentPageViewModel>();
            var info = app.Resolve<InfoPageViewModel>();

            // The header's info command opens the info dialog, which the content page owns.
            app.Resolve<ImportsHeaderViewModel>().InfoCommand.Execute(null);
            await Until(() => content.ShowInfoDialog);
            // Deactivate must both close the dialog and navigate to the deactivate page.
            info.DeactivateCommand.Execute(null);
            await Until(() => !content.ShowInfoDialog);

            Assert.Equal("DeactivatePage", Assert.Single(app.Regions.Navigations).Target);
        }

        [Fact]
        public async Task Deactivate_MakesTheUserInactiveInTheChosenCompaniesOnly()
        {
            var app = new AppContainer();
            var page = app.Resolve<DeactivatePageViewModel>();
            page.OnNavigatedTo(To("DeactivatePage"));
            // Companies load asynchronously after navigation, so the test waits until all three
            // are listed.
            await Until(() => page.Companies.Count == 3);

            // Companies 10 and 20 are chosen, and 30 is left out.
            page.SelectedCompanies = new ObservableCollection<Company>(page.Companies.Where(company => company.Id != 30));
            page.DeactivateCommand.Execute(null);
            // Company 20 turning inactive is the signal that the deactivation has run.
            await Until(() => !app.Store.IsUserActive(20, 1001));

            Assert.False(app.Store.IsUserActive(10, 1001));
            Assert.True(app.Store.IsUserActive(30, 1001));
            // ListAllAsync then returns only the company where the user is still active.
            Assert.Equal(30, Assert.Single(await app.Client.Companies.ListAllAsync()).Id);
        }

        [Fact]
        public async Task Analytics_EventsCarryTheCompanyAndProjectPickedOnCompanyProjectPage()
        {
            var app = new AppContainer();
            var page = await CompanyPage(app);
            var analytics = app.Resolve<IAnalyticsClient>();

            // Projects[2] is project 101; Projects[0] is the placeholder, which gives events a
            // null ProjectId.
            page.SelectedProject = page.Projects[2];
            await analytics.TrackEventAsync("ux.imports.location.project.location.imported", new ImportAnalyticsProperties { RecordsCount = 3 });
            page.SelectedProject = page.Projects[0];
            await analytics.TrackEventAsync("ux.imports.directory.company.user.imported");

            var events = app.Store.AnalyticsEvents;
            // The three values are put into one long?[] so company, project and record count are
            // compared together.
            Assert.Equal(new long?[] { 10, 101, 3 }, new[] { events[0].CompanyId, events[0].ProjectId, ((ImportAnalyticsProperties)events[0].Property).RecordsCount });
            Assert.Equal(new long?[] { 10, null }, new[] { events[1].CompanyId, events[1].ProjectId });
        }

        /// <summary>
        /// Builds a container whose client is replaced by one over a store made from JSON with a
        /// fixed user 1001 and the given companies. It reuses the existing client's config, so the
        /// company id the pages set still reaches the new client, and only resolutions after the
        /// registration get it.
        /// </summary>
        private static AppContainer Over(string companies)
        {
            var app = new AppContainer();
            var store = VeldalinStore.FromJson("{\"user\":{\"id\":1001,\"login\":\"avery.quinn@example.com\"},\"companies\":" + companies + "}");
            app.Container.RegisterInstance<IVeldalinClient>(new VeldalinClient(app.Client.Config, store));
            return app;
        }

        /// <summary>
        /// A relative URI naming the page, with no navigation service, is enough for the view
        /// models' navigation hooks.
        /// </summary>
        private static NavigationContext To(string page) => new NavigationContext(new Uri(page, UriKind.Relative), null);

        /// <summary>
        /// Loads the company page and selects its first company, waiting for both the company load
        /// and the project load.
        /// </summary>
        private static async Task<CompanyProjectPageViewModel> CompanyPage(AppContainer app)
        {
            var page = app.Resolve<CompanyProjectPageViewModel>();
            page.OnNavigatedTo(To("CompanyProjectPage"));
            await page.LoadingTask.Task;
            page.SelectedCompany = page.Companies[0];
            await page.LoadingTask.Task;
            return page;
        }

        // Navigates to the tool page; a page already shown is refreshed, as the region reuses it.
        private static async Task<ToolPageViewModel> ToolPage(AppContainer app, ToolPageViewModel tools = null)
        {
            // A freshly resolved page is used when none is passed in.
            tools = tools ?? app.Resolve<ToolPageViewModel>();
            tools.OnNavigatedTo(To("ToolPage"));
            // The refresh runs in the background, so the helper waits until IsBusy is false.
            await Until(() => !tools.IsBusy);
            return tools;
        }

        // The tools shown, by their visibility property's name without "ToolVisibility".
        private static string Shown(ToolPageViewModel tools)
        {
            // A property such as CompanyUsersToolVisibility that reads Visible gives
            // "CompanyUsers", and ordinal sorting keeps the joined string stable.
            return string.Join(",", typeof(ToolPageViewModel).GetProperties()
                .Where(property => property.Name.EndsWith("ToolVisibility") && property.GetValue(tools).ToString() == "Visible")
                .Select(property => property.Name.Replace("ToolVisibility", string.Empty))
                .OrderBy(name => name, StringComparer.Ordinal));
        }

        /// <summary>
        /// Polls up to 200 times with 25 ms gaps, about five seconds, then asserts once more so a
        /// condition that never holds fails the test.
        /// </summary>
        private static async Task Until(Func<bool> done)
        {
            for (var i = 0; i < 200 && !done(); i++)
            {
                await Task.Delay(25);
            }

            Assert.True(done());
        }
    }
}
