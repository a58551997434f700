// Stand-in for Syncfusion DataSource (Syncfusion.DataSource.Portable): filters, sorts and groups its Source into DisplayItems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection { Ascending, Descending }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    public class GroupResult
    {
        public object Key { get; internal set; }
        public IList<object> Items { get; internal set; }
        public int Count => Items.Count;
    }

    public class DataSource : INotifyPropertyChanged
    {
        IEnumerable source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
        public Predicate<object> Filter { get; set; }
        public IList<object> DisplayItems { get; private set; } = new List<object>();

        public IEnumerable Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged old) old.CollectionChanged -= OnSourceChanged;
                source = value;
                if (source is INotifyCollectionChanged now) now.CollectionChanged += OnSourceChanged;
                Refresh();
            }
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        public void RefreshFilter() => Refresh();

        public void Refresh()
        {
            var items = (source ?? new object[0]).Cast<object>().Where(i => Filter == null || Filter(i));
            foreach (var sort in SortDescriptors.Reverse())
                items = sort.Direction == ListSortDirection.Ascending
                    ? items.OrderBy(i => ValueOf(i, sort.PropertyName))
                    : items.OrderByDescending(i => ValueOf(i, sort.PropertyName));
            // Only the first GroupDescriptor groups the items here, and any further descriptors
            // are ignored. Syncfusion's DataSource nests one grouping level per descriptor.
            var group = GroupDescriptors.FirstOrDefault();
            var list = new List<object>();
            if (group == null) list.AddRange(items);
            else
                foreach (var g in items.GroupBy(i => ValueOf(i, group.PropertyName)))
                {
                    list.Add(new GroupResult { Key = g.Key, Items = g.ToList() });
                    list.AddRange(g);
                }
            DisplayItems = list;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
        }

        static object ValueOf(object item, string path) => item?.GetType().GetProperty(path)?.GetValue(item);
    }
}
