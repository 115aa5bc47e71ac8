// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Behavior, the untyped base that a BehaviorCollection
// attaches to its element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior
    {
        internal Behavior()
        {
        }

        /// <summary>
        /// Attaches the behavior to the element; a behavior is attached to one element at a time.
        /// </summary>
        public abstract void Attach(DependencyObject dependencyObject);

        public abstract void Detach();
    }
}
