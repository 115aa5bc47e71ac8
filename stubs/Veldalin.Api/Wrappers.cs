// Stands in for the Veldalin SDK and service: the response wrapper of the SDK's calls.
using System.Net;
using Veldalin.Api.Models;

namespace Veldalin.Api.Wrappers
{
    public enum ResponseStatus
    {
        None,
    }

    public interface IVeldalinResponse<T>
    {
        T ResponseObject { get; }

        bool IsSuccessful { get; }

        Error Error { get; }
    }

    public class VeldalinResponse<T> : IVeldalinResponse<T>
    {
        public T ResponseObject { get; set; }

        public bool IsSuccessful { get; set; }

        public Error Error { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public ResponseStatus Status { get; set; }

        internal static IVeldalinResponse<T> Success(T responseObject)
        {
            return new VeldalinResponse<T> { ResponseObject = responseObject, IsSuccessful = true };
        }
    }
}
