// Stands in for the Veldalin SDK and service: cost-code lists, cost codes and their sync calls.
using System.Collections.Generic;

namespace Veldalin.Api.Models
{
    public class StandardCostCodeList
    {
        public long? Id { get; set; }

        public string Name { get; set; }
    }

    public class CompanyErpView
    {
        public bool ErpIntegrated { get; set; }
    }

    public class CostCode
    {
        public long? Id { get; set; }

        public long? ParentId { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// The codes from the root down, joined with "-", e.g. "01-100".
        /// </summary>
        public string FullCode { get; set; }

        public string SortableCode { get; set; }
    }

    public class CompanyCostCodeSyncBody
    {
        public long CompanyId { get; set; }

        public long StandardCostCodeListId { get; set; }

        public CompanyCostCodeSyncBodyUpdate[] Updates { get; set; }
    }

    /// <summary>
    /// A cost code sync row, for a company list or for a project.
    /// </summary>
    public abstract class CostCodeSyncBodyUpdate
    {
        public long? Id { get; set; }

        public long? ParentId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }

    public class CompanyCostCodeSyncBodyUpdate : CostCodeSyncBodyUpdate
    {
    }

    public class ProjectCostCodeSyncBody
    {
        public ProjectCostCodeSyncBodyUpdate[] Updates { get; set; }
    }

    public class ProjectCostCodeSyncBodyUpdate : CostCodeSyncBodyUpdate
    {
    }

    public class CompanyCostCodeSyncResponse
    {
        public CostCode[] Entities { get; set; }

        public CompanyCostCodeSyncError[] Errors { get; set; }
    }

    public class CompanyCostCodeSyncError
    {
        public string Code { get; set; }

        public long? ParentId { get; set; }

        public IDictionary<string, IEnumerable<string>> Errors { get; set; }
    }

    public class ProjectCostCodeSyncResponse
    {
        public CostCode[] Entities { get; set; }

        public ProjectCostCodeSyncError[] Errors { get; set; }
    }

    public class ProjectCostCodeSyncError
    {
        public string Code { get; set; }

        public CostCodeParent Parent { get; set; }

        public IDictionary<string, IEnumerable<string>> Errors { get; set; }
    }

    public class CostCodeParent
    {
        public long? Id { get; set; }
    }
}
