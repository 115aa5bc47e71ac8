// Stands in for the Veldalin SDK and service: the exceptions the SDK's calls throw.
using System;
using System.Net;

namespace Veldalin.Api.Exceptions
{
    /// <summary>
    /// A call the service refused, with the HTTP status it answered.
    /// </summary>
    public class VeldalinException : Exception
    {
        public VeldalinException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// Thrown by a call that needs a session when the client holds none (e.g. logging out twice).
    /// </summary>
    public class VeldalinTokenDoesNotExistException : VeldalinException
    {
        public VeldalinTokenDoesNotExistException()
            : base("No access token exists for this client.", HttpStatusCode.Unauthorized)
        {
        }
    }
}
