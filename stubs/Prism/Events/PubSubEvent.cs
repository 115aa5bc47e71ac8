// Stand-in for the Prism library: PubSubEvent, an event without payload.
using System;

namespace Prism.Events
{
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
        {
            // The action is held strongly here, whereas Prism keeps such subscribers weakly by
            // default.
            return AddSubscription(_ => action(), threadOption);
        }

        public void Publish()
        {
            PublishToSubscribers(null);
        }
    }
}
