/*
 * Tests the rows each exporter builds from data seeded through the client, stopping before any
 * file is written. Each test builds its own AppContainer, selects company 10 and one project, and
 * seeds users, vendors or schedule tasks. It then resolves the exporter and runs its population
 * step twice, once at company level and once at project level. The test compares those rows with
 * what it seeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Imports.Services;
using Imports.Services.Exporters;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Xunit;

namespace Imports.Tests
{
    /// <summary>
    /// Existing data and backups (job 15): the rows each exporter makes from the service's data,
    /// up to the save dialog, which needs WPF.
    /// </summary>
    public class ExportJobsTests
    {
        /// <summary>
        /// Looks up _PopulateModelsAsync among the non-public instance methods and invokes it with
        /// isProjectLevel and false. If no method of that name exists, GetMethod returns null and
        /// Invoke throws, so the test fails before any assertion.
        /// </summary>
        private static async Task<IList<T>> _RowsAsync<T>(ExportService<T> exporter, bool isProjectLevel) where T : BaseImportModel, new()
        {
            var populate = typeof(ExportService<T>).GetMethod("_PopulateModelsAsync", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invoke returns object, so the result is cast to the task type before it is awaited;
            // the cast holds only while the method returns Task<IList<T>>.
            return await (Task<IList<T>>)populate.Invoke(exporter, new object[] { isProjectLevel, false });
        }

        [Fact]
        public async Task UserExport_ListsTheCompanysUsersOrTheProjectsWithTheirWorkClassification()
        {
            var app = new AppContainer();
            // The seeding calls below pass the same company and project ids as this selection.
            await app.SelectAsync(10, 101);
            await app.Client.Users.SyncAsync(10, new CompanyUserSyncBody
            {
                Updates = new[]
                {
                    new CompanyUserSyncBodyUpdate { EmailAddress = "ana@example.com", FirstName = "Ana", LastName = "Ruiz", WorkClassificationId = 802 },
                    new CompanyUserSyncBodyUpdate { EmailAddress = "bo@example.com", FirstName = "Bo", LastName = "Li" },
                }
            });
            var ana = (await app.Client.Users.ListAllCompanyUsersAsync(10)).Single(user => user.EmailAddress == "ana@example.com");
            // Only the first user joins the project, so the project-level export has exactly one
            // row, which the later Single calls check.
            await app.Client.Users.AddCompanyUserToProject(ana.Id.Value, 101, new ProjectContactAddBody { User = new ProjectContactAddBodyUser() });
            var exporter = app.Resolve<UserExportService>();

            var companyRows = await _RowsAsync(exporter, false);
            var projectRows = await _RowsAsync(exporter, true);

            // The company rows come in no promised order, so the e-mails are sorted before they
            // are compared with the already sorted expected list.
            Assert.Equal(new[] { "ana@example.com", "bo@example.com" }, companyRows.Select(row => row.EmailAddress).OrderBy(email => email));
            // The project row holds the work classification's name, not the id the sync set.
            Assert.Equal("Electrician", projectRows.Single().WorkClassification);
            Assert.Equal("Ruiz", projectRows.Single().LastName);
        }

        [Fact]
        public async Task VendorExport_ListsTheCompanysVendorsOrThoseInTheProject()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            await app.Client.Vendors.SyncCompanyVendorsAsync(new CompanyVendorSyncBody
            {
                CompanyId = 10,
                Updates = new[]
                {
                    new CompanyVendorSyncBodyUpdate { Name = "Acme Steel", City = "Oakland", IsUnionMember = true },
                    new CompanyVendorSyncBodyUpdate { Name = "Blue Glass" },
                }
            });
            var acme = (await app.Client.Vendors.ListAllAsync(10)).Single(vendor => vendor.Name == "Acme Steel");
            // Only the first vendor joins the project, which leaves two company rows and one
            // project row.
            await app.Client.Vendors.AddToProject(10, acme.Id, 101);
            var exporter = app.Resolve<VendorExportService>();

            var companyRows = await _RowsAsync(exporter, false);
            var projectRow = (await _RowsAsync(exporter, true)).Single();

            Assert.Equal(2, companyRows.Count);
            // The union flag, set to true, exports as the text yes, and the id exports as the
            // vendor id in string form.
            Assert.Equal(("Acme Steel", "Oakland", "yes", acme.Id.ToString()), (projectRow.Name, projectRow.City, projectRow.UnionMember, projectRow.Id));
        }

        [Fact]
        public async Task ScheduleExport_ListsTheTasksWithParentsResourcesAndProjectTimes()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 102);
            var crane = (await app.Client.ScheduleResources.CreateScheduleResourceAsync(102, new ScheduleResourceBody { Name = "Crane" })).ResponseObject;
            // The parent task is synced on its own first, because the milestone's ParentId needs
            // the server id this call returns.
            var phase = (await app.Client.ScheduleTasks.SyncProjectScheduleTaskAsync(102, new List<ScheduleTaskSyncBody>
            {
                new ScheduleTaskSyncBody { Name = "Phase 1", Start = new DateTimeOffset(2024, 1, 8, 13, 0, 0, TimeSpan.Zero), Finish = new DateTimeOffset(2024, 1, 19, 22, 0, 0, TimeSpan.Zero) },
            })).ResponseObject.Tasks.Single();
            await app.Client.ScheduleTasks.SyncProjectScheduleTaskAsync(102, new List<ScheduleTaskSyncBody>
            {
                new ScheduleTaskSyncBody { Name = "Handover", ParentId = phase.Id, Milestone = true, Start = new DateTimeOffset(2024, 1, 19, 22, 0, 0, TimeSpan.Zero), ResourceIds = new[] { crane.Id } },
            });

            var rows = await _RowsAsync(app.Resolve<ScheduleExportService>(), true);

            var parentRow = rows.Single(row => row.TaskName == "Phase 1");
            var milestoneRow = rows.Single(row => row.TaskName == "Handover");
            // The start went in as 13:00 UTC and the row shows it at a -05:00 offset: 13:00 minus
            // 5 hours gives 08:00.
            Assert.Equal("01/08/2024 08:00 -05:00", parentRow.StartDatetime);
            // The milestone was synced with a start but no finish, and its finish exports as an
            // empty string; its parent and resource appear by name, not by id.
            Assert.Equal(("Milestone", "Phase 1", "Crane", string.Empty), (milestoneRow.TaskType, milestoneRow.ParentName, milestoneRow.Resources, milestoneRow.FinishDatetime));
        }
    }
}
