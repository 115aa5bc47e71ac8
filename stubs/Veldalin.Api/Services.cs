// Stands in for the Veldalin SDK and service: the SDK's service and request-handler types, which
// the app registers in its container and never resolves.
namespace Veldalin.Api.Services
{
    public interface IVeldalinService
    {
    }

    public class VeldalinService : IVeldalinService
    {
    }
}

namespace Veldalin.Api.RequestHandlers
{
    public interface IRequestHandler
    {
    }

    public class VeldalinRequestHandler : IRequestHandler
    {
    }
}
