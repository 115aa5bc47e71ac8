// Stands in for the Veldalin SDK and service: locations, submittals, specification sections and
// punch items.
namespace Veldalin.Api.Models
{
    public class Location
    {
        public long Id { get; set; }

        /// <summary>
        /// The full path from the root, joined with "&gt;", e.g. "Building A&gt;Floor 2".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The last part of the path.
        /// </summary>
        public string NodeName { get; set; }

        public long? ParentId { get; set; }
    }

    public class LocationCreateBody
    {
        public LocationCreateBodyLocation Location { get; set; }
    }

    public class LocationCreateBodyLocation
    {
        public string NodeName { get; set; }

        public long? ParentId { get; set; }
    }

    public class SubmittalStatus
    {
        public long ServerId { get; set; }

        public string Name { get; set; }
    }

    public class SubmittalType
    {
        public string Name { get; set; }
    }

    public class SubmittalPackage
    {
        public long ServerId { get; set; }

        public string Number { get; set; }

        public string Title { get; set; }

        public long? SpecSectionId { get; set; }
    }

    public class SubmittalPackageBodyPackage
    {
        public string Number { get; set; }

        public string Title { get; set; }

        public long? SpecificationSectionId { get; set; }
    }

    public class SubmittalBodySubmittal
    {
        public string Number { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A submittal type name of the company.
        /// </summary>
        public string Type { get; set; }

        public long? StatusId { get; set; }

        public long? LocationId { get; set; }

        public long? ResponsibleContractorId { get; set; }

        public long? SubmittalManagerId { get; set; }

        public long? SpecificationSectionId { get; set; }

        public long? SubmittalPackageId { get; set; }

        /// <summary>
        /// The dates are "yyyy-MM-dd".
        /// </summary>
        public string IssueDate { get; set; }

        public string ReceivedDate { get; set; }

        public string RequiredOnSiteDate { get; set; }

        public string SubmitBy { get; set; }

        public int? DesignTeamReviewTime { get; set; }

        public int? InternalReviewTime { get; set; }

        public int? LeadTime { get; set; }
    }

    /// <summary>
    /// A saved submittal: what was sent.
    /// </summary>
    public class Submittal : SubmittalBodySubmittal
    {
    }

    public class SpecificationSection
    {
        public long Id { get; set; }

        public string Number { get; set; }
    }

    public class SpecificationSectionDivision
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public string Label { get; set; }

        public string SpecificationAreaName { get; set; }

        public string CurrentRevisionId { get; set; }
    }

    public class PunchItem
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int Position { get; set; }
    }

    public class PunchItemType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// The punch roles a project user can be picked for.
    /// </summary>
    public class PunchUserPickerOptions
    {
        public long Id { get; set; }

        public bool PotentialAssignee { get; set; }

        public bool PotentialManager { get; set; }

        public bool PotentialFinalApprover { get; set; }

        public bool PotentialCreator { get; set; }
    }

    public class PunchItemCreateBody
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The item's number, as text; empty takes the next free number.
        /// </summary>
        public string Position { get; set; }

        public string Priority { get; set; }

        public string ScheduleImpact { get; set; }

        public int? ScheduleImpactDays { get; set; }

        public string CostImpact { get; set; }

        public int? CostImpactAmount { get; set; }

        public string Reference { get; set; }

        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        public string DueDate { get; set; }

        public long? TradeId { get; set; }

        public long? PunchItemTypeId { get; set; }

        public long? LocationId { get; set; }

        public long? CostCodeId { get; set; }

        public long? PunchItemManagerId { get; set; }

        public long? FinalApproverId { get; set; }

        public long? CreatedById { get; set; }

        public long?[] AssigneeIds { get; set; }
    }

    public class PunchItemCommentCreateBody
    {
        public PunchItemCommentCreateBodyComment Comment { get; set; }
    }

    public class PunchItemCommentCreateBodyComment
    {
        public string Body { get; set; }
    }

    public class PunchItemComment
    {
        public long Id { get; set; }

        public string Body { get; set; }
    }
}
