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

        public abstract void Attach(DependencyObject dependencyObject);
    }
}
