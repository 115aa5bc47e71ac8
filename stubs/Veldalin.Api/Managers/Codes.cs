// Stands in for the Veldalin SDK and service: cost codes, segments and segment items.
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Models.Segments;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    public class CostCodes
    {
        private readonly VeldalinStore _store;

        internal CostCodes(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<CostCode>> ListAllProjectCostCodesAsync(long projectId)
        {
            return Remote.Call<IList<CostCode>>(() => _store.ListProjectCostCodes(projectId));
        }

        public Task<IList<CostCode>> ListAllCompanyCostCodesAsync(long companyId, long standardCostCodeListId)
        {
            return Remote.Call<IList<CostCode>>(() => _store.ListCompanyCostCodes(companyId, standardCostCodeListId));
        }

        public Task<IVeldalinResponse<IList<StandardCostCodeList>>> ListCostCodeListsAsync(long companyId)
        {
            return Remote.Respond<IList<StandardCostCodeList>>(() => _store.ListCostCodeLists(companyId));
        }

        public Task<IVeldalinResponse<CompanyErpView>> GetCompanyErpViewAsync(long companyId)
        {
            return Remote.Respond(() => _store.GetErpView(companyId));
        }

        /// <summary>
        /// Creates (no id) or updates (id) codes of one of the company's lists; each row comes back
        /// as an entity, whose FullCode is its path of codes joined with "-", or as an error.
        /// </summary>
        public Task<IVeldalinResponse<CompanyCostCodeSyncResponse>> SyncCompanyCostCodesAsync(long companyId, CompanyCostCodeSyncBody body)
        {
            return Remote.Respond(() => _store.SyncCompanyCostCodes(companyId, body));
        }

        public Task<IVeldalinResponse<ProjectCostCodeSyncResponse>> SyncProjectCostCodesAsync(long projectId, ProjectCostCodeSyncBody body)
        {
            return Remote.Respond(() => _store.SyncProjectCostCodes(projectId, body));
        }
    }

    public class Segments
    {
        private readonly VeldalinStore _store;

        internal Segments(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<Segment>> ListAllProjectSegments(long projectId)
        {
            return Remote.Call<IList<Segment>>(() => _store.ListSegments(true, projectId));
        }

        public Task<IList<Segment>> ListAllCompanySegments(long companyId)
        {
            return Remote.Call<IList<Segment>>(() => _store.ListSegments(false, companyId));
        }
    }

    /// <summary>
    /// The items of a segment, kept apart for the company and for each project.
    /// </summary>
    public class SegmentItems
    {
        private readonly VeldalinStore _store;

        internal SegmentItems(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<SegmentItem>> ListAllProjectSegmentsItemsAsync(long projectId, long segmentId)
        {
            return Remote.Call<IList<SegmentItem>>(() => _store.ListSegmentItems(true, projectId, segmentId));
        }

        public Task<IList<SegmentItem>> ListAllCompanySegmentsItemsAsync(long companyId, long segmentId)
        {
            return Remote.Call<IList<SegmentItem>>(() => _store.ListSegmentItems(false, companyId, segmentId));
        }

        public Task<IVeldalinResponse<CreateSegmentItemResponse>> CreateCompanySegmentItemAsync(long companyId, long segmentId, SegmentItemBody body)
        {
            return Remote.Respond(() => _store.SaveSegmentItem(false, companyId, segmentId, null, body));
        }

        public Task<IVeldalinResponse<CreateSegmentItemResponse>> CreateProjectSegmentItemAsync(long projectId, long segmentId, SegmentItemBody body)
        {
            return Remote.Respond(() => _store.SaveSegmentItem(true, projectId, segmentId, null, body));
        }

        public Task<IVeldalinResponse<CreateSegmentItemResponse>> UpdateCompanySegmentItemAsync(long companyId, long segmentId, long segmentItemId, SegmentItemBody body)
        {
            return Remote.Respond(() => _store.SaveSegmentItem(false, companyId, segmentId, segmentItemId, body));
        }

        public Task<IVeldalinResponse<CreateSegmentItemResponse>> UpdateProjectSegmentItemAsync(long projectId, long segmentId, long segmentItemId, SegmentItemBody body)
        {
            return Remote.Respond(() => _store.SaveSegmentItem(true, projectId, segmentId, segmentItemId, body));
        }
    }
}
