// Stand-in for Syncfusion SfListView (Syncfusion.SfListView.XForms): a scrolling grid of views made from ItemTemplate over DataSource.DisplayItems, once the list is shown; a tap selects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum Orientation { Vertical, Horizontal }
    /// <summary>
    /// Syncfusion's enum also has SingleDeselect, where a second tap clears the selection. That
    /// value is absent here, and in Single mode a second tap leaves the selection as it is.
    /// </summary>
    public enum SelectionMode { None, Single, Multiple }
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class ListViewLoadedEventArgs : EventArgs { }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; internal set; }
        public IList<object> RemovedItems { get; internal set; }
    }

    public class ItemSelectionChangingEventArgs : ItemSelectionChangedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public abstract class LayoutBase : BindableObject
    {
        internal SfListView ListView;
    }

    public class LinearLayout : LayoutBase { }

    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2, propertyChanged: (b, o, n) => ((GridLayout)b).ListView?.Refresh());
        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }

        public void ScrollToRowIndex(int rowIndex, ScrollToPosition position, bool disableAnimation) =>
            ListView?.ScrollTo(v => (ListView.Orientation == Orientation.Vertical ? Grid.GetRow(v) : Grid.GetColumn(v)) == rowIndex, position, disableAnimation);
    }

    public class SfListView : ContentView
    {
        static BindableProperty Create<T>(string name, T value = default, BindingMode mode = BindingMode.OneWay, bool refresh = true) =>
            BindableProperty.Create(name, typeof(T), typeof(SfListView), value, mode, propertyChanged: refresh ? (b, o, n) => ((SfListView)b).OnChanged(name) : (BindableProperty.BindingPropertyChangedDelegate)null);

        public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ItemTemplateProperty = Create<DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty SelectedItemTemplateProperty = Create<DataTemplate>(nameof(SelectedItemTemplate));
        public static readonly BindableProperty HeaderTemplateProperty = Create<DataTemplate>(nameof(HeaderTemplate));
        public static readonly BindableProperty FooterTemplateProperty = Create<DataTemplate>(nameof(FooterTemplate));
        public static readonly BindableProperty GroupHeaderTemplateProperty = Create<DataTemplate>(nameof(GroupHeaderTemplate));
        public static readonly BindableProperty LayoutManagerProperty = Create<LayoutBase>(nameof(LayoutManager));
        public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), Orientation.Vertical);
        public static readonly BindableProperty SelectedItemProperty = Create<object>(nameof(SelectedItem), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = Create(nameof(SelectionBackgroundColor), Color.Default);
        /// <summary>
        /// Focus border colour and thickness are only stored, and this stub draws no focus border.
        /// </summary>
        public static readonly BindableProperty FocusBorderColorProperty = Create(nameof(FocusBorderColor), Color.Default, refresh: false);
        public static readonly BindableProperty FocusBorderThicknessProperty = Create(nameof(FocusBorderThickness), new Thickness(), refresh: false);
        public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), 40d);
        public static readonly BindableProperty ItemSpacingProperty = Create(nameof(ItemSpacing), new Thickness());
        public static readonly BindableProperty AutoFitModeProperty = Create(nameof(AutoFitMode), AutoFitMode.None);
        /// <summary>
        /// The sticky-header flags and AllowValueChangeOnLongPress are only stored. Headers here
        /// scroll away with the items, and long presses are not handled, unlike in Syncfusion's
        /// SfListView.
        /// </summary>
        public static readonly BindableProperty IsStickyHeaderProperty = Create(nameof(IsStickyHeader), false, refresh: false);
        public static readonly BindableProperty IsStickyGroupHeaderProperty = Create(nameof(IsStickyGroupHeader), false, refresh: false);
        public static readonly BindableProperty AllowValueChangeOnLongPressProperty = Create(nameof(AllowValueChangeOnLongPress), false, refresh: false);
        public static readonly BindableProperty ItemClickCommandProperty = Create<ICommand>(nameof(ItemClickCommand), refresh: false);
        public static readonly BindableProperty ItemSelectedCommandProperty = Create<ICommand>(nameof(ItemSelectedCommand), refresh: false);

        DataSource.DataSource dataSource;
        bool loaded;

        public SfListView()
        {
            DataSource = new DataSource.DataSource();
            SelectedItems.CollectionChanged += (s, e) => Refresh();
        }

        public event EventHandler<ListViewLoadedEventArgs> Loaded;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemTappedEventArgs> ItemDoubleTapped;
        public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public Color FocusBorderColor { get => (Color)GetValue(FocusBorderColorProperty); set => SetValue(FocusBorderColorProperty, value); }
        public Thickness FocusBorderThickness { get => (Thickness)GetValue(FocusBorderThicknessProperty); set => SetValue(FocusBorderThicknessProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public bool IsStickyHeader { get => (bool)GetValue(IsStickyHeaderProperty); set => SetValue(IsStickyHeaderProperty, value); }
        public bool IsStickyGroupHeader { get => (bool)GetValue(IsStickyGroupHeaderProperty); set => SetValue(IsStickyGroupHeaderProperty, value); }
        public bool AllowValueChangeOnLongPress { get => (bool)GetValue(AllowValueChangeOnLongPressProperty); set => SetValue(AllowValueChangeOnLongPressProperty, value); }
        public ICommand ItemClickCommand { get => (ICommand)GetValue(ItemClickCommandProperty); set => SetValue(ItemClickCommandProperty, value); }
        public ICommand ItemSelectedCommand { get => (ICommand)GetValue(ItemSelectedCommandProperty); set => SetValue(ItemSelectedCommandProperty, value); }
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public DataSource.DataSource DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource != null) dataSource.PropertyChanged -= OnDisplayItemsChanged;
                dataSource = value;
                dataSource.PropertyChanged += OnDisplayItemsChanged;
                dataSource.Source = ItemsSource;
            }
        }

        void OnDisplayItemsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Refresh();

        void OnChanged(string name)
        {
            if (name == nameof(ItemsSource)) DataSource.Source = ItemsSource;
            else if (name == nameof(SelectedItem))
            {
                if (SelectedItem == null) SelectedItems.Clear();
                else if (!SelectedItems.Contains(SelectedItem)) { SelectedItems.Clear(); SelectedItems.Add(SelectedItem); }
            }
            else
            {
                if (name == nameof(LayoutManager) && LayoutManager != null) LayoutManager.ListView = this;
                Refresh();
            }
        }

        public void RefreshView() => Refresh();

        public void ScrollTo(object item, ScrollToPosition position, bool disableAnimation) => ScrollTo(v => v.BindingContext == item, position, disableAnimation);

        internal void ScrollTo(Func<View, bool> match, ScrollToPosition position, bool disableAnimation)
        {
            if (Content is ScrollView scroll && scroll.Content is Grid grid && grid.Children.FirstOrDefault(match) is View view)
                scroll.ScrollToAsync(view, (Xamarin.Forms.ScrollToPosition)position, !disableAnimation);
        }

        // The list makes its item views as it is laid out: while it, or a view it is in, is hidden it makes none, and makes them once that is shown.
        bool Hidden()
        {
            var hidden = false;
            for (var element = (Element)this; element != null; element = element.Parent)
                if (element is VisualElement view)
                {
                    view.PropertyChanged -= OnShown;
                    if (!view.IsVisible) { hidden = true; view.PropertyChanged += OnShown; }
                }
            return hidden;
        }

        void OnShown(object sender, System.ComponentModel.PropertyChangedEventArgs e) { if (e.PropertyName == nameof(IsVisible)) Refresh(); }

        /// <summary>
        /// Every call rebuilds all item views from their templates, including calls caused by a
        /// selection change, so any state held in those views is lost. Syncfusion's list reuses its
        /// views and updates the selection in place.
        /// </summary>
        internal void Refresh()
        {
            if (Hidden()) return;
            var vertical = Orientation == Orientation.Vertical;
            var span = Math.Max(1, (LayoutManager as GridLayout)?.SpanCount ?? 1);
            var panel = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            int index = 0;
            void Add(View view, bool fullLine)
            {
                if (fullLine && index % span != 0) index += span - index % span;
                int line = index / span, place = index % span;
                Grid.SetRow(view, vertical ? line : place);
                Grid.SetColumn(view, vertical ? place : line);
                if (fullLine) { if (vertical) Grid.SetColumnSpan(view, span); else Grid.SetRowSpan(view, span); }
                panel.Children.Add(view);
                index += fullLine ? span : 1;
            }
            if (HeaderTemplate != null) Add(Make(HeaderTemplate, BindingContext), true);
            foreach (var item in DataSource.DisplayItems)
            {
                if (item is GroupResult)
                {
                    if (GroupHeaderTemplate != null) Add(Make(GroupHeaderTemplate, item), true);
                    continue;
                }
                var selected = SelectedItems.Contains(item);
                var view = Make(selected ? SelectedItemTemplate ?? ItemTemplate : ItemTemplate, item);
                if (selected && SelectionBackgroundColor != Color.Default) view.BackgroundColor = SelectionBackgroundColor;
                view.Margin = ItemSpacing;
                if (AutoFitMode == AutoFitMode.None) { if (vertical) view.HeightRequest = ItemSize; else view.WidthRequest = ItemSize; }
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => OnItemTapped(item);
                var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
                doubleTap.Tapped += (s, e) => ItemDoubleTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
                view.GestureRecognizers.Add(tap);
                view.GestureRecognizers.Add(doubleTap);
                Add(view, false);
            }
            if (FooterTemplate != null) Add(Make(FooterTemplate, BindingContext), true);
            // A new ScrollView replaces the old one on each refresh, so the scroll position goes
            // back to the start after a tap or any other change. Syncfusion's list keeps its
            // position.
            Content = new ScrollView { Orientation = vertical ? ScrollOrientation.Vertical : ScrollOrientation.Horizontal, Content = panel };
            if (!loaded && DataSource.DisplayItems.Count > 0)
            {
                loaded = true;
                Loaded?.Invoke(this, new ListViewLoadedEventArgs());
            }
        }

        static View Make(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, null);
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        void OnItemTapped(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
            if (ItemClickCommand?.CanExecute(item) == true) ItemClickCommand.Execute(item);
            if (SelectionMode == SelectionMode.None) return;
            var multiple = SelectionMode == SelectionMode.Multiple;
            var removed = multiple ? (SelectedItems.Contains(item) ? new List<object> { item } : new List<object>()) : SelectedItems.Where(i => i != item).ToList();
            var added = removed.Contains(item) || SelectedItems.Contains(item) ? new List<object>() : new List<object> { item };
            var changing = new ItemSelectionChangingEventArgs { AddedItems = added, RemovedItems = removed };
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel || added.Count + removed.Count == 0) return;
            foreach (var i in removed) SelectedItems.Remove(i);
            foreach (var i in added) SelectedItems.Add(i);
            SelectedItem = multiple ? SelectedItems.LastOrDefault() : item;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added, RemovedItems = removed });
            if (ItemSelectedCommand?.CanExecute(item) == true) ItemSelectedCommand.Execute(item);
        }
    }
}
