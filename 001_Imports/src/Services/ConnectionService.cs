/*
 * Decides whether the API is reachable in two steps: the Windows connected-state check, then an
 * HTTP request to the API's ping address. Any exception in either step, or a failure of the first
 * step, yields false.
 */
using Imports.Helpers;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Veldalin.Api;

namespace Imports.Services
{
    public class ConnectionService : IConnectionService
    {
        /// <summary>
        /// One HttpClient shared by every instance for the life of the process.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly IVeldalinClient _client;

        public ConnectionService(IVeldalinClient client)
        {
            _client = client;
        }

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool _InternetGetConnectedState(out int description, int reservedValue);

        public async Task<bool> HasInternetAccessAsync()
        {
            try
            {
                // The connection-description flags are discarded. If Windows reports no
                // connection, the method returns false without any network request.
                if (!_InternetGetConnectedState(out _, 0))
                {
                    return false;
                }

                return await _PingVeldalinAsync();
            }
            catch
            {
                return false;
            }
        }

        private async Task<bool> _PingVeldalinAsync()
        {
            try
            {
                // Only the headers are awaited; any response, whatever its status code, counts as
                // reachable. The API address is the client's, which follows the developer options.
                using (var response = await _httpClient.GetAsync(new Uri(_client.Config.VeldalinApiUri, "ping"), HttpCompletionOption.ResponseHeadersRead, CancellationToken.None).ConfigureAwait(false))
                {
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
