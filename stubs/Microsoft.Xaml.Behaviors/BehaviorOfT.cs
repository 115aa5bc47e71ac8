// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Behavior<T>, a behavior for elements of type T that
// hooks itself up in OnAttached and unhooks in OnDetaching.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException($"{GetType().Name} is already attached to another element.");
            }

            if (!(dependencyObject is T associatedObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can be attached only to a {typeof(T).Name}.");
            }

            AssociatedObject = associatedObject;
            OnAttached();
        }

        public override void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
