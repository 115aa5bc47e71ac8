// Stand-in for the Prism library: PubSubEvent<T>, an event with a payload.
using System;

namespace Prism.Events
{
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return AddSubscription(payload => action((TPayload)payload), threadOption);
        }

        public void Publish(TPayload payload)
        {
            PublishToSubscribers(payload);
        }
    }
}
