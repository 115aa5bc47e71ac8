using System.Linq;
using System.Threading.Tasks;
using Imports;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Api.Models;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// A row for a new user account, named by its email address.
    /// </summary>
    public class ImportUserAccountModel : ImportModel
    {
        public string Email { get; set; }

        /// <summary>
        /// No user of the project may have the email address already.
        /// </summary>
        public Task CheckUserDoesNotExist(IVeldalinClient client, Project project)
        {
            return _RecordCheckAsync(nameof(Email), Resources.ErrorMessageUserAlreadyExists, Email, async email =>
                !(await client.Users.ListAllProjectUsersAsync(project.Id)).Any(user => _SameText(user.EmailAddress, email)));
        }
    }
}
