// Stands in for the Veldalin SDK and service: segments and their items.
using System.Collections.Generic;

namespace Veldalin.Api.Models.Segments
{
    public class Segment
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// E.g. "cost_code", "line_item_type", "custom", "phase".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// "tiered" or "flat".
        /// </summary>
        public string Structure { get; set; }

        /// <summary>
        /// For a project's segments: whether the segment is used in that project; null for a company's.
        /// </summary>
        public bool? IsIncludedInProject { get; set; }
    }

    public class SegmentItem
    {
        public long Id { get; set; }

        public long? ParentId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The codes from the root down, joined with "-".
        /// </summary>
        public string PathCode { get; set; }
    }

    public class SegmentItemBody
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public long? ParentId { get; set; }
    }

    public class CreateSegmentItemResponse
    {
        public long Id { get; set; }

        /// <summary>
        /// Null when the item was saved.
        /// </summary>
        public List<CreateSegmentItemError> Errors { get; set; }
    }

    public class CreateSegmentItemError
    {
        public List<string> Code { get; set; }
    }
}
