/*
 * Runs each project-level field import from file to server, the way the wizard would. A CSV or
 * xlsx file is written, read into a holder, and checked by the matching validation service.
 * _Approve then strips the warnings, and the valid rows go to the upload service. Each test reads
 * back the client or the store to see what was created and how the records link. In the tests that
 * upload warned rows, _Approve runs before AppContainer.ValidRecords takes the rows.
 */
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Imports.Helpers;
using Imports.Models;
using Imports.Services.Uploaders;
using Imports.Services.Validators;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Xunit;
using static Imports.Tests.ImportRulesHelper;

namespace Imports.Tests
{
    /// <summary>
    /// The project-level field imports (jobs 30-33) as the wizard joins them: a CSV or xlsx read by
    /// ImportsHolderHelper, checked by the type's validation service against the API stand-in,
    /// warnings approved as ValidationsPage does, and the rows UploadPage hands on uploaded.
    /// </summary>
    public class FieldImportTests
    {
        /// <summary>
        /// One e-mail fills all three people columns a punch row needs, so a row fails on those
        /// columns only where a test writes a different value.
        /// </summary>
        private const string _STAFF = "Punch Item Manager=pm@example.com;Created By=pm@example.com;Final Approver=pm@example.com";

        /// <summary>
        /// Writes the CSV text to import.csv through AppContainer and validates it as a file, so
        /// CSV and xlsx input take the same path from here.
        /// </summary>
        private static Task<T> _ValidateAsync<T>(AppContainer app, ImportType type, string csv) where T : IImportsHolder
        {
            return _ValidateFileAsync<T>(app, type, AppContainer.WriteFile("import.csv", csv));
        }

        private static async Task<T> _ValidateFileAsync<T>(AppContainer app, ImportType type, string path) where T : IImportsHolder
        {
            // The holder is built with the flag true and the Add action; the cast to T throws if
            // the import type produces a different holder than the caller named.
            var holder = (T)ImportsHolderHelper.CreateImportsHolder(type, path, true, ImportConstants.ImportAction.Add);
            // Only these four holder types have a validation step here; any other holder comes
            // back exactly as it was read.
            switch (holder)
            {
                case LocationImportsHolder locations: await app.Resolve<LocationValidationService>().ValidateAsync(locations); break;
                case SubmittalImportsHolder submittals: await app.Resolve<SubmittalValidationService>().ValidateAsync(submittals); break;
                case PunchImportsHolder punch: await app.Resolve<PunchValidationService>().ValidateAsync(punch); break;
                case ContactImportsHolder contacts: await app.Resolve<ContactValidationService>().ValidateAsync(contacts); break;
            }

            return holder;
        }

        /// <summary>
        /// Writes the rows to an xlsx file as Excel saves one: blank cells are left out, so a row
        /// that ends early reads its last columns as null.
        /// </summary>
        private static async Task<string> _WriteXlsxAsync<T>(params string[] rows) where T : BaseImportModel, new()
        {
            var path = await XlsxAsync<T>(rows);
            using (var document = SpreadsheetDocument.Open(path, true))
            {
                // ToList collects every empty cell before any is removed. The edited document is
                // saved when the using block disposes it, so the path returned afterwards holds
                // the trimmed file.
                document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Where(cell => cell.InnerText == "").ToList().ForEach(cell => cell.Remove());
            }

            return path;
        }

        /// <summary>
        /// Acts like a user who approves every warning. Each ResolvableWarning is removed from
        /// every row, and every other message stays. Rows with errors still carry those errors
        /// afterwards.
        /// </summary>
        private static void _Approve(IImportsHolder holder)
        {
            foreach (var row in holder.ImportsCollection)
            {
                // Each row gets a new filtered list instead of having items removed from the list
                // being walked.
                row.ErrorMessages = row.ErrorMessages.Where(message => !(message is ResolvableWarning)).ToList();
            }
        }

        /// <summary>
        /// Syncs a company-10 user whose last name is the e-mail, then adds that user to project
        /// 101 with the given permission template. The method returns the user's server id, which
        /// the punch tests compare with the ids that validation resolves.
        /// </summary>
        private static async Task<long> _AddProjectUserAsync(AppContainer app, string email, long templateId)
        {
            var synced = await app.Client.Users.SyncAsync(10, new CompanyUserSyncBody { Updates = new[] { new CompanyUserSyncBodyUpdate { EmailAddress = email, LastName = email } } });
            var id = synced.ResponseObject.Entities.Single().Id.Value;
            await app.Client.Users.AddCompanyUserToProject(id, 101, new ProjectContactAddBody { User = new ProjectContactAddBodyUser { PermissionTemplateId = templateId } });
            return id;
        }

        private static Task<IVeldalinResponse<Location>> _CreateLocationAsync(AppContainer app, string name)
        {
            // Creates a project-101 location from a node name alone; the response object carries
            // the new location and its id.
            return app.Client.Locations.CreateAsync(101, new LocationCreateBody { Location = new LocationCreateBodyLocation { NodeName = name } });
        }

        [Fact]
        public async Task Locations_JoinTiersMatchExistingOnesAndCreateMissingParentsFirst()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Site exists before the import, so rows naming it must match it instead of adding a
            // second Site.
            var site = (await _CreateLocationAsync(app, "Site")).ResponseObject;

            // Four rows: a three-tier path under the existing Site, a lower-case site that should
            // match it, and the same two-tier Yard path twice.
            var holder = await _ValidateAsync<LocationImportsHolder>(app, ImportType.Locations, Csv<ImportLocationModel>(
                "Tier 1=Site;Tier 2=North;Tier 3=Room 1", "Tier 1=site", "Tier 1=Yard;Tier 2=Gate", "Tier 1=Yard;Tier 2=Gate"));
            // Rows that already have a ServerId matched an existing location and are left out of
            // the upload.
            var rows = AppContainer.ValidRecords<ImportLocationModel>(holder).Where(row => !row.ServerId.HasValue).ToList();
            var result = await app.Resolve<LocationUploadService>().UploadProjectImportAsync(rows, app.State.Project, new ProgressPayload(0, rows.Count));

            // Matching ignores case: the lower-case row takes the existing Site's id.
            Assert.Equal(site.Id, holder.Imports.Single(row => row.FullLocation == "site").ServerId);
            // Four successes are North, Room 1, Gate and Yard. Yard has no row of its own in the
            // file and is added as Gate's missing parent. The duplicate Yard>Gate row is dropped,
            // and Site is not sent because it matched.
            Assert.Equal((4, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var locations = await app.Client.Locations.ListAllAsync(101);
            // Locations are stored under full paths with the tiers joined by >.
            Assert.Equal(new[] { "Site", "Site>North", "Site>North>Room 1", "Yard", "Yard>Gate" }, locations.Select(location => location.Name).OrderBy(name => name));
            // North's parent is the pre-existing Site, so the upload links new children to matched
            // server locations as well as to locations it creates.
            Assert.Equal(site.Id, locations.Single(location => location.Name == "Site>North").ParentId);
        }

        [Fact]
        public async Task Locations_ReuseANameTakenMeanwhile_AndAFailedParentTakesItsChildrenWithIt()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            await _CreateLocationAsync(app, "Site");
            // Validation runs before Yard is created, so Yard still counts as new and is part of
            // the upload rows.
            var holder = await _ValidateAsync<LocationImportsHolder>(app, ImportType.Locations, Csv<ImportLocationModel>(
                "Tier 1=Yard;Tier 2=Gate", "Tier 1=Site;Tier 2=Dock;Tier 3=Bay;Tier 4=Slot"));
            var rows = AppContainer.ValidRecords<ImportLocationModel>(holder).Where(row => !row.ServerId.HasValue).ToList();

            // Before the upload someone else creates Yard, and Dock's parent goes missing.
            var yard = (await _CreateLocationAsync(app, "Yard")).ResponseObject;
            // Giving Dock a ParentId of -1 makes Dock fail at upload. Bay and Slot below it are
            // not sent and get the parent-invalid message.
            rows.Single(row => row.Location == "Dock").ParentId = -1;
            // Without a progress payload of the caller's the upload still ends.
            var upload = app.Resolve<LocationUploadService>().UploadProjectImportAsync(rows, app.State.Project, null);
            // WhenAny returns the delay task if the upload has not ended within ten seconds, and
            // Assert.Same then fails; a hang shows up as a failed test, not as a stuck run.
            Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(10000)));
            var result = await upload;

            // The two successes are Yard, which reuses the location created meanwhile instead of
            // adding a second one, and Gate under it.
            Assert.Equal(2, result.SuccessfulRowCount);
            Assert.Equal(new[] { "Bay", "Dock", "Slot" }, result.Errors.Select(row => row.Location).OrderBy(name => name));
            // Only Dock's children are checked for the parent-invalid upload message; Dock's own
            // message is left unchecked.
            Assert.All(result.Errors.Where(row => row.Location != "Dock"),
                row => Assert.Equal(Imports.Properties.Resources.ErrorMessageParentLocationInvalid, row.ErrorMessages.OfType<UploadErrorMessage>().Single().Message));
            var locations = await app.Client.Locations.ListAllAsync(101);
            Assert.Equal(new[] { "Site", "Yard", "Yard>Gate" }, locations.Select(location => location.Name).OrderBy(name => name));
            Assert.Equal(yard.Id, locations.Single(location => location.Name == "Yard>Gate").ParentId);
        }

        [Fact]
        public async Task Submittals_WarnOfNewPackages_CreateEachOnce_AndSendMatchedIdsAndIsoDates()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // P0 exists already, so only P1 is new, and both rows naming P1 get the
            // create-packages warning.
            var old = (await app.Client.SubmittalPackages.CreateAsync(101, new SubmittalPackageBodyPackage { Number = "P0", Title = "Old" })).ResponseObject;

            var holder = await _ValidateAsync<SubmittalImportsHolder>(app, ImportType.Submittals, Csv<ImportSubmittalModel>(
                "Submittal Number=S1;Submittal Title=Rebar;Submittal Manager=jordan.ellis@example.com;Package Number=P1;Package Title=Concrete;Package Spec Section Number=03 30 00;Package Spec Section Description=Cast;" +
                "Submittal Status=open;Submittal Type=Shop Drawing;Responsible Contractor Name=Coastal Steel Erectors;Issue Date=3/7/2024;Spec Section Area=Structural;Submittal Spec Section Description=Steel",
                "Submittal Number=S2;Submittal Title=Forms;Submittal Manager=avery.quinn@example.com;Package Number=P1;Package Title=Concrete",
                "Submittal Number=S3;Submittal Title=Ties;Submittal Manager=avery.quinn@example.com;Package Number=P0;Package Title=Old;Submittal Type=Memo"));

            Assert.Equal(new[] { "W Package Number:WarningMessagesCreatePackages" }, Found(holder.Imports[0]));
            Assert.Equal(new[] { "W Package Number:WarningMessagesCreatePackages" }, Found(holder.Imports[1]));
            // The third row's type is not a known submittal type, so it errors and stays out of
            // the upload; its package number is still matched to P0's id on the next line.
            Assert.Equal(new[] { "Submittal Type:ErrorMessageSubmittalTypeMustExist" }, Found(holder.Imports[2]));
            Assert.Equal(old.ServerId, holder.Imports[2].PackageId);
            _Approve(holder);
            var rows = AppContainer.ValidRecords<ImportSubmittalModel>(holder);
            // The submittal upload takes the company id as well as the project.
            var result = await app.Resolve<SubmittalUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, new ProgressPayload(0, rows.Count));

            Assert.Equal((2, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var packages = (await app.Client.SubmittalPackages.ListAsync(101)).ResponseObject;
            var created = packages.Single(package => package.Number == "P1");
            // Two packages in all show that P1 was created once, although two rows named it.
            Assert.Equal((2, 1401L), (packages.Count, created.SpecSectionId));
            var submittals = app.Store.GetSubmittals(101).OrderBy(submittal => submittal.Number).ToList();
            // Both new submittals point at the created package's server id.
            Assert.Equal(new[] { created.ServerId, created.ServerId }, submittals.Select(submittal => submittal.SubmittalPackageId.Value));
            var s1 = submittals[0];
            // The month/day/year issue date is sent in ISO year-month-day form, and the manager,
            // status, contractor and spec section arrive as ids.
            Assert.Equal(("Rebar", 1002L, 1202L, "Shop Drawing", 1301L, 1402L, "2024-03-07"),
                (s1.Title, s1.SubmittalManagerId.Value, s1.StatusId.Value, s1.Type, s1.ResponsibleContractorId.Value, s1.SpecificationSectionId.Value, s1.IssueDate));
        }

        [Fact]
        public async Task Punch_ResolvesPickerPeopleAndLists_CreatesNewLocations_AndAddsCommentsAfterTheItem()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // The two people get different permission templates. Only the first person's e-mail is
            // accepted as Punch Item Manager below, and the second person's e-mail is refused
            // there.
            var manager = await _AddProjectUserAsync(app, "pm@example.com", 5001);
            var assignee = await _AddProjectUserAsync(app, "sub@example.com", 5003);
            var code = (await app.Client.CostCodes.SyncProjectCostCodesAsync(101, new ProjectCostCodeSyncBody { Updates = new[] { new ProjectCostCodeSyncBodyUpdate { Code = "01", Name = "General" } } })).ResponseObject.Entities.Single();
            // An existing item at position 1 makes the first row's number 1 draw the
            // existing-number warning; that is only a warning, not an error.
            await app.Client.PunchItems.CreateFromImportAsync(101, new PunchItemCreateBody { Name = "Old", Position = "1" });

            var holder = await _ValidateAsync<PunchImportsHolder>(app, ImportType.Punch, Csv<ImportPunchModel>(
                $"Item Name=Leak;Punch Item Number=1;{_STAFF};Assigned To=sub@example.com;Location=Site>North;Trade=concrete;Cost Code=01;Punch Item Type=Damage;Due Date=3/7/2024;Comments=Check the seal",
                $"Item Name=Crack;Punch Item Number=2;{_STAFF};Assigned To=sub@example.com|nobody@example.com",
                $"Item Name=Chip;Punch Item Number=3;Punch Item Manager=sub@example.com;Created By=pm@example.com;Final Approver=pm@example.com"));

            var leak = holder.Imports[0];
            // Neither Site nor Site>North exists, so each tier of the path gets its own
            // new-location warning.
            Assert.Equal(new[] { "W Location Site>North:WarningMessageNewLocation", "W Location Site:WarningMessageNewLocation", "W Punch Item Number:WarningMessageExistingPunchItemNumber" }, Found(leak));
            Assert.Equal((1601L, 1501L, code.Id.Value, manager, manager, manager, assignee),
                (leak.TradeId.Value, leak.PunchItemTypeId.Value, leak.CostCodeId.Value, leak.PunchItemManagerId.Value, leak.CreatedById.Value, leak.FinalApproverId.Value, leak.AssigneeIds.Single().Value));
            // The assignee text is split on |, and only the unknown e-mail is reported while the
            // known one still resolves.
            Assert.Equal(new[] { "nobody@example.com:ErrorMessageInvalidAssignee" }, Found(holder.Imports[1]));
            Assert.Equal(new[] { "Punch Item Manager:ErrorMessageInvalidPunchItemManager" }, Found(holder.Imports[2]));
            _Approve(holder);
            var rows = AppContainer.ValidRecords<ImportPunchModel>(holder);
            var result = await app.Resolve<PunchUploadService>().UploadProjectImportAsync(rows, app.State.Project, new ProgressPayload(0, rows.Count));

            // Only the first row uploads; the other two keep their errors after approval and are
            // left out by ValidRecords.
            Assert.Equal((1, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var items = await app.Client.PunchItems.ListAllAsync(101);
            // The new item keeps position 1 beside the old item, because the repeated number was
            // only a warning.
            Assert.Equal(new[] { "Old 1", "Leak 1" }, items.Select(item => $"{item.Name} {item.Position}"));
            // The comment is looked up by the id the upload wrote back onto the row, so comments
            // are added only once the item exists.
            Assert.Equal("Check the seal", app.Store.GetPunchItemComments(leak.Id.Value).Single().Body);
            var locations = await app.Client.Locations.ListAllAsync(101);
            // The location created during the upload is written back onto the row as LocationId.
            Assert.Equal(locations.Single(location => location.Name == "Site>North").Id, leak.LocationId);
            // Only Site and Site>North exist afterwards, each created once.
            Assert.Equal(2, locations.Count);
        }

        [Fact]
        public async Task Punch_FromXlsx_RowsWithoutALocationPass_AndEveryRowNamingAnInvalidNewLocationGetsItsError()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            await _AddProjectUserAsync(app, "pm@example.com", 5001);
            // Site exists before the import.
            await _CreateLocationAsync(app, "Site");

            var holder = await _ValidateFileAsync<PunchImportsHolder>(app, ImportType.Punch, await _WriteXlsxAsync<ImportPunchModel>(
                $"Item Name=Chip;Punch Item Number=1;{_STAFF}",
                $"Item Name=Crack;Punch Item Number=2;{_STAFF};Location=Site>>Room",
                $"Item Name=Dent;Punch Item Number=3;{_STAFF};Location=Site>>Room",
                $"Item Name=Leak;Punch Item Number=4;{_STAFF};Location=Yard"));

            // The first row has no location cell in the xlsx file, so Location reads as null. A
            // null location raises no message at all.
            Assert.Null(holder.Imports[0].Location);
            Assert.Empty(Found(holder.Imports[0]));
            // Site>>Room has an empty middle tier and breaks the filled-from-left rule. The second
            // row naming the same path gets the same error, not only the first.
            Assert.Equal(new[] { "Location:ErrorMessagesMustBeFilledFullyFromLeft" }, Found(holder.Imports[1]));
            Assert.Equal(new[] { "Location:ErrorMessagesMustBeFilledFullyFromLeft" }, Found(holder.Imports[2]));
            _Approve(holder);
            var rows = AppContainer.ValidRecords<ImportPunchModel>(holder);
            var result = await app.Resolve<PunchUploadService>().UploadProjectImportAsync(rows, app.State.Project, new ProgressPayload(0, rows.Count));

            // Two items upload: the one without a location, and the one at Yard, which is created
            // for it. No Room location is created for the two failed rows.
            Assert.Equal((2, 0), (result.SuccessfulRowCount, result.Errors.Count));
            Assert.Equal(new[] { "Chip", "Leak" }, (await app.Client.PunchItems.ListAllAsync(101)).Select(item => item.Name).OrderBy(name => name));
            Assert.Equal(new[] { "Site", "Yard" }, (await app.Client.Locations.ListAllAsync(101)).Select(location => location.Name).OrderBy(name => name));
        }

        [Fact]
        public async Task Contacts_CreatePeopleWithClassificationsAndEmployeeIds_RefuseDuplicates_AndNeedDirectoryAdmin()
        {
            // The same CSV is validated twice: first to create both people, then again to hit the
            // duplicate-person check.
            var csv = Csv<ImportContactModel>("First Name=Ann;Last Name=Lee;Is Employee=yes;Employee Id=E1;Work Classification=electrician", "First Name=Bob;Last Name=Ray;Is Employee=no");
            var app = new AppContainer();
            await app.SelectAsync(10, 101);

            var holder = await _ValidateAsync<ContactImportsHolder>(app, ImportType.Contacts, csv);
            var rows = AppContainer.ValidRecords<ImportContactModel>(holder);
            var result = await app.Resolve<ContactUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, new ProgressPayload(0, rows.Count));

            Assert.Equal((2, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var people = await app.Client.People.ListAllProjectPeopleAsync(101);
            // In each sorted string, an empty employee id or classification still leaves its
            // separating space, which gives the double space and the trailing space in the second
            // entry. The lower-case classification name resolves to an id.
            Assert.Equal(new[] { "Ann Lee E1 True 802", "Bob Ray  False " }, people.Select(p => $"{p.FirstName} {p.LastName} {p.EmployeeId} {p.IsEmployee} {p.WorkClassificationId}").OrderBy(p => p));

            var again = await _ValidateAsync<ContactImportsHolder>(app, ImportType.Contacts, csv);
            // After the upload both rows match existing people, so each gets the duplicate-person
            // error.
            Assert.All(again.Imports, row => Assert.Equal(new[] { "First Name:ErrorMessageDuplicatePerson" }, Found(row)));

            // Bayview Library's directory access is only standard: nothing is sent.
            await app.SelectAsync(10, 102);
            // The rows validated for project 101 are reused. Zero successes and zero errors mean
            // the rows are skipped, not reported as failed.
            var denied = await app.Resolve<ContactUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, new ProgressPayload(0, rows.Count));
            Assert.Equal((0, 0), (denied.SuccessfulRowCount, denied.Errors.Count));
            Assert.Empty(await app.Client.People.ListAllProjectPeopleAsync(102));
        }

        [Fact]
        public async Task Contacts_FromXlsx_ARowEndingAfterTheNamesIsCreatedAsNoEmployee()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);

            var holder = await _ValidateFileAsync<ContactImportsHolder>(app, ImportType.Contacts, await _WriteXlsxAsync<ImportContactModel>("First Name=Cal;Last Name=Day"));
            var rows = AppContainer.ValidRecords<ImportContactModel>(holder);
            var result = await app.Resolve<ContactUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, new ProgressPayload(0, rows.Count));

            // A missing Is Employee cell leaves IsEmployeeOf null, and the person is still created
            // with IsEmployee false.
            Assert.Null(rows.Single().IsEmployeeOf);
            Assert.Equal((1, 0), (result.SuccessfulRowCount, result.Errors.Count));
            Assert.Equal("Cal Day False", (await app.Client.People.ListAllProjectPeopleAsync(101)).Select(p => $"{p.FirstName} {p.LastName} {p.IsEmployee}").Single());
        }
    }
}
