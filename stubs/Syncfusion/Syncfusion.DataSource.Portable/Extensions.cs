// Stand-in for Syncfusion DataSource extensions (Syncfusion.DataSource.Portable): collection helpers the callers use.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource.Extensions
{
    public static class FunctionalExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
