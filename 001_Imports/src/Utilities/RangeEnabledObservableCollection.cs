namespace Imports.Utilities;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
{
    public RangeEnabledObservableCollection()
    {
    }

    public RangeEnabledObservableCollection(IEnumerable<T> collection) : base(collection)
    {
    }

    /// <summary>
    /// Raises one Reset notification for the whole batch instead of one Add per item; WPF's
    /// collection views refuse an Add notification that carries more than one item.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        // A null or empty sequence raises no events.
        if (items?.Any() != true) return;

        // The items are materialized once so the loop and the event arguments see the same items.
        var itemsAsList = items.ToList();
        // Throws if called from inside a CollectionChanged handler while other handlers are
        // attached.
        CheckReentrancy();
        
        foreach (T item in itemsAsList)
        {
            Items.Add(item);
        }

        OnPropertyChanged(new(nameof(Count)));
        OnPropertyChanged(new(nameof(Items)));
        OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
    }

    public void RemoveRange(IEnumerable<T> items)
    {
        if (items?.Any() != true) return;

        var itemsAsList = items.ToList();
        CheckReentrancy();

        foreach (T item in itemsAsList)
        {
            // Removes only the first equal occurrence of each item.
            Items.Remove(item);
        }

        OnPropertyChanged(new(nameof(Count)));
        OnPropertyChanged(new(nameof(Items)));
        OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
    }
}
