// Stand-in for UnityWeld's ObservableList<T>: a list that raises CollectionChanged for bound collections.
using System.Collections.ObjectModel;

namespace UnityWeld.Binding
{
    public class ObservableList<T> : ObservableCollection<T> { }
}
