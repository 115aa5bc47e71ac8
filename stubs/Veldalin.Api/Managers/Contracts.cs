// Stands in for the Veldalin SDK and service: prime contracts and pay applications.
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models;

namespace Veldalin.Api.Managers
{
    public class PrimeContracts
    {
        private readonly VeldalinStore _store;

        internal PrimeContracts(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<PrimeContract>> ListAllAsync(long projectId)
        {
            return Remote.Call<IList<PrimeContract>>(() => _store.ListPrimeContracts(projectId));
        }
    }

    public class PayApplications
    {
        private readonly VeldalinStore _store;

        internal PayApplications(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<PayApplication>> ListAllAsync(long projectId)
        {
            return Remote.Call<IList<PayApplication>>(() => _store.ListPayApplications(projectId));
        }
    }
}
