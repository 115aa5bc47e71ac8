/*
 * Maps a flat segment import row to a segment item body, with the row's Description becoming the
 * item Name.
 */
using Veldalin.Api.Models.Segments;
using Veldalin.Imports.Models;

namespace Imports.Models.Converters
{
    public class CustomSegmentFlatConverter
    {
        public static SegmentItemBody ConvertToSegmentItemBody(ImportSegmentItemFlatModel model) => new SegmentItemBody()
        {
            Code = model.Code,
            Name = model.Description,
        };
    }
}
