// Stands in for the Veldalin SDK and service: sign-in, the signed-in user, and analytics events.
using System.Threading;
using System.Threading.Tasks;
using Veldalin.Api.Exceptions;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Utilities.Analytics;

namespace Veldalin.Api.Managers
{
    /// <summary>
    /// The access token a client holds.
    /// </summary>
    internal sealed class ClientSession
    {
        internal string AccessToken;
    }

    /// <summary>
    /// Sign-in. The stand-in exchanges any non-empty authorization code for a new session token.
    /// </summary>
    public class Auth
    {
        private readonly VeldalinStore _store;
        private readonly ClientSession _session;

        internal Auth(VeldalinStore store, ClientSession session)
        {
            _store = store;
            _session = session;
        }

        /// <summary>
        /// Returns null when the code cannot be exchanged (an empty code).
        /// </summary>
        public Task<AuthSession> AuthenticateAsync(string authCode)
        {
            return Remote.Call(() =>
            {
                var token = _store.StartSession(authCode);
                if (token == null)
                {
                    return null;
                }

                var previous = Interlocked.Exchange(ref _session.AccessToken, token);
                if (previous != null)
                {
                    _store.EndSession(previous);
                }

                return new AuthSession { AccessToken = token };
            });
        }

        /// <summary>
        /// Ends the client's session; throws <see cref="VeldalinTokenDoesNotExistException"/> when it has none.
        /// </summary>
        public Task LogoutAsync()
        {
            return Remote.Call(() =>
            {
                var token = Interlocked.Exchange(ref _session.AccessToken, null);
                if (token == null || !_store.EndSession(token))
                {
                    throw new VeldalinTokenDoesNotExistException();
                }
            });
        }
    }

    public class Me
    {
        private readonly VeldalinStore _store;

        internal Me(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<User>> ShowAsync()
        {
            return Remote.Respond(() => _store.GetSignedInUser());
        }
    }

    public class Analytics
    {
        private readonly VeldalinStore _store;

        internal Analytics(VeldalinStore store)
        {
            _store = store;
        }

        public Task CreateAsync(long? companyId, long? projectId, string eventName, IAnalyticsProperty property)
        {
            return Remote.Call(() => _store.RecordEvent(companyId, projectId, eventName, property));
        }
    }
}
