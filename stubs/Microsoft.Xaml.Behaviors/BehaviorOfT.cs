// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Behavior<T>, a behavior for elements of type T that
// hooks itself up in OnAttached. Nothing here removes a behavior, so OnDetaching is only there
// for the behaviors to override.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
