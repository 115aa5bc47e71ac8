// Stand-in for the Prism library: EventAggregator, one event object per event type.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        // UIThread subscribers are called on the thread that made the aggregator (the UI thread,
        // since the app resolves it there).
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    existing = new TEvent { SynchronizationContext = _synchronizationContext };
                    _events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }
}
