/*
 * Extends the Syncfusion list view with grid column sizing, auto-scrolling to the selection,
 * item-count events and a selection index. While AutoResizeElements is on, the constructor
 * installs a grid layout, and ResizeElements recomputes its column count from Width and ItemSize
 * on every resize. The load handler runs once: it scrolls to the selection, then attaches the
 * selection and size handlers that keep scrolling it into view. DListView_PropertyChanged does the
 * rest: it sizes the height, raises ItemAdded or ItemRemoved by comparing counts, and mirrors
 * SelectedItem into SelectedIndex. Dispose detaches all of these handlers.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using System.ComponentModel;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Extensions;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DListView : SfListView
    {
        /// <summary>
        /// Both events are raised with null event arguments, so handlers must not read anything
        /// from e.
        /// </summary>
        public delegate void ItemsChangedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised when a newly assigned ItemsSource holds more items than the previous one, while
        /// ItemRemoved covers fewer; equal counts raise neither.
        /// </summary>
        public event ItemsChangedDelegate ItemAdded;
        public event ItemsChangedDelegate ItemRemoved;

        private List<object> Ordered { get; set; }

        /// <summary>
        /// Hides the inherited member of the same name. Only ScrollToSelectedItem reads this value,
        /// and when it is false no scrolling takes place.
        /// </summary>
        public new bool AutoScroll
        {
            get { return (bool)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        public double PageWidth
        {
            get { return (double)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }

        public int SpanCount
        {
            get { return (int)GetValue(SpanCountProperty); }
            set { SetValue(SpanCountProperty, value); }
        }

        public bool AutoResizeElements
        {
            get { return (bool)GetValue(AutoResizeElementsProperty); }
            set { SetValue(AutoResizeElementsProperty, value); }
        }

        public bool CanAutoSize
        {
            get { return (bool)GetValue(CanAutoSizeProperty); }
            set { SetValue(CanAutoSizeProperty, value); }
        }

        public string OrderByPropertyName
        {
            get { return (string)GetValue(OrderByPropertyNameProperty); }
            set { SetValue(OrderByPropertyNameProperty, value); }
        }

        /// <summary>
        /// The setter is private, so the value changes only when SelectedItem becomes a non-null
        /// item. Clearing the selection leaves the last index in place, and an item absent from the
        /// source gives -1.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            private set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Enumerates the whole source on every read. ItemsSource must be non-null and castable to
        /// IEnumerable&lt;object&gt;, which means a sequence of reference types; with a null source
        /// Count throws.
        /// </summary>
        public int ItemsCount { get { return ((IEnumerable<object>)ItemsSource).Count(); } }

        /// <summary>
        /// The single grid layout instance reused whenever AutoResizeElements is switched on, so
        /// its computed span count survives a switch to a linear layout and back.
        /// </summary>
        GridLayout GLayout { get; set; } = new GridLayout();
        private bool check = false;
        /// <summary>
        /// Item count seen at the last ItemsSource assignment; starting at 0 means the first
        /// non-empty source raises ItemAdded.
        /// </summary>
        private int lastItemsCount = 0;

        public static readonly BindableProperty AutoScrollProperty = BindableProperty.Create(propertyName: "AutoScroll",
            returnType: typeof(bool),
            declaringType: typeof(DListView),
            defaultValue: true,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty PageWidthProperty = BindableProperty.Create(propertyName: "PageWidth",
            returnType: typeof(double),
            declaringType: typeof(DListView),
            defaultValue: 0d,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = (DListView)bindable;
                control.PageWidth = (double)newValue;
            });

        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(propertyName: "SpanCount",
            returnType: typeof(int),
            declaringType: typeof(DListView),
            defaultValue: 0,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Switching on attaches ResizeElements to SizeChanged and restores GLayout; switching off
        /// detaches it and installs a fresh LinearLayout. The callback runs only when the value
        /// actually changes, so it never fires for the default true.
        /// </summary>
        public static readonly BindableProperty AutoResizeElementsProperty = BindableProperty.Create(propertyName: "AutoResizeElements",
            returnType: typeof(bool),
            declaringType: typeof(DListView),
            defaultValue: true,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = (DListView)bindable;
                if (((bool)newValue) == true)
                {
                    control.SizeChanged += control.ResizeElements;
                    if (control.GLayout != null)
                    {
                        control.LayoutManager = control.GLayout;
                    }
                }
                else
                {
                    control.SizeChanged -= control.ResizeElements;
                    if(control.GLayout != null)
                    {
                        control.LayoutManager = new LinearLayout();
                    }
                }
            });

        public static readonly BindableProperty CanAutoSizeProperty = BindableProperty.Create(propertyName: "CanAutoSize",
            returnType: typeof(bool),
            declaringType: typeof(DListView),
            defaultValue: false,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty OrderByPropertyNameProperty = BindableProperty.Create(propertyName: "OrderByPropertyName",
            returnType: typeof(string),
            declaringType: typeof(DListView),
            defaultValue: string.Empty,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(propertyName: "SelectedIndex",
            returnType: typeof(int),
            declaringType: typeof(DListView),
            defaultValue: 0,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public DListView()
        {
            InitializeComponent();
            Loaded += DListView_Loaded;
            PropertyChanged += DListView_PropertyChanged;

            // Does the same wiring as the true branch of the AutoResizeElements callback, which
            // does not run for the default value.
            if (AutoResizeElements)
            {
                LayoutManager = GLayout;
                SizeChanged += ResizeElements;
            }
        }

        /// <summary>
        /// The selection and size handlers are attached only here, so scroll-on-select and
        /// scroll-on-resize take effect only after the first load.
        /// </summary>
        private void DListView_Loaded(object sender, ListViewLoadedEventArgs e)
        {
            ScrollToSelectedItem();
            PropertyChanged += DListView_SelectedItemPropertyChanged;
            SizeChanged += DListView_SizeChanged;
            Loaded -= DListView_Loaded; // Remove the event handler after it has been called once
        }


        private void DListView_SizeChanged(object sender, EventArgs e)
        {
            ScrollToSelectedItem();
        }

        /// <summary>
        /// The column count is the number of whole items that fit across the width: Width 500 and
        /// ItemSize 120 give 4.17, so SpanCount becomes 4. Below one item wide (Width 100 gives
        /// 0.83), the previous count is kept.
        /// </summary>
        private void ResizeElements(object sender, EventArgs e)
        {
            var spans = Width / ItemSize;
            if (spans >= 1)
            {
                GLayout.SpanCount = (int)spans;
            }
        }

        private void DListView_SelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                ScrollToSelectedItem();
            }
        }

        private void DListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only vertical lists are sized: the height is one ItemSize per item, so ItemSize 40
            // with 5 items requests 200. VerticalOptions Start stops the view from being expanded
            // to fill its parent.
            if (CanAutoSize && ItemsSource != null)
            {
                if (e.PropertyName == "ItemSize" | e.PropertyName == "ItemsSource")
                {
                    switch (Orientation)
                    {
                        case Orientation.Vertical:
                            VerticalOptions = LayoutOptions.Start;
                            HeightRequest = ItemSize * ItemsCount;
                            break;
                        default:
                            break;
                    }
                }
            }


            if (AutoResizeElements)
            {
                // SpanCount acts as a read-back here: whatever value is assigned is replaced with
                // the grid layout's current column count.
                if (e.PropertyName == "SpanCount")
                {
                    SpanCount = GLayout.SpanCount;
                }
            }

            if (e.PropertyName == "ItemsSource")
            {
                if (ItemsSource != null)
                {
                    ((IEnumerable<object>)ItemsSource).ToObservableCollection();
                    // Only a reassignment of ItemsSource reaches this code; edits inside the same
                    // collection are not counted. With a previous count of 3, a new source of 5
                    // raises ItemAdded, 2 raises ItemRemoved and 3 raises neither, and
                    // lastItemsCount then takes the new count.
                    var prev = lastItemsCount;
                    if(ItemsCount < prev)
                    {
                        ItemRemoved?.Invoke(this, null);
                    }
                    else
                    {
                        if(ItemsCount > prev)
                        {
                            ItemAdded?.Invoke(this, null);
                        }
                    }
                    lastItemsCount = ItemsCount;
                }
            }

            if (e.PropertyName == "SelectedItem")
            {
                if (SelectedItem != null)
                {
                    if (ItemsSource != null)
                    {
                        // Copies the source into a list to find the position, comparing items with
                        // their own equality.
                        SelectedIndex = ((IEnumerable<object>)ItemsSource).ToList().IndexOf(SelectedItem);
                    }
                }
            }
        }

        private void ScrollToSelectedItem()
        {
            // Scrolls to the row of the selected item, no matter the position it currently is.
            try
            {
                // Any exception from the lookup or the scroll is swallowed by the empty catch,
                // leaving the list where it is. Nothing scrolls unless the layout manager is a
                // GridLayout.
                if (this.SelectedItem != null)
                {
                    if (AutoScroll)
                    {
                        // Boolean conditions are counted as 1 when true and 0 when false.
                        int currentIndex = DataSource.DisplayItems.IndexOf(SelectedItem);
                        currentIndex += HeaderTemplate != null && !IsStickyHeader || !IsStickyGroupHeader ? 1 : 0;
                        // One is then subtracted when a group header template is present and
                        // sticky.
                        currentIndex -= GroupHeaderTemplate != null && IsStickyGroupHeader ? 1 : 0;

                        // The row formula treats currentIndex as a 1-based position: 6 with
                        // SpanCount 3 gives Ceiling(2) - 1 = row 1, and 7 gives Ceiling(2.33) - 1
                        // = row 2.
                        if (LayoutManager is GridLayout gridLayout)
                        {
                            //scroll to row number "x" where x is the respective index of the selecteditem if it was in an onedimensional array [0,1,2,3...] 
                            int scrollToIndex = (int)Math.Ceiling((double)currentIndex / gridLayout.SpanCount) - 1; 
                            // Places the target row at the start of the visible area.
                            gridLayout.ScrollToRowIndex(scrollToIndex, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches every handler the class adds. Removing a handler that was never attached does
        /// nothing, so this can run whether or not Loaded fired or AutoResizeElements was on.
        /// Callers must invoke it themselves.
        /// </summary>
        public void Dispose()
        {
            Loaded -= DListView_Loaded;
            PropertyChanged -= DListView_PropertyChanged;
            PropertyChanged -= DListView_SelectedItemPropertyChanged;
            SizeChanged -= DListView_SizeChanged;
            SizeChanged -= ResizeElements;
        }
    }
}
