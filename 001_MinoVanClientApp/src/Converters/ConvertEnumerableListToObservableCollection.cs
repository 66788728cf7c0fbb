/*
 * An extension method that copies any sequence, in enumeration order, into a new
 * ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MinoVan.Client.App.Converters
{
    public static class ConvertEnumerableListToObservableCollection
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerableList)
        {
            // A null source yields null rather than an empty collection, so callers must check the
            // result.
            if (enumerableList != null)
            {
                var col = new ObservableCollection<T>();
                foreach (var cur in enumerableList)
                {
                    col.Add(cur);
                }
                return col;
            }
            return null;
        }
    }
}
