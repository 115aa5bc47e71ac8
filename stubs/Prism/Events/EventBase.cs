// Stand-in for the Prism library: EventBase, the subscriber list and delivery shared by
// PubSubEvent and PubSubEvent<T>.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        internal SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken AddSubscription(Action<object> action, ThreadOption threadOption)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action, threadOption));
            }

            // This token is not tied to its subscription, whereas Prism's token can unsubscribe
            // it.
            return new SubscriptionToken();
        }

        protected void PublishToSubscribers(object payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                var action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    // Without a synchronization context, UIThread actions run on the publisher
                    // thread here, whereas Prism's Subscribe throws instead.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => action(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        private sealed class Subscription
        {
            public Subscription(Action<object> action, ThreadOption threadOption)
            {
                Action = action;
                ThreadOption = threadOption;
            }

            public Action<object> Action { get; }

            public ThreadOption ThreadOption { get; }
        }
    }
}
