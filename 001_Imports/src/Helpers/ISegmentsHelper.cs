/*
 * Fetches segments asynchronously, with the boolean choosing whether they are project-level.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models.Segments;

namespace Imports.Helpers;

public interface ISegmentsHelper
{
  Task<IList<Segment>> GetSegmentsAsync(bool isProjectLevel);
}
