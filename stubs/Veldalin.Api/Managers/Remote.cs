// Stands in for the Veldalin SDK and service: how a manager's call reaches the store. Each call
// runs off the caller's thread, as a request to the service would, and a refusal faults the task.
using System;
using System.Threading.Tasks;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    internal static class Remote
    {
        internal static Task<T> Call<T>(Func<T> call)
        {
            return Task.Run(call);
        }

        internal static Task Call(Action call)
        {
            return Task.Run(call);
        }

        internal static Task<IVeldalinResponse<T>> Respond<T>(Func<T> call)
        {
            return Task.Run(() => VeldalinResponse<T>.Success(call()));
        }
    }
}
