// Stands in for the Veldalin SDK and service: the client's configuration.
using System;

namespace Veldalin.Api.Config
{
    /// <summary>
    /// OAuth client id and the hosts the client talks to. The stand-in reaches no host: the URIs
    /// are only kept for the caller to read back.
    /// </summary>
    public class VeldalinConfig
    {
        public VeldalinConfig(string clientId, string clientSecret, Uri redirectUri)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }

        public string UserAgent { get; set; }

        public Uri VeldalinAuthUri { get; set; }

        public Uri VeldalinApiUri { get; set; }

        /// <summary>
        /// The company later calls are made for.
        /// </summary>
        public long? VeldalinCompanyId { get; set; }
    }
}
