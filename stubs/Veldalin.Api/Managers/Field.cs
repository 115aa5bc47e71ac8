// Stands in for the Veldalin SDK and service: locations, submittals, specification sections and
// punch items.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    public class Locations
    {
        private readonly VeldalinStore _store;

        internal Locations(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<Location>> ListAllAsync(long projectId)
        {
            return Remote.Call<IList<Location>>(() => _store.ListLocations(projectId));
        }

        /// <summary>
        /// Creates a location under the body's parent (or at the root). A name already used under
        /// that parent throws a <see cref="Exceptions.VeldalinException"/> whose message contains
        /// "has already been taken".
        /// </summary>
        public Task<IVeldalinResponse<Location>> CreateAsync(long projectId, LocationCreateBody body)
        {
            return Remote.Respond(() => _store.CreateLocation(projectId, body));
        }
    }

    public class Submittals
    {
        private readonly VeldalinStore _store;

        internal Submittals(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<IList<User>>> ListPotentialSubmittalManagers(long projectId)
        {
            return Remote.Respond<IList<User>>(() => _store.ListPotentialSubmittalManagers(projectId));
        }

        public Task<IVeldalinResponse<IList<VendorCompact>>> ListPotentialResponsibleContractors(long projectId)
        {
            return Remote.Respond<IList<VendorCompact>>(() => _store.ListPotentialResponsibleContractors(projectId));
        }

        public Task<IVeldalinResponse<IList<SubmittalType>>> ListCompanyLevelSubmittalTypes(long companyId)
        {
            return Remote.Respond<IList<SubmittalType>>(() => _store.ListSubmittalTypes(companyId));
        }

        public Task<IVeldalinResponse<Submittal>> CreateAsync(long projectId, SubmittalBodySubmittal submittal)
        {
            return Remote.Respond(() => _store.CreateSubmittal(projectId, submittal));
        }
    }

    public class SubmittalPackages
    {
        private readonly VeldalinStore _store;

        internal SubmittalPackages(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The project's packages; the returned list may be added to.
        /// </summary>
        public Task<IVeldalinResponse<IList<SubmittalPackage>>> ListAsync(long projectId)
        {
            return Remote.Respond<IList<SubmittalPackage>>(() => _store.ListSubmittalPackages(projectId));
        }

        public Task<IVeldalinResponse<SubmittalPackage>> CreateAsync(long projectId, SubmittalPackageBodyPackage package)
        {
            return Remote.Respond(() => _store.CreateSubmittalPackage(projectId, package));
        }
    }

    public class SpecificationSections
    {
        private readonly VeldalinStore _store;

        internal SpecificationSections(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// One page of the project's sections (page from 1), or all of them when perPage is null.
        /// </summary>
        public Task<IVeldalinResponse<IList<SpecificationSection>>> ListAsync(long projectId, int? page, int? perPage)
        {
            return Remote.Respond<IList<SpecificationSection>>(() => _store.ListSpecificationSections(projectId, page, perPage)
                .Select(section => new SpecificationSection { Id = section.Id, Number = section.Number })
                .ToList());
        }

        public Task<IVeldalinResponse<IList<SpecificationSectionDivision>>> ListWithDivisionsAsync(long projectId, int? page = null, int? perPage = null, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => VeldalinResponse<IList<SpecificationSectionDivision>>.Success(_store.ListSpecificationSections(projectId, page, perPage)), cancellationToken);
        }
    }

    public class PunchItems
    {
        private readonly VeldalinStore _store;

        internal PunchItems(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<PunchItem>> ListAllAsync(long projectId)
        {
            return Remote.Call<IList<PunchItem>>(() => _store.ListPunchItems(projectId));
        }

        /// <summary>
        /// The punch roles each project user can be picked for, from the punch list access of
        /// their permission template in the project.
        /// </summary>
        public Task<IList<PunchUserPickerOptions>> ListAllPickerOptionsAsync(long projectId)
        {
            return Remote.Call<IList<PunchUserPickerOptions>>(() => _store.ListPunchPickerOptions(projectId));
        }

        public Task<IVeldalinResponse<PunchItem>> CreateFromImportAsync(long projectId, PunchItemCreateBody body)
        {
            return Remote.Respond(() => _store.CreatePunchItem(projectId, body));
        }

        public Task<IVeldalinResponse<PunchItemComment>> CreatePunchItemCommentAsync(long projectId, long punchItemId, PunchItemCommentCreateBody body)
        {
            return Remote.Respond(() => _store.CreatePunchItemComment(projectId, punchItemId, body));
        }
    }

    public class PunchItemTypes
    {
        private readonly VeldalinStore _store;

        internal PunchItemTypes(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<PunchItemType>> ListAllAsync(long projectId)
        {
            return Remote.Call<IList<PunchItemType>>(() => _store.ListPunchItemTypes(projectId));
        }
    }
}
