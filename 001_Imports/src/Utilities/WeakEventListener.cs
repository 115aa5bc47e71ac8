using System;

namespace Imports.Utilities
{
    /// <summary>
    /// Handles an event for an instance without keeping that instance alive: once it is
    /// collected, events are no longer passed on.
    /// </summary>
    public class WeakEventListener<TInstance, TSource, TEventArgs> where TInstance : class
    {
        private readonly WeakReference<TInstance> _weakInstance;

        public WeakEventListener(TInstance instance)
        {
            _weakInstance = new WeakReference<TInstance>(instance);
        }

        public Action<TInstance, object, TEventArgs> OnEventAction { get; set; }

        public void OnEvent(object source, TEventArgs eventArgs)
        {
            if (_weakInstance.TryGetTarget(out TInstance target))
            {
                OnEventAction?.Invoke(target, source, eventArgs);
            }
        }
    }
}
