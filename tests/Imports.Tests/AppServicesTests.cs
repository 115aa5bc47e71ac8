/*
 * Tests the services that the app's container resolves. It covers tool access levels read for a
 * company and project, developer settings that are saved and then picked up by the login and the
 * API client, ToolAccess parsing and ordering, the support links, and queue consumers that keep
 * going after a failing item. Each test builds its own AppContainer and resolves what it needs
 * from it; the developer-options test also writes a user.config file under the local application
 * data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Services;
using Xunit;

namespace Imports.Tests
{
    /// <summary>
    /// The program's own services as App registers them: tool access read from the API's
    /// permissions (job 13) and the rules below it.
    /// </summary>
    public class AppServicesTests
    {
        [Fact]
        public async Task ToolService_ReadsEachToolsAccessLevelFromThePermissions()
        {
            var app = new AppContainer();
            var toolService = app.Resolve<IToolService>();

            // Company 10 with project 102 yields one level of each kind, so a single refresh is
            // checked against Admin, Standard, ReadOnly and None at once.
            await toolService.RefreshCompanyAndProjectToolAccessAsync(10, 102);

            // Assert.Same compares references, so each level is expected to be a shared instance,
            // the same one that ToolAccess.Parse hands back.
            Assert.Same(ToolAccess.Admin, toolService.CompanyAdminToolAccess);
            Assert.Same(ToolAccess.Admin, toolService.ProjectAdminToolAccess);
            Assert.Same(ToolAccess.Standard, toolService.ProjectDirectoryToolAccess);
            Assert.Same(ToolAccess.ReadOnly, toolService.ProjectPunchToolAccess);
            Assert.Same(ToolAccess.None, toolService.ProjectScheduleToolAccess);

            // A company-only refresh for company 30 is expected to reset the project levels as
            // well: ProjectDirectoryToolAccess drops from Standard to None although no project is
            // named.
            await toolService.RefreshCompanyToolAccessAsync(30);

            Assert.Same(ToolAccess.None, toolService.CompanyAdminToolAccess);
            Assert.Same(ToolAccess.None, toolService.ProjectDirectoryToolAccess);
        }

        [Fact]
        public void DeveloperOptions_SavedToTheUserConfigFileAndSentToTheLogin()
        {
            var app = new AppContainer();
            var login = app.Resolve<ViewModels.LoginViewModel>();
            var developerOptions = app.Resolve<ViewModels.DeveloperOptionsWindowViewModel>();

            // Only the API host changes, so its URI keeps the default scheme and port, while the
            // OAuth host and port both change and the authorize URL must show both.
            developerOptions.VeldalinApiConfiguration.Host = "localhost";
            developerOptions.VeldalinOAuthConfiguration.Host = "localhost";
            developerOptions.VeldalinOAuthConfiguration.Port = 8443;
            // The save command takes a null parameter; the file checked next sits in the per-user
            // folder under local application data.
            developerOptions.SaveDeveloperSettingsCommand.Execute(null);

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfoHelper.Company, AppInfoHelper.DataFolderName, "user.config");
            Assert.Contains("localhost", File.ReadAllText(file));
            // Reload rereads the saved settings, so the next two asserts check what was written to
            // the file rather than values held in memory.
            Settings.DeveloperOptions.Default.Reload();
            Assert.Equal("localhost", Settings.DeveloperOptions.Default.VeldalinApiHost);
            Assert.Equal(8443, Settings.DeveloperOptions.Default.VeldalinOAuthPort);
            // GetLeftPart(UriPartial.Path) drops the query string, leaving the scheme, host, port
            // 8443 and path to compare.
            Assert.Equal("https://localhost:8443/oauth/authorize", login.AuthorizeUrl.GetLeftPart(UriPartial.Path));
            Assert.Equal(new Uri("https://localhost/"), app.Client.Config.VeldalinApiUri);
        }

        [Fact]
        public void ToolAccess_ParsesKnownLevelsInOrderAndRefusesOthers()
        {
            // Parsing ignores case: ADMIN, admin and standard all map to known levels.
            Assert.Same(ToolAccess.Admin, ToolAccess.Parse("ADMIN"));
            // The comparison operators order the levels as None < ReadOnly < Standard < Admin as
            // far as these checks go, and a level is not less than itself.
            Assert.True(ToolAccess.Parse("standard") < ToolAccess.Admin);
            Assert.True(ToolAccess.None < ToolAccess.Parse("read_only"));
            Assert.False(ToolAccess.Parse("admin") < ToolAccess.Admin);
            // An unknown name and null both give null rather than throwing.
            Assert.Null(ToolAccess.Parse("owner"));
            Assert.Null(ToolAccess.Parse(null));
        }

        [Fact]
        public void SupportLinks_TermsOfServiceOpensItsOwnPageNotThePrivacyPolicy()
        {
            // InfoPage's two buttons open these links.
            Assert.NotEqual(SupportLinkHelper.GetPrivacyPolicyLink(), SupportLinkHelper.GetTermsOfServiceLink());
        }

        [Fact]
        public async Task CreateConsumers_ReportsAFailingItemAndGoesOnWithTheOthers()
        {
            var queue = new Nito.AsyncEx.AsyncProducerConsumerQueue<int>();
            var done = new List<int>();

            // Items 1 to 4 are queued below and item 2 throws; the last argument, 1, is passed
            // along with the handler.
            var consumers = queue.CreateConsumers(async item =>
            {
                // Yielding first makes the throw happen after an await, so it faults the handler's
                // task instead of being raised while the consumer calls it.
                await Task.Yield();
                if (item == 2)
                {
                    throw new InvalidOperationException("refused");
                }

                // The lock guards the list in case handlers run on more than one thread.
                lock (done)
                {
                    done.Add(item);
                }
            }, 1);
            foreach (var item in Enumerable.Range(1, 4))
            {
                await queue.EnqueueAsync(item);
            }

            // Completing the queue lets the consumers drain it and stop; without this,
            // Task.WhenAll below would never finish.
            queue.CompleteAdding();
            await Task.WhenAll(consumers);

            // Items 3 and 4 follow the failed item 2, and WhenAll did not throw, so the failure
            // neither stopped the consumer nor faulted its task.
            Assert.Equal(new[] { 1, 3, 4 }, done);
        }
    }
}
