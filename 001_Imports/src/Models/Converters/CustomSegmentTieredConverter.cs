/*
 * Maps a tiered segment import row to a segment item body: Description becomes Name, and ParentId
 * is carried over so the item nests under its parent.
 */
using Veldalin.Api.Models.Segments;
using Veldalin.Imports.Models;

namespace Imports.Models.Converters
{
    public class CustomSegmentTieredConverter
    {
        public static SegmentItemBody ConvertToSegmentItemBody(ImportSegmentItemTieredModel model) => new SegmentItemBody()
        {
            Code = model.Code,
            Name = model.Description,
            ParentId = model.ParentId,
        };
    }
}
