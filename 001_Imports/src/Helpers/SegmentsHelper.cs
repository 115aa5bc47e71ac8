using System.Linq;
using System.Threading.Tasks;
using Veldalin.Api;
using Veldalin.Api.Models.Segments;

namespace Imports.Helpers
{
	/// <summary>
	/// Lists the segments that can be imported at project or company scope for the current
	/// application state.
	/// </summary>
	public class SegmentsHelper : ISegmentsHelper
	{
		#region Fields

		private readonly IVeldalinClient _veldalinClient;
		private readonly IApplicationState _applicationState;

		#endregion

		#region Constructor

		public SegmentsHelper(
			IVeldalinClient veldalinClient,
			IApplicationState applicationState)
		{
			_veldalinClient = veldalinClient;
			_applicationState = applicationState;
		}

		#endregion

		#region Public Methods

		public async Task<System.Collections.Generic.IList<Segment>> GetSegmentsAsync(bool isProjectLevel)
		{
			System.Collections.Generic.IList<Segment> allSegments;
			if (isProjectLevel)
			{
				allSegments = await _veldalinClient.Segments
					.ListAllProjectSegments(_applicationState.Project.Id)
					.ConfigureAwait(false);
			}
			else
			{
				allSegments = await _veldalinClient.Segments
					.ListAllCompanySegments(_applicationState.Company.Id)
					.ConfigureAwait(false);
			}

			// when is_included_in_project is set to false
			//		project_level, the segment does not show in Settings>Project>Segments and thus cannot be acted on; is GARBAGE DATA
			//		company_level, the segment does not show in Settings>Company>Segments and thus cannot be acted on; is GARBAGE DATA
			//
			// ADDITIONALLY: To avoid the situation,
			//		GIVEN the is_included_in_project is false (project_level),
			//		WHEN a segment is added from Settings>Company>Segments to a project,
			//		THEN Project_id is gone, Source_id shows the by_project_id and incldued_in_project is set to true
			var validSegments = allSegments.Where(s => s.IsIncludedInProject != false).ToList();

			// Line item does not need to be imported
			validSegments.RemoveAll(x => x.Type.ToLower() == "line_item_type");

			return validSegments;
		}

		#endregion
	}
}
