/*
 * Builds absolute endpoint URIs from a configurable protocol, host and port, with separate hosts
 * for the API and for authentication. When Defaults.IsFedRamp is set, the Host and AuthHost
 * properties are ignored in favour of fixed hosts from Defaults, while Protocol and Port still
 * apply.
 */
namespace Imports.RestActions.Constants;

using System;

using Imports.Constants;

public class ApiConfig
{
    #region Properties

    public string Protocol { get; set; } = Defaults.Protocol;

    public string Host { get; set; } = Defaults.ApiHost;

    public string AuthHost { get; set; } = Defaults.AuthHost;

    public int? Port { get; set; }

    #endregion // Properties

    #region Methods

    private static Uri _BuildUri(string protocol, string host, int? port, string path) =>
        new UriBuilder
        {
            Scheme = protocol,
            Host = host,
            Port = port ?? -1,
            Path = (path ?? string.Empty).Trim()
        }.Uri;

    public Uri BaseUri() => _BuildUri(protocol: Protocol, host: Defaults.IsFedRamp ? Defaults.ApiHostFedRamp : Host, port: Port, path: null);

    public Uri AuthBaseUri() => _BuildUri(protocol: Protocol, host: Defaults.IsFedRamp ? Defaults.AuthHostFedRamp : AuthHost, port: Port, path: null);

    public Uri BaseRestUri => _BuildUri(protocol: Protocol, host: Defaults.IsFedRamp ? Defaults.ApiHostFedRamp : Host, port: Port, path: string.Empty);

    public Uri Uri(string relativePath) => new(BaseUri(), relativePath);

    public Uri AuthUri(string relativePath) => new(AuthBaseUri(), relativePath);

    public Uri RestUri(string relativePath) => new(BaseRestUri, relativePath);

    #endregion // Methods
}
