// Stands in for the Veldalin SDK and service: the directory's users, vendors, trades, business
// registers and people.
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    /// <summary>
    /// How much of a vendor a listing returns. The stand-in returns the whole vendor for both.
    /// </summary>
    public enum View
    {
        View_Default,
        ExtendedCompany,
    }

    public class Users
    {
        private readonly VeldalinStore _store;

        internal Users(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The company's active users.
        /// </summary>
        public Task<IList<CompanyUser>> ListAllCompanyUsersAsync(long companyId)
        {
            return Remote.Call<IList<CompanyUser>>(() => _store.ListCompanyUsers(companyId));
        }

        public Task<IList<ProjectUser>> ListAllProjectUsersAsync(long projectId)
        {
            return Remote.Call<IList<ProjectUser>>(() => _store.ListProjectUsers(projectId));
        }

        /// <summary>
        /// Creates or updates the company's users, matched by email address; each row comes back
        /// as an entity or as an error.
        /// </summary>
        public Task<IVeldalinResponse<CompanyUserSyncResponse>> SyncAsync(long companyId, CompanyUserSyncBody body)
        {
            return Remote.Respond(() => _store.SyncCompanyUsers(companyId, body));
        }

        /// <summary>
        /// Adds a company user to the project, with the body's permission template or else the user's default one.
        /// </summary>
        public Task AddCompanyUserToProject(long userId, long projectId, ProjectContactAddBody body)
        {
            return Remote.Call(() => _store.AddUserToProject(userId, projectId, body));
        }
    }

    public class Vendors
    {
        private readonly VeldalinStore _store;

        internal Vendors(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<VendorExtendedCompany>> ListAllAsync(long companyId, View view = View.View_Default)
        {
            return Remote.Call<IList<VendorExtendedCompany>>(() => _store.ListVendors(companyId));
        }

        public Task<IList<VendorNormal>> ListAllProjectVendorsAsync(long projectId)
        {
            return Remote.Call<IList<VendorNormal>>(() => _store.ListProjectVendors(projectId));
        }

        /// <summary>
        /// Creates or updates vendors of the body's company: a row with an id updates that vendor,
        /// one without creates a vendor. Each row comes back as an entity or as an error.
        /// </summary>
        public Task<IVeldalinResponse<CompanyVendorSyncResponse>> SyncCompanyVendorsAsync(CompanyVendorSyncBody body)
        {
            return Remote.Respond(() => _store.SyncVendors(body));
        }

        /// <summary>
        /// Adds a company vendor to the project; adding one already there changes nothing.
        /// </summary>
        public Task AddToProject(long companyId, long vendorId, long projectId)
        {
            return Remote.Call(() => _store.AddVendorToProject(companyId, vendorId, projectId));
        }
    }

    public class Trades
    {
        private readonly VeldalinStore _store;

        internal Trades(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The company's trades; the returned list may be added to.
        /// </summary>
        public Task<IList<Trade>> ListAllAsync(long companyId, bool includeInactive = false)
        {
            return Remote.Call<IList<Trade>>(() => _store.ListTrades(companyId, includeInactive));
        }

        public Task<IVeldalinResponse<Trade>> CreateAsync(long companyId, TradeCreateBody body)
        {
            return Remote.Respond(() => _store.CreateTrade(companyId, body));
        }
    }

    public class BusinessRegisters
    {
        private readonly VeldalinStore _store;

        internal BusinessRegisters(VeldalinStore store)
        {
            _store = store;
        }

        public Task CreateAsync(BusinessRegisterBody body, long companyId, long vendorId)
        {
            return Remote.Call(() => _store.SetBusinessRegister(body, companyId, vendorId, true));
        }

        public Task UpdateAsync(BusinessRegisterBody body, long companyId, long vendorId)
        {
            return Remote.Call(() => _store.SetBusinessRegister(body, companyId, vendorId, false));
        }
    }

    public class People
    {
        private readonly VeldalinStore _store;

        internal People(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<Person>> ListAllProjectPeopleAsync(long projectId)
        {
            return Remote.Call<IList<Person>>(() => _store.ListPeople(projectId));
        }

        public Task<IVeldalinResponse<Person>> CreateProjectPersonAsync(long projectId, FullPerson person)
        {
            return Remote.Respond(() => _store.CreatePerson(projectId, person));
        }
    }
}
