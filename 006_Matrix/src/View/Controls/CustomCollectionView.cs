/*
 * Shows the items of a list inside a scrolling view, laid out on a single Grid either as one line
 * of fixed-size tracks or as a grid whose cross axis is split into SpanCount equal tracks.
 * Changing ItemsSource, LayoutType or Orientation, or SpanCount in Grid layout, rebuilds the whole
 * grid through DrawView, while ItemSpacing and Padding adjust the existing grid in place. Each
 * item view comes from ItemTemplate or SelectedItemTemplate, depending on whether the item is in
 * SelectedItems. It is wrapped in a cell cached in Cells under its item and given one tap
 * recognizer that every item view shares. A tap raises ItemTapped and then a cancelable
 * SelectionChanging, then applies the rules of the current SelectionMode. Setting SelectedItem
 * adds the item to SelectedItems, swaps its cell to the selected template and raises
 * SelectionChanged.
 */
using Matrix.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    using View = Xamarin.Forms.View;

    public class CustomCollectionView : ScrollView
    {
        #region Variables

        /// <summary>
        /// Becomes the ScrollView's Content only when DrawView runs; until then the control shows
        /// nothing.
        /// </summary>
        private Grid _mainGrid;

        /// <summary>
        /// Raises PropertyChanged only when a different Grid instance is assigned.
        /// </summary>
        internal Grid MainGrid
        {
            get => _mainGrid;
            set
            {
                if (value == _mainGrid)
                {
                    return;
                }

                _mainGrid = value;

                OnPropertyChanged(nameof(MainGrid));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a different list rebuilds the view. The draw methods cast the list to
        /// IEnumerable&lt;object&gt;, so it must also be that, as a List of any reference type is.
        /// </summary>
        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Called from the SelectedItem change callback with the new value. Null and items already
        /// selected stop here without a redraw. Otherwise the item is added to SelectedItems, which
        /// is created as a List&lt;object&gt; when unset and must be a List&lt;object&gt; for the
        /// cast below. Its cell then switches to the selected template. Membership uses == on
        /// object, which is reference equality, so a boxed value type never matches an earlier box.
        /// </summary>
        void OnSelectedItemChanged(object selectedItem)
        {
            if (selectedItem is null) return;

            if (SelectedItems?.Any(element => element == selectedItem) == true) return;

            SelectedItems = SelectedItems ?? new List<object>();

            if (!SelectedItems.Any(element => element == selectedItem))
            {
                ((List<object>)SelectedItems).Add(selectedItem);
            }

            RefreshItemView(selectedItem, "Select");
        }

        /// <summary>
        /// A change callback runs on every different value, including null. It raises
        /// SelectionChanged with the whole SelectedItems, so setting null clears only this property
        /// and leaves the list as it was.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Has no change callback: assigning a new list does not redraw or restyle cells. It only
        /// affects which template GetTemplateView picks on the next draw.
        /// </summary>
        public IEnumerable<object> SelectedItems
        {
            get => (IEnumerable<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Read at tap time; defaults to Single.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Must produce a View. If it is unset, selected items get no view: they are skipped when
        /// drawn, and selecting one leaves its cell content unchanged.
        /// </summary>
        public DataTemplate SelectedItemTemplate
        {
            get => (DataTemplate)GetValue(SelectedItemTemplateProperty);
            set => SetValue(SelectedItemTemplateProperty, value);
        }

        /// <summary>
        /// Fixed length of each track along the scroll axis, 50 by default. It is also the divisor
        /// SizeChanged uses to derive SpanCount. Changing it does not redraw by itself.
        /// </summary>
        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public LayoutType LayoutType
        {
            get => (LayoutType)GetValue(LayoutTypeProperty);
            set => SetValue(LayoutTypeProperty, value);
        }

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Number of equal-width tracks across the scroll axis in Grid layout, 1 by default. Values
        /// from SizeChanged are always at least 1.
        /// </summary>
        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }

        public double ItemSpacing
        {
            get => (double)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        /// <summary>
        /// Hides ScrollView.Padding; the value is applied to MainGrid, so it pads the items inside
        /// the scrolling area.
        /// </summary>
        public new Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// One recognizer instance, created lazily by the template getters, is attached to every
        /// item view. The handler tells items apart by the sender's BindingContext.
        /// </summary>
        TapGestureRecognizer _tapGesture { get; set; }
        TapGestureRecognizer _selectionTapGesture { get; set; }
        TapGestureRecognizer _deselectionTapGesture { get; set; }

        /// <summary>
        /// Maps each item to its cell wrapper, so a redraw reuses the same cell for an item, and
        /// RefreshItemView can find it to swap its content. No method here removes entries. Equal
        /// items in ItemsSource share one key and therefore one cell.
        /// </summary>
        internal Dictionary<object, CustomCollectionViewCell> Cells { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Cells and MainGrid must exist before any bindable property callback runs, because those
        /// callbacks call DrawView, SetItemSpacing or touch MainGrid.Padding directly.
        /// </summary>
        public CustomCollectionView()
        {
            Cells = Cells ?? new Dictionary<object, CustomCollectionViewCell>();

            MainGrid = MainGrid ?? new Grid();

            SizeChanged += CustomCollectionView_SizeChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Derives SpanCount from the control width: Width 360 and ItemSize 50 give 7.2, truncated
        /// to 7. Width 40 gives 0.8, below 1, so SpanCount keeps its value. A changed SpanCount
        /// redraws only in Grid layout, and the width is used whatever the orientation.
        /// </summary>
        private void CustomCollectionView_SizeChanged(object sender, EventArgs e)
        {
            double result = Width / ItemSize;

            if (result >= 1)
            {
                SpanCount = (int)result;
            }
        }

        /// <summary>
        /// ItemTapped is raised for every tap, before any selection handling and even when
        /// SelectionMode is None.
        /// </summary>
        public event ItemEventHandler ItemTapped;
        public event ItemEventHandler ItemDoubleTapped;

        public event ItemEventHandler ItemSelected;
        public event ItemEventHandler ItemDeselected;
        /// <summary>
        /// Raised before selection rules apply; setting Cancel on its args leaves the selection
        /// untouched.
        /// </summary>
        public event SelectionChangingEventHandler SelectionChanging;
        public event ItemsEventHandler SelectionChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds everything from scratch. The draw methods only add tracks and children, so
        /// without the clearing below they would pile up on each redraw. Cells survive in the Cells
        /// cache and are re-added.
        /// </summary>
        private void DrawView()
        {
            MainGrid = MainGrid ?? new Grid();

            MainGrid.Children.Clear();
            MainGrid.RowDefinitions.Clear();
            MainGrid.ColumnDefinitions.Clear();

            // Keeps the ScrollView's scroll axis in step with the stacking axis before the tracks
            // are built.
            SetOrientation();

            switch (LayoutType)
            {
                case LayoutType.Linear:
                    DrawLinearView();
                    break;
                case LayoutType.Grid:
                    DrawGridView();
                    break;
            }

            // Spacing depends on LayoutType and Orientation, so it is reapplied after every
            // rebuild.
            SetItemSpacing(ItemSpacing);

            Content = MainGrid;
        }

        /// <summary>
        /// Adds one track of ItemSize per drawn item along the scroll axis. Horizontal puts item i
        /// at column i, row 0; vertical puts it at column 0, row i. An item whose template yields
        /// no view is skipped and gets no track.
        /// </summary>
        private void DrawLinearView()
        {
            if (ItemsSource is null || ItemsSource?.Count < 1)
            {
                return;
            }

            for (int i = 0; i < ItemsSource.Count; i++)
            {
                object item = ((IEnumerable<object>)ItemsSource).ElementAt(i);

                View itemView = GetTemplateView(item);

                if (itemView is null) continue;

                switch (Orientation)
                {
                    case StackOrientation.Horizontal:
                        MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(ItemSize, GridUnitType.Absolute) });

                        PlaceItemView(itemView, i, 0);
                        break;
                    case StackOrientation.Vertical:
                        MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ItemSize, GridUnitType.Absolute) });

                        PlaceItemView(itemView, 0, i);
                        break;
                }
            }
        }

        /// <summary>
        /// Vertical grid: columnCount rows of ItemSize height and SpanCount star-sized columns. Slots
        /// are filled across each row before moving on.
        /// </summary>
        private void DrawVerticalGridView()
        {
            int rowCount = SpanCount;

            // Rows needed to hold all items SpanCount per row: 7 items with SpanCount 3 give
            // ceil(2.33) = 3.
            double columnCount = Math.Ceiling((double)ItemsSource.Count / SpanCount);

            for (int i = 0; i < columnCount; i++)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ItemSize, GridUnitType.Absolute) });
            }

            for (int i = 0; i < rowCount; i++)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            }

            int itemIndex = 0;

            // PlaceItemView takes column then row, so the inner variable named row picks the grid
            // column. With 7 items and SpanCount 3, items 0-2 fill row 0, items 3-5 fill row 1,
            // and item 6 sits at column 0 of row 2. An item without a view still uses up its slot.
            for (int column = 0; column < columnCount; column++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    if (itemIndex < ItemsSource.Count)
                    {
                        object item = ((IEnumerable<object>)ItemsSource).ElementAt(itemIndex);

                        View itemView = GetTemplateView(item);

                        PlaceItemView(itemView, row, column);

                        itemIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal grid: SpanCount star rows and columnCount columns of ItemSize width. Slots are
        /// filled across each row index first.
        /// </summary>
        private void DrawHorizontalGridView()
        {
            int rowCount = SpanCount;

            // Columns of ItemSize needed: 7 items with SpanCount 2 give ceil(3.5) = 4.
            double columnCount = Math.Ceiling((double)ItemsSource.Count / SpanCount);

            for (int i = 0; i < rowCount; i++)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            }

            for (int i = 0; i < columnCount; i++)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(ItemSize, GridUnitType.Absolute) });
            }

            int itemIndex = 0;

            // The inner variable named row is passed as the grid column. With 7 items and
            // SpanCount 2, items 0-3 take columns 0-3 of row 0, and items 4-6 take columns 0-2 of
            // row 1.
            for (int column = 0; column < rowCount; column++)
            {
                for (int row = 0; row < columnCount; row++)
                {
                    if (itemIndex < ItemsSource.Count)
                    {
                        object item = ((IEnumerable<object>)ItemsSource).ElementAt(itemIndex);

                        View itemView = GetTemplateView(item);

                        PlaceItemView(itemView, row, column);

                        itemIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null source leaves the grid with no tracks. Otherwise the vertical or
        /// horizontal variant is chosen by Orientation.
        /// </summary>
        private void DrawGridView()
        {
            if (ItemsSource is null || ItemsSource?.Count < 1)
            {
                return;
            }

            switch (Orientation)
            {
                case StackOrientation.Vertical:
                    DrawVerticalGridView();
                    break;
                case StackOrientation.Horizontal:
                    DrawHorizontalGridView();
                    break;
            }
        }

        /// <summary>
        /// Removes an item from UI.
        /// </summary>
        /// <param name="itemView"></param>
        internal void RemoveItemView(View itemView)
        {
            MainGrid.Children.Remove(itemView);
        }

        /// <summary>
        /// Needs the view's BindingContext, which the template getters set to the item, to find or
        /// create that item's cell. The cell's Content is replaced and the cell is added at the
        /// given column and row.
        /// </summary>
        private void PlaceItemView(View itemView, int column, int row)
        {
            if (itemView?.BindingContext is null) return;

            var item = itemView.BindingContext;

            CustomCollectionViewCell cell = null;

            if (!Cells.ContainsKey(item))
            {
                cell = new CustomCollectionViewCell() { BindingContext = item };

                Cells.Add(item, cell);
            } 
            else
            {
                cell = Cells[item];
            }

            if (cell is null) return;

            cell.Content = itemView;

            MainGrid.Children.Add(cell, column, row);
        }

        /// <summary>
        /// Swaps the content of an already drawn item's cell for a fresh view: "Select" uses
        /// SelectedItemTemplate and "Deselect" uses ItemTemplate, and any other action does
        /// nothing. Items with no cell yet are ignored. Their template is chosen from SelectedItems
        /// when they are next drawn.
        /// </summary>
        private void RefreshItemView(object item, string action)
        {
            if (item is null || string.IsNullOrWhiteSpace(action)) return;

            if (Cells.ContainsKey(item))
            {
                View itemView = null;

                switch (action)
                {
                    case "Select":
                        itemView = GetSelectedItemTemplateView(item);
                        break;
                    case "Deselect":
                        itemView = GetItemTemplateView(item);
                        break;
                }

                if (itemView is null) return;

                Cells[item].Content = itemView;
            }
        }

        /// <summary>
        /// Reads the old view's grid position before removing it, then places the new view in the
        /// same column and row. Null views, or the same view twice, change nothing.
        /// </summary>
        private void ReplaceItemView(View oldItemView, View newItemView)
        {
            if (oldItemView is null || newItemView is null || oldItemView == newItemView)
            {
                return;
            }

            int column = Grid.GetColumn(oldItemView);
            int row = Grid.GetRow(oldItemView);

            RemoveItemView(oldItemView);

            PlaceItemView(newItemView, column, row);
        }

        /// <summary>
        /// Grid children are cells whose BindingContext is the item, so the first child holding the
        /// item by reference is the one replaced.
        /// </summary>
        private void SelectItemView(object selectedItem)
        {
            View itemView = MainGrid?.Children?.FirstOrDefault(element => element.BindingContext == selectedItem);

            if (itemView is null) return;

            View selectedItemView = GetSelectedItemTemplateView(selectedItem);

            ReplaceItemView(itemView, selectedItemView);
        }

        private void SetOrientation()
        {
            switch (Orientation)
            {
                case StackOrientation.Vertical:
                    base.Orientation = ScrollOrientation.Vertical;
                    break;
                case StackOrientation.Horizontal:
                    base.Orientation = ScrollOrientation.Horizontal;
                    break;
            }
        }

        /// <summary>
        /// Linear layout spaces items only along the stacking axis, while Grid layout spaces both
        /// axes. The ItemSpacing callback calls this directly, so a spacing change needs no redraw.
        /// </summary>
        private void SetItemSpacing(double spacing)
        {
            switch (LayoutType)
            {
                case LayoutType.Linear:
                    switch (Orientation)
                    {
                        case StackOrientation.Vertical:
                            MainGrid.RowSpacing = spacing;
                            break;
                        case StackOrientation.Horizontal:
                            MainGrid.ColumnSpacing = spacing;
                            break;
                    }
                    break;
                case LayoutType.Grid:
                    MainGrid.ColumnSpacing = spacing;
                    MainGrid.RowSpacing = spacing;
                    break;
            }
        }
        #endregion

        #region Property Templates

        /// <summary>
        /// Builds a new view on every call and binds it to the item. It returns null when the
        /// template is unset or its root is not a View.
        /// </summary>
        private View GetSelectedItemTemplateView(object item)
        {
            if (item is null) return null;

            var itemView = SelectedItemTemplate?.CreateContent() as View;

            if (itemView is null) return null;

            itemView.BindingContext = item;

            // Both template getters share this lazy setup, so whichever runs first creates the
            // single recognizer and subscribes its handler once.
            if (_tapGesture is null)
            {
                _tapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                _tapGesture.Tapped += _tapGesture_Tapped;
            }

            if (!itemView.GestureRecognizers.Any(element => element == _tapGesture))
            {
                itemView.GestureRecognizers.Add(_tapGesture);
            }

            return itemView;
        }

        /// <summary>
        /// Same as GetSelectedItemTemplateView but uses ItemTemplate, for items not in
        /// SelectedItems.
        /// </summary>
        private View GetItemTemplateView(object item)
        {
            if (item is null) return null;

            var itemView = ItemTemplate?.CreateContent() as View;

            if (itemView is null) return null;

            itemView.BindingContext = item;

            if (_tapGesture is null)
            {
                _tapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                _tapGesture.Tapped += _tapGesture_Tapped;
            }

            if (!itemView.GestureRecognizers.Any(element => element == _tapGesture))
            {
                itemView.GestureRecognizers.Add(_tapGesture);
            }

            return itemView;
        }

        /// <summary>
        /// Picks the template by reference membership in SelectedItems; with no SelectedItems list,
        /// every item uses ItemTemplate.
        /// </summary>
        private View GetTemplateView(object item)
        {
            View itemView = null;

            if (SelectedItems?.Any(element => element == item) == true)
            {
                itemView = GetSelectedItemTemplateView(item);
            } 
            else
            {
                itemView = GetItemTemplateView(item);
            }

            return itemView;
        }
        #endregion

        #region Selection

        /// <summary>
        /// Removes the item from SelectedItems, which must be a List&lt;object&gt;, restores its
        /// normal template and raises ItemDeselected. SelectedItem is left as it is; callers adjust
        /// it.
        /// </summary>
        void DeselectItem(object item)
        {
            if (item is null) return;

            SelectedItems = SelectedItems ?? new List<object>();

            ((List<object>)SelectedItems).Remove(item);

            RefreshItemView(item, "Deselect");

            ItemDeselected?.Invoke(this, new ItemEventArgs(item));
        }

        /// <summary>
        /// The items are copied first because callers usually pass SelectedItems itself, which
        /// DeselectItem modifies. Iterating the live list while removing from it would fail.
        /// Example: selected [a, b, c] with exceptions [b] deselects c, then a, leaving [b].
        /// </summary>
        void DeselectItems(IEnumerable<object> items, IEnumerable<object> exceptionalItems = null)
        {
            if (items is null || items?.Count() < 1) return;

            List<object> originalItems = items.ToList();

            int index = originalItems.Count;

            while (index-- > 0)
            {
                object item = originalItems[index];

                if (exceptionalItems is null || !exceptionalItems.Any(element => element == item))
                {
                    DeselectItem(item);
                }
            }
        }

        /// <summary>
        /// Setting SelectedItem runs its change callback, which adds the item, swaps the cell and
        /// raises SelectionChanged, all before ItemSelected. If the item already is SelectedItem,
        /// the callback does not run.
        /// </summary>
        void SelectItem(object item)
        {
            if (item is null) return;

            SelectedItem = item;

            ItemSelected?.Invoke(this, new ItemEventArgs(item));
        }

        /// <summary>
        /// Single replaces the current selection and ignores taps on the selected item.
        /// SingleDeselection toggles: a tap on the selected item clears everything.
        /// </summary>
        void ManageSingleSelection(object item)
        {
            if (item is null) return;

            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Single:
                    SelectedItems = SelectedItems ?? new List<object>();

                    if (SelectedItems.Any(element => element == item)) return;

                    DeselectItems(SelectedItems);

                    SelectItem(item);

                    break;
                case SelectionMode.SingleDeselection:
                    SelectedItems = SelectedItems ?? new List<object>();

                    if (SelectedItems.Any(element => element == item))
                    {
                        // SelectedItem is cleared before the list is emptied, so the
                        // SelectionChanged raised by that change is given the list with the item
                        // still in it.
                        SelectedItem = null;

                        DeselectItems(SelectedItems);
                    }
                    else
                    {
                        DeselectItems(SelectedItems);

                        SelectItem(item);
                    }

                    break;
                case SelectionMode.Multiple:
                    return;
            }
        }

        /// <summary>
        /// Toggles the tapped item. After a removal, SelectedItem moves to the last remaining item.
        /// Example: select a, b, c, then tap c: the list becomes [a, b] and SelectedItem becomes b.
        /// Tapping a then leaves [b]; since b is already SelectedItem, the event is raised here.
        /// </summary>
        void ManageMultipleSelection(object item)
        {
            if (item is null || SelectionMode != SelectionMode.Multiple) return;

            SelectedItems = SelectedItems ?? new List<object>();

            if (SelectedItems.Any(element => element == item))
            {
                DeselectItem(item);

                if (SelectedItems.Any())
                {
                    if (SelectedItem == SelectedItems.Last())
                    {
                        // SelectedItem stays the same, so its callback does not raise the event.
                        SelectionChanged?.Invoke(this, new ItemsEventArgs(SelectedItems));
                    }

                    SelectedItem = SelectedItems.Last();
                }
                else
                {
                    SelectedItem = null;
                }
            }
            else
            {
                SelectItem(item);
            }
        }

        /// <summary>
        /// SelectionChanging gets the tapped item before any rule applies, so a handler can veto
        /// the change by setting Cancel.
        /// </summary>
        void ManageItemSelection(object item)
        {
            if (SelectionMode == SelectionMode.None) return;

            var args = new SelectionChangingEventArgs(item);

            SelectionChanging?.Invoke(this, args);

            if (args.Cancel) return;

            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Single:
                case SelectionMode.SingleDeselection:
                    ManageSingleSelection(item);
                    break;
                case SelectionMode.Multiple:
                    ManageMultipleSelection(item);
                    break;
            }
        }

        #endregion

        #region Gestures

        /// <summary>
        /// The sender is the template view the shared recognizer is attached to, and its
        /// BindingContext is the tapped item.
        /// </summary>
        private void _tapGesture_Tapped(object sender, EventArgs e)
        {
            View itemView = sender as View;

            if (itemView is null) return;

            object item = itemView.BindingContext;

            ItemTapped?.Invoke(this, new ItemEventArgs(item));

            ManageItemSelection(item);
        }

        /// <summary>
        /// Changes selection without SelectionChanging or ItemSelected. In Single mode it clears
        /// the current selection first and then sets SelectedItem, whose callback adds the item.
        /// </summary>
        private void SelectionGesture_Tapped(object sender, EventArgs e)
        {
            View itemView = sender as View;

            if (itemView is null) return;

            if (SelectionMode == SelectionMode.None) return;

            if (SelectionMode == SelectionMode.Single)
            {
                DeselectItems(SelectedItems);
            }

            object item = itemView.BindingContext;

            SelectedItem = item;
        }

        private void DeselectionGesture_Tapped(object sender, EventArgs e)
        {

        }

        #endregion

        #region Bindable Properties
        
        /// <summary>
        /// Only assigning a different list redraws. Adding to or removing from the same list does
        /// not, because nothing here listens for collection changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IList),
            typeof(CustomCollectionView),
            default(object),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                control.DrawView();
            });

        /// <summary>
        /// OnSelectedItemChanged runs before SelectionChanged is raised, so handlers see
        /// SelectedItems already including a newly selected item.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(object),
            typeof(CustomCollectionView),
            default(object),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                control.OnSelectedItemChanged(newValue);

                control.SelectionChanged?.Invoke(control, new ItemsEventArgs(control.SelectedItems));
            });

        /// <summary>
        /// Its change callback does nothing, so visible cells keep their templates until selection
        /// changes or a redraw.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(
            nameof(SelectedItems),
            typeof(IEnumerable<object>),
            typeof(CustomCollectionView),
            default(object),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        /// <summary>
        /// Changing the mode leaves the current selection as it is; it only affects later taps.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode),
            typeof(SelectionMode),
            typeof(CustomCollectionView),
            SelectionMode.Single,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        /// <summary>
        /// Template changes do not redraw; they apply to views built on the next DrawView or
        /// selection swap.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(CustomCollectionView),
            default(DataTemplate),
            BindingMode.TwoWay,
    propertyChanged: (bindable, oldValue, newValue) =>
    {
    });

        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(
            nameof(SelectedItemTemplate),
            typeof(DataTemplate),
            typeof(CustomCollectionView),
            default(DataTemplate),
            BindingMode.TwoWay,
    propertyChanged: (bindable, oldValue, newValue) =>
    {
    });

        /// <summary>
        /// The default of 50 is used by both the track sizes and the SpanCount derivation in
        /// SizeChanged.
        /// </summary>
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(
            nameof(ItemSize),
            typeof(double),
            typeof(CustomCollectionView),
            50.0,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public static readonly BindableProperty LayoutTypeProperty = BindableProperty.Create(
            nameof(LayoutType),
            typeof(LayoutType),
            typeof(CustomCollectionView),
            LayoutType.Linear,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                control.DrawView();
            });

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
            nameof(Orientation),
            typeof(StackOrientation),
            typeof(CustomCollectionView),
            StackOrientation.Vertical,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                control.DrawView();
            });

        /// <summary>
        /// Outside Grid layout SpanCount has no visual effect, so changes there skip the redraw.
        /// </summary>
        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(
            nameof(SpanCount),
            typeof(int),
            typeof(CustomCollectionView),
            1,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                if (control.LayoutType == LayoutType.Grid)
                {
                    control.DrawView();
                }
            });

        /// <summary>
        /// Applies the new value straight to the current grid, choosing the axes from LayoutType
        /// and Orientation.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(
            nameof(ItemSpacing),
            typeof(double),
            typeof(CustomCollectionView),
            0.0,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomCollectionView)bindable;

                control.SetItemSpacing((double)newValue);
            });

        /// <summary>
        /// The callback writes to MainGrid, which the constructor creates before any property can
        /// be set.
        /// </summary>
        public static readonly BindableProperty PaddingProperty =
    BindableProperty.Create(
        nameof(Padding),
        typeof(Thickness),
        typeof(CustomCollectionView),
        new Thickness(0),
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (CustomCollectionView)bindable;
            control.MainGrid.Padding = (Thickness)newValue;
        });

        #endregion
    }
}
