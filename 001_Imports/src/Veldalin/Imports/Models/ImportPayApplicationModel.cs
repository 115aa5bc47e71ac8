using System.Linq;
using System.Threading.Tasks;
using Imports;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A pay application row, named by its Veldalin id.
    /// </summary>
    public class ImportPayApplicationModel : ImportModel
    {
        public string PayApplicationVeldalinId { get; set; }

        /// <summary>
        /// The pay application id must be the id of a pay application of the project.
        /// </summary>
        public Task CheckPayApplicationExists(IVeldalinClient client, Project project)
        {
            return _RecordCheckAsync(nameof(PayApplicationVeldalinId), Resources.ErrorMessagePayApplicationNotFound, PayApplicationVeldalinId, async id =>
                long.TryParse(id, out var payApplicationId) && (await client.PayApplications.ListAllAsync(project.Id)).Any(payApplication => payApplication.Id == payApplicationId));
        }
    }
}
