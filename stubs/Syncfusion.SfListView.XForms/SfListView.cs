// Stands in for Syncfusion.SfListView.XForms (Syncfusion's SfListView), which no registry serves here.
// The list realizes one row per item through ItemTemplate into a plain Grid (its VisualContainer),
// with group headers from DataSource, taps and user selection, swipe and load-more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum Orientation { Vertical, Horizontal }
    public enum LoadMoreOption { None, Manual, Auto, AutoOnScroll }

    public class SfListView : ContentView
    {
        static BindableProperty CreateProperty<T>(string name, T defaultValue = default, BindingMode mode = BindingMode.OneWay, Action<SfListView> changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfListView), defaultValue, mode, propertyChanged: (b, o, n) => changed?.Invoke((SfListView)b));

        public static readonly BindableProperty ItemsSourceProperty = CreateProperty<object>(nameof(ItemsSource), changed: l => l.DataSource.Source = l.ItemsSource as IEnumerable);
        public static readonly BindableProperty ItemTemplateProperty = CreateProperty<DataTemplate>(nameof(ItemTemplate), changed: l => l.Realize());
        public static readonly BindableProperty SelectedItemProperty = CreateProperty<object>(nameof(SelectedItem), mode: BindingMode.TwoWay, changed: l => l.ShowSelection());
        public static readonly BindableProperty SelectionModeProperty = CreateProperty(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = CreateProperty(nameof(SelectionBackgroundColor), Color.Default, changed: l => l.ShowSelection());
        public static readonly BindableProperty AutoFitModeProperty = CreateProperty(nameof(AutoFitMode), AutoFitMode.None, changed: l => l.Realize());
        public static readonly BindableProperty ItemSizeProperty = CreateProperty(nameof(ItemSize), 40d, changed: l => l.Realize());
        public static readonly BindableProperty FocusBorderColorProperty = CreateProperty(nameof(FocusBorderColor), Color.Default);
        public static readonly BindableProperty OrientationProperty = CreateProperty(nameof(Orientation), Orientation.Vertical, changed: l => l.Realize());
        /// <summary>
        /// Nothing reads IsStickyGroupHeader in this stub, so headers scroll away with their rows
        /// instead of staying pinned as in Syncfusion's list.
        /// </summary>
        public static readonly BindableProperty IsStickyGroupHeaderProperty = CreateProperty<bool>(nameof(IsStickyGroupHeader));
        public static readonly BindableProperty GroupHeaderSizeProperty = CreateProperty(nameof(GroupHeaderSize), 40d, changed: l => l.Realize());
        public static readonly BindableProperty GroupHeaderTemplateProperty = CreateProperty<DataTemplate>(nameof(GroupHeaderTemplate), changed: l => l.Realize());
        public static readonly BindableProperty RightSwipeTemplateProperty = CreateProperty<DataTemplate>(nameof(RightSwipeTemplate));
        public static readonly BindableProperty AllowSwipingProperty = CreateProperty<bool>(nameof(AllowSwiping));
        /// <summary>
        /// IsBusy is only stored; no busy indicator is ever shown, unlike Syncfusion's list.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = CreateProperty<bool>(nameof(IsBusy));
        public static readonly BindableProperty TapCommandProperty = CreateProperty<ICommand>(nameof(TapCommand));
        public static readonly BindableProperty LoadMoreOptionProperty = CreateProperty(nameof(LoadMoreOption), LoadMoreOption.None, changed: l => l.Realize());
        public static readonly BindableProperty LoadMoreCommandProperty = CreateProperty<ICommand>(nameof(LoadMoreCommand), changed: l => l.Realize());
        public static readonly BindableProperty LoadMoreTemplateProperty = CreateProperty<DataTemplate>(nameof(LoadMoreTemplate), changed: l => l.Realize());

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Color FocusBorderColor { get => (Color)GetValue(FocusBorderColorProperty); set => SetValue(FocusBorderColorProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public bool IsStickyGroupHeader { get => (bool)GetValue(IsStickyGroupHeaderProperty); set => SetValue(IsStickyGroupHeaderProperty, value); }
        public double GroupHeaderSize { get => (double)GetValue(GroupHeaderSizeProperty); set => SetValue(GroupHeaderSizeProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
        public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }
        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        public DataTemplate LoadMoreTemplate { get => (DataTemplate)GetValue(LoadMoreTemplateProperty); set => SetValue(LoadMoreTemplateProperty, value); }

        LayoutBase layoutManager;
        public LayoutBase LayoutManager { get => layoutManager; set { layoutManager = value; Realize(); } }

        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        internal readonly VisualContainer Container = new VisualContainer { RowSpacing = 0, ColumnSpacing = 0 };
        readonly ScrollView scroller;

        // Found by name through reflection (PdfAnnotationListView): opens a row's swipe from code.
        SwipeController SwipeController { get; }

        public SfListView()
        {
            SwipeController = new SwipeController(this);
            DataSource.DisplayItemsChanged += (s, e) => Realize();
            Content = scroller = new ScrollView { Content = Container };
        }

        /// <summary>The user's tap on an item: ItemTapped and TapCommand, then selection as SelectionMode allows.</summary>
        public void TapItem(object item)
        {
            var args = new ItemTappedEventArgs(item);
            ItemTapped?.Invoke(this, args);
            if (TapCommand?.CanExecute(args) == true) TapCommand.Execute(args);
            if (SelectionMode == SelectionMode.None) return;
            var old = SelectedItem;
            // Multiple acts like SingleDeselect here: at most one item stays selected and no
            // collection of selected items is kept, unlike Syncfusion's Multiple mode, which keeps
            // every tapped item selected.
            var deselect = SelectionMode != SelectionMode.Single && Equals(old, item);
            if (!deselect && Equals(old, item)) return;
            SelectedItem = deselect ? null : item;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(
                deselect ? new List<object>() : new List<object> { item }, old == null ? new List<object>() : new List<object> { old }));
        }

        /// <summary>Runs LoadMoreCommand when it can run (the load-more row's tap).</summary>
        public void LoadMore()
        {
            if (LoadMoreCommand?.CanExecute(null) == true) LoadMoreCommand.Execute(null);
        }

        public void RefreshView() => Realize();

        /// <summary>
        /// The range and canReload arguments are ignored and every row is rebuilt, whereas
        /// Syncfusion's SfListView refreshes only the given items.
        /// </summary>
        public void RefreshListViewItem(int startIndex = -1, int endIndex = -1, bool canReload = false) => Realize();

        /// <summary>
        /// canAnimate is ignored, and every open swipe view is taken off at once with no reset
        /// animation, as Syncfusion's list would use.
        /// </summary>
        public void ResetSwipe(bool canAnimate = true)
        {
            foreach (var swipe in Container.Children.OfType<SwipeView>().ToList()) Container.Children.Remove(swipe);
        }

        internal void Swipe(ListViewItemInfoBase info, double offset)
        {
            if (!AllowSwiping) return;
            var started = new SwipeStartedEventArgs(info.ItemData);
            SwipeStarted?.Invoke(this, started);
            if (started.Cancel) return;
            ResetSwipe(false);
            var row = Container.Children.OfType<ListViewItem>().FirstOrDefault(r => r.ListViewItemInfo == info);
            // A move to the left (positive offset) shows RightSwipeTemplate over the row.
            if (row != null && offset > 0 && RightSwipeTemplate != null)
            {
                // The swipe template is laid over the row at once in the same grid cell; the item
                // itself neither slides nor follows the finger, as it does in Syncfusion's list.
                var swipe = new SwipeView { BindingContext = info.ItemData, Content = Create(RightSwipeTemplate, info.ItemData) };
                Grid.SetRow(swipe, Grid.GetRow(row));
                Grid.SetColumn(swipe, Grid.GetColumn(row));
                Container.Children.Add(swipe);
            }
            else offset = 0;
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(info.ItemData, offset));
        }

        View Create(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent();
            return content is ViewCell cell ? cell.View : content as View ?? new Label { Text = Convert.ToString(item, CultureInfo.CurrentCulture) };
        }

        // Rebuilds every row: group headers span a line, items fill GridLayout.SpanCount cells per line.
        void Realize()
        {
            // Every display item gets its own view on each rebuild, with no row recycling, unlike
            // Syncfusion's SfListView, which virtualizes and realizes only the rows in view.
            Container.Children.Clear();
            Container.RowDefinitions.Clear();
            Container.ColumnDefinitions.Clear();
            var horizontal = Orientation == Orientation.Horizontal;
            scroller.Orientation = horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            var span = Math.Max(1, (LayoutManager as GridLayout)?.SpanCount ?? 1);
            var itemLength = AutoFitMode == AutoFitMode.None ? new GridLength(ItemSize) : GridLength.Auto;
            var lines = new List<GridLength>();
            var cell = 0;
            foreach (var entry in DataSource.DisplayItems)
            {
                var header = entry is GroupResult;
                if (cell > 0 && (header || cell == span)) cell = 0;
                if (cell == 0) lines.Add(header ? new GridLength(GroupHeaderSize) : itemLength);
                View view = header
                    ? new ContentView { BindingContext = entry, Content = Create(GroupHeaderTemplate, entry) }
                    : new ListViewItem(this, entry, Create(ItemTemplate, entry));
                Place(view, lines.Count - 1, cell, header ? span : 1, horizontal);
                cell = header ? 0 : cell + 1;
            }
            // Only a tap on this footer runs LoadMore. Auto and AutoOnScroll never load when the
            // end is reached, and without a LoadMoreTemplate no footer appears at all.
            // Syncfusion's list loads on its own in those modes and has a built-in load-more view.
            if (LoadMoreOption != LoadMoreOption.None && LoadMoreTemplate != null && LoadMoreCommand?.CanExecute(null) == true)
            {
                var footer = Create(LoadMoreTemplate, null);
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => LoadMore();
                footer.GestureRecognizers.Add(tap);
                lines.Add(GridLength.Auto);
                Place(footer, lines.Count - 1, 0, span, horizontal);
            }
            foreach (var length in lines)
                if (horizontal) Container.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
                else Container.RowDefinitions.Add(new RowDefinition { Height = length });
            for (var i = 0; i < span; i++)
                if (horizontal) Container.RowDefinitions.Add(new RowDefinition());
                else Container.ColumnDefinitions.Add(new ColumnDefinition());
            ShowSelection();
        }

        void Place(View view, int line, int cell, int cells, bool horizontal)
        {
            Grid.SetRow(view, horizontal ? cell : line);
            Grid.SetColumn(view, horizontal ? line : cell);
            if (horizontal) Grid.SetRowSpan(view, cells); else Grid.SetColumnSpan(view, cells);
            Container.Children.Add(view);
        }

        void ShowSelection()
        {
            foreach (var row in Container.Children.OfType<ListViewItem>())
                row.BackgroundColor = SelectionMode != SelectionMode.None && SelectedItem != null && Equals(row.ListViewItemInfo.ItemData, SelectedItem)
                    ? SelectionBackgroundColor : Color.Default;
        }
    }

    /// <summary>One realized item row; a tap on it is the user's tap on the item.</summary>
    public class ListViewItem : ContentView
    {
        internal ListViewItem(SfListView list, object item, View content)
        {
            ListViewItemInfo = new ListViewItemInfoBase { ItemData = item };
            BindingContext = item;
            Content = content;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => list.TapItem(item);
            GestureRecognizers.Add(tap);
        }

        internal ListViewItemInfoBase ListViewItemInfo { get; }
    }

    public class ListViewItemInfoBase
    {
        public object ItemData { get; internal set; }
        internal int InitialPosition { get; set; }
    }

    class SwipeController
    {
        readonly SfListView list;
        public SwipeController(SfListView list) => this.list = list;

        // A touch moved to point.X from the row's InitialPosition swipes the row by the difference.
        public void ProcessTouchMove(ListViewItemInfoBase itemInfo, Point point) => list.Swipe(itemInfo, itemInfo.InitialPosition - point.X);
    }

    public class SwipeView : ContentView { }

    public class VisualContainer : Grid { }

    public abstract class LayoutBase : BindableObject { }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 2;
    }

    public class LoadMoreIndicator : ActivityIndicator { }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) => ItemData = itemData;
        public object ItemData { get; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class SwipeStartedEventArgs : CancelEventArgs
    {
        public SwipeStartedEventArgs(object itemData) => ItemData = itemData;
        public object ItemData { get; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object itemData, double swipeOffset)
        {
            ItemData = itemData;
            SwipeOffset = swipeOffset;
        }

        public object ItemData { get; }
        public double SwipeOffset { get; set; }
    }
}

namespace Syncfusion.ListView.XForms.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public static class SfListViewHelper
    {
        public static VisualContainer GetVisualContainer(SfListView listView) => listView.Container;
    }
}
