/*
 * Drives users and vendors imports from a written CSV or XLSX file through the matching validation
 * service, ValidationsPage's resolve step and the matching upload service. The results are then
 * read back through the container's API client to check what was created or updated. _ReadAsync
 * has to run before _Resolve, because _ReadAsync attaches the validated holder to the navigation
 * parameter that _Resolve hands to ValidationsPage. The tests cover company and project levels,
 * Add and Update actions, matches in another case, a rejected warning, a refused row and its
 * retry, and missing directory rights.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Services;
using Imports.Services.Uploaders;
using Imports.Services.Validators;
using Imports.ViewModels;
using Prism.Regions;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Extensions;
using Xunit;
using static Imports.Tests.ImportRulesHelper;

namespace Imports.Tests
{
    /// <summary>
    /// Users and vendors imports (jobs 22-25) from a file through the holder, the validation
    /// service, ValidationsPage's resolve step and the uploader, to what the stand-in holds.
    /// </summary>
    public class DirectoryImportTests
    {
        /// <summary>
        /// The first user row's name and email pairs; tests append further Header=value pairs after
        /// a semicolon.
        /// </summary>
        private const string _ANN = "First Name=Ann;Last Name=Lee;Email Address=ann@x.com";

        // Reads the file into its holder and validates it, as SelectTemplatePage does.
        private static async Task<IImportsHolder> _ReadAsync(AppContainer app, NavigationParameter param, string path)
        {
            // The holder type follows the import type, level and action carried by the parameter.
            var holder = ImportsHolderHelper.CreateImportsHolder(param.ImportType, path, param.IsProjectLevel, param.ImportAction);
            // Users and vendors holders each go to their own validation service; any other holder
            // type throws InvalidCastException at the cast.
            await (holder is UserImportsHolder users
                ? app.Resolve<UserValidationService>().ValidateAsync(users)
                : app.Resolve<VendorValidationService>().ValidateAsync((VendorImportsHolder)holder));
            // The holder is attached only after validation, so ValidationsPage sees rows that
            // already carry their messages.
            param.ImportsHolder = holder;
            return holder;
        }

        // ValidationsPage's resolve step, answering every warning type the same way.
        private static ValidationsPageViewModel _Resolve(AppContainer app, NavigationParameter param, bool approve)
        {
            var page = app.Resolve<ValidationsPageViewModel>();
            page.OnNavigatedTo(new NavigationContext(new Uri("ValidationsPage", UriKind.Relative), new NavigationParameters { { "NavigationParam", param } }));
            // Each command answers the current warning; the loop ends only when a command moves
            // the page off step 1, so a command that never does so would make it spin forever.
            while (page.StepNumber == 1)
            {
                (approve ? page.ApproveResolveItemCommand : page.RejectResolveItemCommand).Execute(null);
            }

            // Returned so that callers can check which step it stopped on.
            return page;
        }

        [Fact]
        public async Task CompanyUsers_AddFromCsv_CreatesTheUsersTheirNewCompanyAndTemplates()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);
            var param = new NavigationParameter(false, ImportType.Users, ImportConstants.ImportAction.Add);
            // The first row names a new company and templates; the second sets the employee fields
            // and has an upper-case email.
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("users.csv", Csv<ImportUserModel>(
                _ANN + ";Permission Template=project manager;Company=Acme Glazing;Work Classification=Carpenter;Company Permission Template=Company Admin;Country=US;State=CA",
                "First Name=Bo;Last Name=Li;Email Address=BO@x.com;Is Employee=yes;Employee Id=E7")));
            // At validation, only the first row's new company raises a warning.
            Assert.Equal(new[] { "W Company:WarningMessagesCreateCompanies" }, Found(holder.ImportsCollection[0]));

            _Resolve(app, param, true);
            var rows = AppContainer.ValidRecords<ImportUserModel>(holder);
            var progress = new ProgressPayload(0, rows.Count);
            // The upload is called directly with this progress object so its final value can be
            // checked.
            ISyncResult result = await app.Resolve<UserUploadService>().UploadCompanyImportAsync(rows, 10, progress);

            // Approving the last warning navigated to UploadPage.
            Assert.Equal("UploadPage", app.Regions.Navigations.Last().Target);
            // Two successes, no errors, and progress reaching 2 for the two rows.
            Assert.Equal((2, 0, 2d), (result.SuccessfulRowCount, result.Errors.Count, progress.CurrentProgress));
            var users = (await app.Client.Users.ListAllCompanyUsersAsync(10)).OrderBy(user => user.EmailAddress).ToList();
            // The lower-case template name in the file matched the stored Project Manager
            // template, and the new company became the user's vendor.
            Assert.Equal(("ann@x.com", "Acme Glazing", "Project Manager", "Company Admin", 801L, "CA"),
                (users[0].EmailAddress, users[0].Vendor?.Name, users[0].PermissionTemplate?.Name, users[0].CompanyPermissionTemplate?.Name, users[0].WorkClassificationId, users[0].StateCode));
            // The email comes back in lower case, Is Employee yes becomes true, and no vendor is
            // set because the row names no company.
            Assert.Equal(("bo@x.com", true, "E7", null), (users[1].EmailAddress, users[1].IsEmployee, users[1].EmployeeId, users[1].Vendor));
            Assert.True(await app.TrackedAsync("ux.imports.directory.company.user.uploaded"));
        }

        [Fact]
        public async Task ProjectUsers_UpdateFromXlsx_AddsNewUsersAndTheirCompanyAndReassignsTemplates()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Seeds a company user with last name Old and adds them to project 101 with template
            // 5002, so the file's second row updates an existing user.
            var bo = (await app.Client.Users.SyncAsync(10, new CompanyUserSyncBody { Updates = new[] { new CompanyUserSyncBodyUpdate { EmailAddress = "bo@x.com", LastName = "Old" } } })).ResponseObject.Entities[0];
            await app.Client.Users.AddCompanyUserToProject(bo.Id.Value, 101, new ProjectContactAddBody { User = new ProjectContactAddBodyUser { PermissionTemplateId = 5002 } });
            // XlsxAsync writes an Excel file rather than CSV.
            var path = await XlsxAsync<ImportUserModel>(
                _ANN + ";Permission Template=Pier 9 Owner Rep;Company=Acme Glazing",
                "First Name=Bo;Last Name=Li;Email Address=bo@x.com;Permission Template=Project Manager");
            var param = new NavigationParameter(true, ImportType.Users, ImportConstants.ImportAction.Update);
            var holder = await _ReadAsync(app, param, path);
            // The existing user's row carries the overwrite warning.
            Assert.Equal(new[] { "W Email Address:WarningMessageOverwriteUsers" }, Found(holder.ImportsCollection[1]));

            _Resolve(app, param, true);
            var rows = AppContainer.ValidRecords<ImportUserModel>(holder);
            var progress = new ProgressPayload(0, rows.Count);
            ISyncResult result = await app.Resolve<UserUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, progress);

            Assert.Equal((2, 0, 2d), (result.SuccessfulRowCount, result.Errors.Count, progress.CurrentProgress));
            // Both users end up on project 101 with the templates named in the file, which replace
            // the seeded one.
            Assert.Equal(new[] { "ann@x.com Pier 9 Owner Rep", "bo@x.com Project Manager" },
                (await app.Client.Users.ListAllProjectUsersAsync(101)).Select(user => $"{user.EmailAddress} {user.PermissionTemplate?.Name}").OrderBy(user => user));
            // The existing user's last name Old is overwritten with Li, and the new user is added
            // at company level.
            Assert.Equal(new[] { "Lee", "Li" }, (await app.Client.Users.ListAllCompanyUsersAsync(10)).Select(user => user.LastName).OrderBy(name => name));
            // The new user's company is created and added to the project.
            Assert.Equal(new[] { "Acme Glazing" }, (await app.Client.Vendors.ListAllProjectVendorsAsync(101)).Select(vendor => vendor.Name));
            Assert.True(await app.TrackedAsync("ux.imports.directory.project.user.uploaded"));
        }

        [Fact]
        public async Task ProjectUsers_CompanyInOtherCase_AddsTheExistingVendorToTheProject()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Seeds the vendor at company level in its stored case.
            await app.Client.Vendors.SyncCompanyVendorsAsync(new CompanyVendorSyncBody { CompanyId = 10, Updates = new[] { new CompanyVendorSyncBodyUpdate { Name = "Acme Glazing" } } });
            var param = new NavigationParameter(true, ImportType.Users, ImportConstants.ImportAction.Add);
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("users.csv", Csv<ImportUserModel>(_ANN + ";Company=acme glazing")));
            _Resolve(app, param, true);
            var rows = AppContainer.ValidRecords<ImportUserModel>(holder);

            ISyncResult result = await app.Resolve<UserUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, new ProgressPayload(0, rows.Count));

            Assert.Equal((1, 0), (result.SuccessfulRowCount, result.Errors.Count));
            // The project lists the vendor once, in its stored case, so the lower-case name in the
            // file matched it instead of creating another vendor.
            Assert.Equal(new[] { "Acme Glazing" }, (await app.Client.Vendors.ListAllProjectVendorsAsync(101)).Select(vendor => vendor.Name));
        }

        [Fact]
        public async Task CompanyVendors_AddFromCsv_CreatesTheVendorsTheirNewTradeOnceAndTheirBusinessRegister()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);
            var param = new NavigationParameter(false, ImportType.Vendors, ImportConstants.ImportAction.Add);
            // Trades are separated by |; the second row repeats Glazing in lower case alongside
            // Masonry.
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("vendors.csv", Csv<ImportVendorModel>(
                "Name=Acme Glazing;Entity Type=EIN;Entity Id=12-3456789;Trades=Concrete|Glazing;Country=United States;State=WA;Union Member=yes",
                "Name=Bolt Electric;Trades=glazing|masonry")));
            // The second row warns about trades that will be created.
            Assert.Equal(new[] { "W trades:WarningMessagesCreateTrades" }, Found(holder.ImportsCollection[1]));

            _Resolve(app, param, true);
            var rows = AppContainer.ValidRecords<ImportVendorModel>(holder);
            var progress = new ProgressPayload(0, rows.Count);
            ISyncResult result = await app.Resolve<VendorUploadService>().UploadCompanyImportAsync(rows, 10, progress);

            Assert.Equal((2, 0, 2d), (result.SuccessfulRowCount, result.Errors.Count, progress.CurrentProgress));
            var vendors = (await app.Client.Vendors.ListAllAsync(10)).OrderBy(vendor => vendor.Name).ToList();
            // Entity Type EIN is stored in lower case, the country name becomes the code US, and
            // Union Member yes becomes true.
            Assert.Equal(("Acme Glazing", "ein", "12-3456789", "Concrete,Glazing", "US", "WA", true),
                (vendors[0].Name, vendors[0].BusinessRegister?.Type, vendors[0].BusinessRegister?.Identifier, string.Join(",", vendors[0].Trades.Select(trade => trade.Name).OrderBy(name => name)), vendors[0].CountryCode, vendors[0].StateCode, vendors[0].IsUnionMember));
            // Masonry is title-cased, and a row with no entity fields gets no business register.
            Assert.Equal(("Bolt Electric", "Glazing,Masonry", null), (vendors[1].Name, string.Join(",", vendors[1].Trades.Select(trade => trade.Name).OrderBy(name => name)), vendors[1].BusinessRegister));
            // Glazing exists only once, although both rows named it in different cases.
            Assert.Single(await app.Client.Trades.ListAllAsync(10), trade => trade.Name == "Glazing");
        }

        [Fact]
        public async Task ProjectVendors_UpdateFromCsv_UpdatesTheVendorFoundByNameAndAddsBothToTheProject()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Seeds the vendor with City Old so that the update shows up in its city.
            await app.Client.Vendors.SyncCompanyVendorsAsync(new CompanyVendorSyncBody { CompanyId = 10, Updates = new[] { new CompanyVendorSyncBodyUpdate { Name = "Acme Glazing", City = "Old" } } });
            var param = new NavigationParameter(true, ImportType.Vendors, ImportConstants.ImportAction.Update);
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("vendors.csv", Csv<ImportVendorModel>("Name=Acme Glazing;City=Tacoma", "Name=Bolt Electric")));
            Assert.Equal(new[] { "W name:WarningMessagesOverwriteCompanies" }, Found(holder.ImportsCollection[0]));

            _Resolve(app, param, true);
            var rows = AppContainer.ValidRecords<ImportVendorModel>(holder);
            var progress = new ProgressPayload(0, rows.Count);
            ISyncResult result = await app.Resolve<VendorUploadService>().UploadProjectImportAsync(rows, 10, app.State.Project, progress);

            Assert.Equal((2, 0, 2d), (result.SuccessfulRowCount, result.Errors.Count, progress.CurrentProgress));
            // City Old becomes Tacoma; the new vendor has no city, so its line ends in a space.
            Assert.Equal(new[] { "Acme Glazing Tacoma", "Bolt Electric " }, (await app.Client.Vendors.ListAllAsync(10)).Select(vendor => $"{vendor.Name} {vendor.City}").OrderBy(vendor => vendor));
            // Both vendors, the updated one and the new one, are added to project 101.
            Assert.Equal(new[] { "Acme Glazing", "Bolt Electric" }, (await app.Client.Vendors.ListAllProjectVendorsAsync(101)).Select(vendor => vendor.Name).OrderBy(name => name));
        }

        [Fact]
        public async Task RejectedNewCompanyWarning_KeepsTheRowOutOfTheUpload()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);
            var param = new NavigationParameter(false, ImportType.Users, ImportConstants.ImportAction.Add);
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("users.csv", Csv<ImportUserModel>(_ANN + ";Company=Acme Glazing", "First Name=Bo;Last Name=Li;Email Address=bo@x.com")));

            // Rejecting the new-company warning ends the loop on step 2, and no navigation
            // happens.
            Assert.Equal(2, _Resolve(app, param, false).StepNumber);
            Assert.Empty(app.Regions.Navigations);
            // Only the second row, which names no company, is left to upload.
            Assert.Equal(new[] { "bo@x.com" }, AppContainer.ValidRecords<ImportUserModel>(holder).Select(row => row.EmailAddress));
        }

        [Fact]
        public async Task RefusedRow_IsReportedAsAnUploadErrorAndRetriedAloneOnceFixed()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);
            // Seeds a vendor and an active company user who belongs to it, to act as the primary
            // contact.
            var acme = (await app.Client.Vendors.SyncCompanyVendorsAsync(new CompanyVendorSyncBody { CompanyId = 10, Updates = new[] { new CompanyVendorSyncBodyUpdate { Name = "Acme Glazing" } } })).ResponseObject.Entities[0];
            var pat = (await app.Client.Users.SyncAsync(10, new CompanyUserSyncBody { Updates = new[] { new CompanyUserSyncBodyUpdate { EmailAddress = "pat@x.com", LastName = "Poe", VendorId = acme.Id } } })).ResponseObject.Entities[0];
            var param = new NavigationParameter(false, ImportType.Vendors, ImportConstants.ImportAction.Update);
            // The first row updates the seeded vendor by id and names that user as primary
            // contact; the second row adds a new vendor.
            var holder = await _ReadAsync(app, param, AppContainer.WriteFile("vendors.csv", Csv<ImportVendorModel>(
                $"Name=Acme Glazing;Id={acme.Id};Primary Contact Email Address=pat@x.com", "Name=Bolt Electric")));
            _Resolve(app, param, true);
            var uploader = app.Resolve<VendorUploadService>();

            // The contact leaves the company between validation and upload: the service refuses that row.
            await app.Client.CompanyUsers.UpdateAsync(10, new FullUser { Id = pat.Id, IsActive = false });
            // Progress is sized to 2, the two valid rows.
            ISyncResult result = await uploader.UploadCompanyImportAsync(AppContainer.ValidRecords<ImportVendorModel>(holder), 10, new ProgressPayload(0, 2));

            Assert.Equal(1, result.SuccessfulRowCount);
            var refused = (ImportVendorModel)Assert.Single(result.Errors);
            // The refusal is reported on the row as a primary_contact_id error naming the user's
            // id, and the row is marked as not successful.
            Assert.Equal(("Acme Glazing", $"primary_contact_id: user {pat.Id} does not exist", false), (refused.Name, refused.UploadErrorsString, refused.IsSuccessfulResponse));

            // Retried as UploadPage's RetryErrors does: upload errors cleared, the rows not yet uploaded sent again.
            await app.Client.CompanyUsers.UpdateAsync(10, new FullUser { Id = pat.Id, IsActive = true });
            foreach (var record in result.Errors)
            {
                record.ErrorMessages.RemoveWhere(message => message is UploadErrorMessage);
                // Only UploadErrorMessage entries are cleared, so other messages stay on the row;
                // the flag is reset so that the filter below picks the row up.
                record.IsSuccessfulResponse = false;
            }

            // The new vendor succeeded the first time, so only the refused row is selected again.
            var retried = AppContainer.ValidRecords<ImportVendorModel>(holder).Where(record => !record.IsSuccessfulResponse).ToList();
            result = await uploader.UploadCompanyImportAsync(retried, 10, new ProgressPayload(0, retried.Count));

            Assert.Equal((1, 0), (result.SuccessfulRowCount, result.Errors.Count));
            // The retried row is the same object that was refused.
            Assert.Same(refused, Assert.Single(retried));
            // The retried vendor now has its primary contact; the other vendor has none, so its
            // line ends in a space.
            Assert.Equal(new[] { "Acme Glazing pat@x.com", "Bolt Electric " }, (await app.Client.Vendors.ListAllAsync(10)).Select(vendor => $"{vendor.Name} {vendor.PrimaryContact?.EmailAddress}").OrderBy(vendor => vendor));
        }

        [Fact]
        public async Task ProjectUpload_WithoutDirectoryAdminRights_UploadsNothing()
        {
            var app = new AppContainer();
            // Project 102 gives this user Standard directory access, not Admin, as
            // AppServicesTests shows.
            await app.SelectAsync(10, 102);
            // Read<T> builds rows without validation, and they go straight to the upload services.
            var users = Read<ImportUserModel>(_ANN + ";Company=Acme Glazing");
            var vendors = Read<ImportVendorModel>("Name=Bolt Electric");

            ISyncResult userResult = await app.Resolve<UserUploadService>().UploadProjectImportAsync(users, 10, app.State.Project, new ProgressPayload(0, 1));
            ISyncResult vendorResult = await app.Resolve<VendorUploadService>().UploadProjectImportAsync(vendors, 10, app.State.Project, new ProgressPayload(0, 1));

            // Both uploads report no successes and no errors, so the rows are neither sent nor
            // refused one by one.
            Assert.Equal((0, 0, 0, 0), (userResult.SuccessfulRowCount, userResult.Errors.Count, vendorResult.SuccessfulRowCount, vendorResult.Errors.Count));
            // Nothing reaches the company level either.
            Assert.Empty(await app.Client.Users.ListAllCompanyUsersAsync(10));
            Assert.Empty(await app.Client.Vendors.ListAllAsync(10));
        }
    }
}
