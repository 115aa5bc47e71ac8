using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Imports.Utilities
{
    public static class WindowHelper
    {
        /// <summary>
        /// Re-reads every binding of the element and of the elements below it from its source.
        /// </summary>
        public static void UpdateBindingSources(DependencyObject element)
        {
            var values = element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                BindingOperations.GetBindingExpressionBase(element, values.Current.Property)?.UpdateTarget();
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                UpdateBindingSources(VisualTreeHelper.GetChild(element, i));
            }
        }

        /// <summary>
        /// The nearest visual parent whose type is named <paramref name="typeName"/>, e.g.
        /// "DataGrid"; null when there is none.
        /// </summary>
        public static T FindVisualParentByType<T>(this DependencyObject child, string typeName) where T : DependencyObject
        {
            for (var parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent.GetType().Name == typeName && parent is T found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
