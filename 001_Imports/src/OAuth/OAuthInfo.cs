/*
 * Supplies the OAuth authorization-code settings: the redirect target, the authorize URL, and the
 * client id and secret chosen by host. The id and the secret are looked up with the same rule, so
 * both mappings must list the same hosts. The standard, auth and sandbox hosts map to the
 * production pair, and the two Fedramp hosts map to the Fedramp pair. Any other combination falls
 * back to staging.
 */
using System;
using System.Collections.Generic;
using Imports.Constants;

namespace Imports.OAuth
{
    public static class OAuthInfo
    {
        public const string AUTHORIZE_END_POINT = "oauth/authorize";

        public const string URI_AUTHORITY = "veldalinimports";
        public const string URL_AUTHORITY = "https://veldalinimports/?code";
        public static Uri RedirectUri { get; } = new Uri("https://veldalinimports");

        /// <summary>
        /// serverPath is prefixed directly to the endpoint, so it needs a trailing slash;
        /// callbackUri is inserted as its string form.
        /// </summary>
        public static Uri GetAuthCodeUri(string serverPath, string clientId, Uri callbackUri)
            => new Uri(string.Format("{0}{1}?response_type=code&client_id={2}&redirect_uri={3}&view=mobile", serverPath, AUTHORIZE_END_POINT, clientId, callbackUri));

        #region Client Id

        private static string ProductionClientId { get; } = "<production-client-id>";
        private static string StagingClientId { get; } = "<staging-client-id>";

        public static string ProductionFedrampClientId { get; } = "<production-fedramp-client-id>";

        /// <summary>
        /// The keys here must match those of HostToClientSecretMapping, or the id and the secret
        /// could come from different environments.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> HostToClientIdMapping = new Dictionary<string, string>()
        {
            {Defaults.ApiHost, ProductionClientId },
            {Defaults.AuthHost, ProductionClientId },
            {Defaults.SandboxMonthlyHost, ProductionClientId },
            { Defaults.ApiHostFedRamp, ProductionFedrampClientId },
            { Defaults.AuthHostFedRamp, ProductionFedrampClientId },
        };

        #endregion Client Id

        #region Client Secret

        private static string ProductionClientSecret { get; } = "<production-client-secret>";
        private static string StagingClientSecret { get; } = "<staging-client-secret>";

        public static string ProductionFedrampClientSecret { get; } = "<production-fedramp-client-secret>";

        private static readonly IReadOnlyDictionary<string, string> HostToClientSecretMapping = new Dictionary<string, string>()
        {
            { Defaults.ApiHost, ProductionClientSecret },
            { Defaults.AuthHost, ProductionClientSecret },
            { Defaults.SandboxMonthlyHost, ProductionClientSecret },
            { Defaults.ApiHostFedRamp, ProductionFedrampClientSecret },
            { Defaults.AuthHostFedRamp, ProductionFedrampClientSecret },
        };

        #endregion Client Secret

        /// <summary>
        /// The id comes from apiHost, and authHost is only checked for presence; if either host is
        /// unknown, the staging id is returned.
        /// </summary>
        public static string GetClientId(string apiHost, string authHost)
            => HostToClientIdMapping.TryGetValue(apiHost, out string clientId) && HostToClientIdMapping.ContainsKey(authHost)
                ? clientId
                : StagingClientId;

        /// <summary>
        /// Applies the same rule as GetClientId to the secret mapping.
        /// </summary>
        public static string GetClientSecret(string apiHost, string authHost)
            => HostToClientSecretMapping.TryGetValue(apiHost, out string secret) && HostToClientSecretMapping.ContainsKey(authHost)
                ? secret
                : StagingClientSecret;
    }
}
