/*
 * Loads the project and company data that submittal import rows refer to, and hands it to the
 * shared Validator to check the rows. The rows are scanned once to see which columns hold values,
 * and each matching lookup is started only then. Lookups for columns no row fills are skipped, and
 * their lists stay empty. All requests are started before any is awaited, so they run at the same
 * time. Each response is then reduced to small tuples holding just the fields needed for matching.
 * The tuples are stored in one dictionary keyed by field name, and that dictionary is passed to
 * Validator.Validate.
 */
using Veldalin.Api;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Imports.Services.Validators
{
    public class SubmittalValidationService : ValidationService<SubmittalImportsHolder>
    {
        public SubmittalValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient) : base(applicationState, veldalinClient) { }

        public override async Task ValidateAsync(SubmittalImportsHolder submittalImportsHolder)
        {
            // With no rows there is nothing to match, so no request is made and the validator is
            // not called.
            if (!submittalImportsHolder.Imports.Any()) return;

            // Each task stays null until a row needs it; a null task later means that lookup list
            // is left empty.
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.User>>> potentialSubmittalManagersTask = null;
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.VendorCompact>>> potentialResponsibleContractorsTask = null;
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.SubmittalStatus>>> listOfSubmittalStatusesTask = null;
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.SubmittalType>>> listOfSubmittalTypesTask = null;
            Task<IList<Veldalin.Api.Models.Location>> listOfProjectLocationsTask = null; // ListAll returns Task<IList<Location>>
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.SubmittalPackage>>> submittalPackagesTask = null;
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.SpecificationSection>>> listOfSpecificationSectionsTask = null;
            Task<Veldalin.Api.Wrappers.IVeldalinResponse<IList<Veldalin.Api.Models.SpecificationSectionDivision>>> specSectionsWithDivisionsTask = null;

            // Each flag turns on at the first row with a value in its column, so that lookup is
            // started only once however many rows fill it.
            bool hasSubmittalManager = false;
            bool hasResponsibleContractor = false;
            bool hasSubmittalStatus = false;
            bool hasSubmittalType = false;
            bool hasLocation = false;
            bool hasPackageNumber = false;
            bool hasSubmittalSpecSectionNumber = false;

            foreach (var importModel in submittalImportsHolder.Imports)
            {
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalManager) && !hasSubmittalManager)
                {
                    hasSubmittalManager = true;
                    potentialSubmittalManagersTask = _veldalinClient.Submittals.ListPotentialSubmittalManagers(_applicationState.Project.Id);
                }
                if (!string.IsNullOrWhiteSpace(importModel.ResponsibleContractor) && !hasResponsibleContractor)
                {
                    hasResponsibleContractor = true;
                    potentialResponsibleContractorsTask = _veldalinClient.Submittals.ListPotentialResponsibleContractors(_applicationState.Project.Id);
                }
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalStatus) && !hasSubmittalStatus)
                {
                    hasSubmittalStatus = true;
                    listOfSubmittalStatusesTask = _veldalinClient.Companies.ListSubmittalStatuses(_applicationState.Company.Id);
                }
                if (!string.IsNullOrWhiteSpace(importModel.SubmittalType) && !hasSubmittalType)
                {
                    hasSubmittalType = true;
                    listOfSubmittalTypesTask = _veldalinClient.Submittals.ListCompanyLevelSubmittalTypes(_applicationState.Company.Id);
                }
                if (!string.IsNullOrWhiteSpace(importModel.Location) && !hasLocation)
                {
                    hasLocation = true;
                    listOfProjectLocationsTask = _veldalinClient.Locations.ListAllAsync(_applicationState.Project.Id);
                }
                if (!string.IsNullOrWhiteSpace(importModel.PackageNumber) && !hasPackageNumber)
                {
                    hasPackageNumber = true;
                    submittalPackagesTask = _veldalinClient.SubmittalPackages.ListAsync(_applicationState.Project.Id);
                }
                // Spec sections are needed whether a row gives the submittal's own spec section
                // number or the package's, so either column starts the same request.
                if ((!string.IsNullOrWhiteSpace(importModel.SubmittalSpecSectionNumber) || !string.IsNullOrWhiteSpace(importModel.PackageSpecSectionNumber)) && !hasSubmittalSpecSectionNumber)
                {
                    hasSubmittalSpecSectionNumber = true;
                    listOfSpecificationSectionsTask = _veldalinClient.SpecificationSections.ListAsync(_applicationState.Project.Id, null, null);
                }
                // Spec section divisions are fetched without paging, as page and perPage are
                // passed as null.
                if (!string.IsNullOrWhiteSpace(importModel.SpecSectionArea))
                {
                    specSectionsWithDivisionsTask = _veldalinClient.SpecificationSections.ListWithDivisionsAsync(
                        _applicationState.Project.Id,
                        page: null,
                        perPage: null,
                        cancellationToken: System.Threading.CancellationToken.None
                    );

                }
            }

            // Awaiting happens only after the loop, so every started request is already in flight
            // while the first one is awaited.
            var specSections = new List<(string Number, long Id)>();
            if (listOfSpecificationSectionsTask != null)
            {
                var specSectionsResponse = (await listOfSpecificationSectionsTask.ConfigureAwait(false));
                specSections = specSectionsResponse.ResponseObject.Select(specSection => (specSection.Number, specSection.Id)).ToList();
            }

            var existingUsers = new List<(string Email, long Id)>();
            if (potentialSubmittalManagersTask != null)
            {
                var submittalManagers = (await potentialSubmittalManagersTask.ConfigureAwait(false));
                // Users are matched by their Login, stored in the Email slot of the tuple
                // alongside the user Id.
                existingUsers = submittalManagers.ResponseObject.Select(contact => (contact.Login, contact.Id)).ToList();
            }

            var existingContractors = new List<(string Name, long Id)>();
            if (potentialResponsibleContractorsTask != null)
            {
                var contractors = (await potentialResponsibleContractorsTask.ConfigureAwait(false));
                existingContractors = contractors.ResponseObject.Select(contact => (contact.Name, contact.Id)).ToList();
            }

            var existingSubmittalStatuses = new List<(long Id, string Name)>();
            if (listOfSubmittalStatusesTask != null)
            {
                var submittalStatusesResponse = await listOfSubmittalStatusesTask.ConfigureAwait(false);
                // Statuses are paired with their ServerId, and names are trimmed so stray spaces
                // from the API do not block a match.
                existingSubmittalStatuses = submittalStatusesResponse.ResponseObject.Select(status => (status.ServerId, status.Name.Trim())).ToList();
            }

            var existingSubmittalTypes = new List<(string Id, string Name)>();
            if (listOfSubmittalTypesTask != null)
            {
                var submittalTypes = (await listOfSubmittalTypesTask.ConfigureAwait(false));
                existingSubmittalTypes = submittalTypes.ResponseObject.Select(type => (type.Name, type.Name.Trim())).ToList();
            }

            var existingProjectLocations = new List<(long Id, string Name)>();
            if (listOfProjectLocationsTask != null)
            {
                IList<Veldalin.Api.Models.Location> projectLocations = await listOfProjectLocationsTask.ConfigureAwait(false);
                // Location names are trimmed too; each tuple keeps the location Id first, then the
                // name.
                existingProjectLocations = projectLocations.Select(location => (location.Id, location.Name.Trim())).ToList();
            }

            var submittalPackages = new List<(string Number, string Title, long? SpecSectionId, long ServerId)>();
            if (submittalPackagesTask != null)
            {
                var submittalPackagesResponse = await submittalPackagesTask.ConfigureAwait(false);
                // Packages keep number, title, optional spec section Id and server Id, so the
                // validator can check a package against its spec section as well as by number.
                submittalPackages = submittalPackagesResponse.ResponseObject.Select(package => (package.Number, package.Title, package.SpecSectionId, package.ServerId)).ToList();
            }

            var specificationAreas = new List<string>();
            var specAreaSectionByLabel = new List<(string Area, string Label)>();
            if (specSectionsWithDivisionsTask != null)
            {
                // A null ResponseObject is replaced by an empty array so the queries below do not
                // have to handle null.
                var specSectionDivisions = (await specSectionsWithDivisionsTask.ConfigureAwait(false))
                             .ResponseObject ?? System.Array.Empty<Veldalin.Api.Models.SpecificationSectionDivision>();
                    // Area names are trimmed, blanks are dropped, and duplicates are removed
                    // ignoring case, so "Interiors" and " interiors " give one entry, the first
                    // one seen.
                    specificationAreas = specSectionDivisions.Select(d => d.SpecificationAreaName?.Trim())
                                            .Where(s => !string.IsNullOrWhiteSpace(s))
                                            .Distinct(System.StringComparer.OrdinalIgnoreCase)
                                            .ToList();

                    // Area and label pairs are kept only when both parts are non-blank, and both
                    // are trimmed; repeated pairs are not removed.
                    specAreaSectionByLabel = specSectionDivisions
                        .Where(d => !string.IsNullOrWhiteSpace(d.SpecificationAreaName) && !string.IsNullOrWhiteSpace(d.Label))
                        .Select(d => (d.SpecificationAreaName.Trim(), d.Label.Trim()))
                        .ToList();
            }

            // Every key is added even when its list is empty, so the validator can look up any
            // field without checking whether it exists.
            var persistedDictionary = new Dictionary<string, IList<object>>
                {
                    { ListOfExistingFieldKeys.USERS_EMAIL_ADDRESSES, existingUsers.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.SPECIFICATION_SECTIONS, specSections.Cast<object>().ToList() },
                    { "listofExistingSubmittalPackages", submittalPackages.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.RESPONSIBLE_CONTRACTORS, existingContractors.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.SUBMITTAL_STATUSES, existingSubmittalStatuses.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.SUBMITTAL_TYPES, existingSubmittalTypes.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.PROJECT_LOCATIONS, existingProjectLocations.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.SPECIFICATION_AREAS, specificationAreas.Cast<object>().ToList() },
                    { ListOfExistingFieldKeys.SPEC_AREA_SECTION_BY_LABEL, specAreaSectionByLabel.Cast<object>().ToList() },
                };

            // Validation runs only after all lookups are awaited, so every list it reads is
            // complete.
            Validator.Validate(submittalImportsHolder, persistedDictionary);
        }
    }
}
