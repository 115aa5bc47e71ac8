// Stand-in for the Prism library: the token Subscribe returns (the app keeps none and never
// unsubscribes).
namespace Prism.Events
{
    public sealed class SubscriptionToken
    {
    }
}
