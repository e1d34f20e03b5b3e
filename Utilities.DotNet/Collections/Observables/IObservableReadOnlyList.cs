using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Utilities.DotNet.Collections.Observables;

/// <summary>
/// A read-only list that raises change notifications, so a view can bind to it.
/// </summary>
public interface IObservableReadOnlyList<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
}
