// Stand-in for the Prism library: the event aggregator the view models publish and subscribe
// through.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>
        /// Gives the one event object of the type, the same on every call.
        /// </summary>
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }
}
