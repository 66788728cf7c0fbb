// Stands in for Syncfusion.DataSource.Portable (Syncfusion's data source behind SfListView), which no
// registry serves here: it groups a list's items by GroupDescriptor and keeps the grouping current as
// the source collection changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        IEnumerable source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>The items as shown: each group's GroupResult followed by its items, or the items alone when not grouped.</summary>
        public IReadOnlyList<object> DisplayItems { get; private set; } = new object[0];

        public event EventHandler DisplayItemsChanged;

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

        public void Refresh()
        {
            var display = new List<object>();
            Group(source?.Cast<object>().ToList() ?? new List<object>(), 0, display);
            DisplayItems = display;
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        // Items keep their source order inside a group; groups follow the descriptor's Comparer, else first appearance.
        void Group(List<object> items, int level, List<object> display)
        {
            if (level >= GroupDescriptors.Count)
            {
                display.AddRange(items);
                return;
            }
            var descriptor = GroupDescriptors[level];
            IEnumerable<GroupResult> groups = items.GroupBy(descriptor.GetKey).Select(g => new GroupResult(g.Key, g.ToList())).ToList();
            if (descriptor.Comparer != null) groups = groups.OrderBy(g => g, descriptor.Comparer);
            foreach (var group in groups)
            {
                display.Add(group);
                Group(group.Items, level + 1, display);
            }
        }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
        public Func<object, object> KeySelector { get; set; }
        public IComparer<GroupResult> Comparer { get; set; }

        internal object GetKey(object item) =>
            KeySelector != null ? KeySelector(item) : item?.GetType().GetProperty(PropertyName)?.GetValue(item);
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        internal GroupResult(object key, List<object> items)
        {
            Key = key;
            Items = items;
        }

        public object Key { get; }
        public List<object> Items { get; }
    }
}
