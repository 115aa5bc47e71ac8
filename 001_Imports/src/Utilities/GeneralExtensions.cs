/*
 * Subscribes a callback to one property's change notifications, with the property picked by a
 * lambda rather than a string. Both public overloads funnel into _ObservePropertyChanged, which
 * extracts the property name from the expression and registers a WeakEventListener handler on
 * PropertyChanged that filters events by that name.
 */
namespace Imports.Utilities;

using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

public static class GeneralExtensions
{
    public static void ObservePropertyChanged<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> propertyLambda, Action<PropertyChangedEventArgs> propertyChanged)
        where TSource : class, INotifyPropertyChanged
    {
        _ObservePropertyChanged(source: source, propertyLambda: propertyLambda, propertyChangedWithEventArgs: propertyChanged);
    }

    public static void ObservePropertyChanged<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> propertyLambda, Action propertyChanged)
        where TSource : class, INotifyPropertyChanged
    {
        _ObservePropertyChanged(source: source, propertyLambda: propertyLambda, propertyChanged: propertyChanged);
    }

    internal static void _ObservePropertyChanged<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> propertyLambda, Action<PropertyChangedEventArgs> propertyChangedWithEventArgs = null, Action propertyChanged = null)
        where TSource : class, INotifyPropertyChanged
    {
        // First we need to get the property name

        MemberExpression memberExpression = null;

        // A Convert node appears when a value-type property is boxed to match TProperty, as in x
        // => (object)x.Count, so the member access is unwrapped from it.
        if (propertyLambda.Body.NodeType == ExpressionType.Convert)
        {
            memberExpression = ((UnaryExpression)propertyLambda.Body).Operand as MemberExpression;
        }
        else if (propertyLambda.Body.NodeType == ExpressionType.MemberAccess)
        {
            memberExpression = propertyLambda.Body as MemberExpression;
        }
        else
        {
            throw new InvalidOperationException("Given type is not a property");
        }

        // The lambda must be a direct property access, because a field access makes this cast
        // throw.
        var property = (PropertyInfo)memberExpression.Member;
        string propertyName = property.Name;

        var weakEventListener = new WeakEventListener<TSource, object, PropertyChangedEventArgs>(source)
        {
            OnEventAction = (instance, originalSource, eventArgs) =>
            {
                // Only an exact name match triggers the callbacks, so a null or empty
                // PropertyName, which signals that all properties changed, is ignored.
                if (eventArgs.PropertyName == propertyName)
                {
                    // Trigger event
                    propertyChanged?.Invoke();
                    propertyChangedWithEventArgs?.Invoke(eventArgs);
                }
            }
        };

        // Each call adds another subscription, and nothing is returned to remove it.
        source.PropertyChanged += weakEventListener.OnEvent;
    }
}
