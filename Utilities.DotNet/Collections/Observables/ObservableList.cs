using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utilities.DotNet.Collections.Observables;

/// <summary>
/// An observable list that can also add several items at once.
/// </summary>
public class ObservableList<T> : ObservableCollection<T>, IObservableReadOnlyList<T>
{
    /// <summary>
    /// Adds the items in order, raising a notification for each.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }
}
