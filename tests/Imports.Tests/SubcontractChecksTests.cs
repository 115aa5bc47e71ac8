/*
 * Runs the editable-grid checks on import rows against an AppContainer's client and reads the
 * errors each check leaves in the row's ErrorMessages. Each test first creates the project data a
 * check looks up (locations, a user added to one project, vendors added to one project), or relies
 * on the container's own contracts, pay applications and projects. Then it calls the check methods
 * directly with the client and a project. Passing and failing rows are checked side by side, so
 * each test shows both what a check accepts and what it rejects.
 */
using System.Linq;
using System.Threading.Tasks;
using Imports.Properties;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Xunit;

namespace Imports.Tests
{
    /// <summary>
    /// The subcontract cluster's editable-grid checks (job 38) against the API stand-in: a
    /// failed check is one error under the cell's property until a later run of it passes.
    /// </summary>
    public class SubcontractChecksTests
    {
        [Fact]
        public async Task PastedLocation_MustBeTheFullNameOfAProjectLocation()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Building A is a top-level location, and Floor 2 is created as its child.
            var building = (await app.Client.Locations.CreateAsync(101, new LocationCreateBody { Location = new LocationCreateBodyLocation { NodeName = "Building A" } })).ResponseObject;
            await app.Client.Locations.CreateAsync(101, new LocationCreateBody { Location = new LocationCreateBodyLocation { NodeName = "Floor 2", ParentId = building.Id } });
            var row = new ImportModel { LocationName = "Floor 2" };

            // The same failing check runs twice, and Assert.Single then proves that a repeated
            // failure keeps one error and does not add a second.
            await row.CheckLocationIdExists(app.Client, app.State.Project);
            await row.CheckLocationIdExists(app.Client, app.State.Project);

            var error = Assert.Single(row.ErrorMessages);
            // A child's own name is not enough: the location must be named by its full path.
            Assert.Equal((nameof(ImportModel.LocationName), ErrorType.Error, Resources.ErrorMessageLocationNotFound), (error.Column, error.ErrorType, error.Message));

            // The full path joins names with '>' from parent to child; the match ignores case and
            // surrounding spaces, and a passing run removes the earlier error.
            row.LocationName = " building a>Floor 2 ";
            await row.CheckLocationIdExists(app.Client, app.State.Project);

            Assert.Empty(row.ErrorMessages);
        }

        [Fact]
        public async Task PastedEmail_FailsForAUserAlreadyOnTheProjectOnly()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var body = new CompanyUserSyncBody { Updates = new[] { new CompanyUserSyncBodyUpdate { EmailAddress = "jo.park@example.com", LastName = "Park" } } };
            // Syncing one update creates one company user, whose id is needed to add them to the
            // project.
            var user = (await app.Client.Users.SyncAsync(10, body)).ResponseObject.Entities.Single();
            // The user is added to project 101 only.
            await app.Client.Users.AddCompanyUserToProject(user.Id.Value, 101, null);
            // The email differs from the stored one only in case, and it still counts as already
            // on the project.
            var onProject = new ImportSubcontractorUserAccountModel { Email = "Jo.Park@example.com" };
            var onOtherProject = new ImportPrimeContractUserAccountModel { Email = "jo.park@example.com" };

            await onProject.CheckUserDoesNotExist(app.Client, app.State.Project);
            // Project 102 is fetched so the same email is checked against a project the user is
            // not on.
            await onOtherProject.CheckUserDoesNotExist(app.Client, (await app.Client.Projects.GetAsync(10, 102)).ResponseObject);

            var error = Assert.Single(onProject.ErrorMessages);
            Assert.Equal((nameof(ImportUserAccountModel.Email), Resources.ErrorMessageUserAlreadyExists), (error.Column, error.Message));
            Assert.Empty(onOtherProject.ErrorMessages);
        }

        [Fact]
        public async Task ContractorId_MustBeTheIdOfAVendorOfTheProject()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var body = new CompanyVendorSyncBody { CompanyId = 10, Updates = new[] { new CompanyVendorSyncBodyUpdate { Name = "Coastal Steel" }, new CompanyVendorSyncBodyUpdate { Name = "Bay Glazing" } } };
            var vendors = (await app.Client.Vendors.SyncCompanyVendorsAsync(body)).ResponseObject.Entities;
            // Only the first vendor joins project 101; the second exists only at company level.
            await app.Client.Vendors.AddToProject(10, vendors[0].Id, 101);
            var rows = new ImportCompanyModel[]
            {
                new ImportPrimeContractModel { ContractorId = vendors[0].Id.ToString() },
                new ImportCompanyModel { ContractorId = vendors[1].Id.ToString() },
                new ImportBasePrimeContractModel { ContractorId = "Coastal Steel" },
            };

            foreach (var row in rows)
            {
                // Each row's own type is passed, so one check serves every row model.
                await row.CheckContractorIdExists(app.Client, app.State.Project, row.GetType(), null);
            }

            Assert.Empty(rows[0].ErrorMessages);
            // A company vendor that is not on the project fails, and so does a name given where an
            // id is expected.
            Assert.All(rows.Skip(1), row => Assert.Equal(Resources.ErrorMessageContractorNotFound, Assert.Single(row.ErrorMessages).Message));
        }

        [Fact]
        public async Task InitialContractAndPayApplication_MustBeOnTheProjectsOwnLists()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // As the passing asserts show, 1701 is one of project 101's contracts and 1801 one of
            // its pay applications.
            var contract = new ImportPrimeContractModel { InitialContractVeldalinId = "1701" };
            var payApplication = new ImportPayApplicationModel { PayApplicationVeldalinId = "1801" };
            // A contract id does not count as a pay application, so the two lists are checked
            // separately.
            var contractAsPayApplication = new ImportPayApplicationModel { PayApplicationVeldalinId = "1701" };
            var otherProject = (await app.Client.Projects.GetAsync(10, 102)).ResponseObject;
            // The same contract id fails when checked against project 102.
            var contractElsewhere = new ImportPrimeContractModel { InitialContractVeldalinId = "1701" };

            await contract.CheckInitialContractExists(app.Client, app.State.Project, typeof(ImportPrimeContractModel), null);
            await payApplication.CheckPayApplicationExists(app.Client, app.State.Project);
            await contractAsPayApplication.CheckPayApplicationExists(app.Client, app.State.Project);
            await contractElsewhere.CheckInitialContractExists(app.Client, otherProject, typeof(ImportPrimeContractModel), null);

            Assert.Empty(contract.ErrorMessages);
            Assert.Empty(payApplication.ErrorMessages);
            Assert.Equal(Resources.ErrorMessagePayApplicationNotFound, Assert.Single(contractAsPayApplication.ErrorMessages).Message);
            Assert.Equal(Resources.ErrorMessageInitialContractNotFound, Assert.Single(contractElsewhere.ErrorMessages).Message);
        }

        [Fact]
        public async Task JobNumber_MustBeTheNumberOfAProjectOfTheClientsCompany()
        {
            var app = new AppContainer();
            // The check reads the company from the client config, so the id is set directly and
            // the project is passed as null.
            app.Client.Config.VeldalinCompanyId = 10;
            // Lower case still matches project HL-101.
            var ownProject = new ImportModel { JobNumber = "hl-101" };
            var otherCompanysProject = new ImportPayApplicationModel { JobNumber = "NC-201" };
            // A blank job number is skipped and raises no error.
            var blank = new ImportModel { JobNumber = " " };

            foreach (var row in new[] { ownProject, otherCompanysProject, blank })
            {
                await row.CheckProjectIsSetup(app.Client, null);
            }

            Assert.Empty(ownProject.ErrorMessages);
            Assert.Equal(Resources.ErrorMessageProjectNotSetUp, Assert.Single(otherCompanysProject.ErrorMessages).Message);
            Assert.Empty(blank.ErrorMessages);
        }
    }
}
