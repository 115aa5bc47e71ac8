/*
 * Base for per-import validators. It gives each subclass the app state and API client and requires
 * one asynchronous ValidateAsync that checks a holder's rows against existing server data.
 */
using System.Threading.Tasks;
using Veldalin.Api;
using Veldalin.Imports.Holders;

namespace Imports.Services
{
    public abstract class ValidationService<T> : IValidationService<T> where T : IImportsHolder
    {
        protected readonly IApplicationState _applicationState;
        protected readonly IVeldalinClient _veldalinClient;

        protected ValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
        {
            _applicationState = applicationState;
            _veldalinClient = veldalinClient;
        }

        public abstract Task ValidateAsync(T importsHolder);
    }
}
