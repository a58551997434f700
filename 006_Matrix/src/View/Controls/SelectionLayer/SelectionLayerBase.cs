/*
 * Lays out one tappable view per grid element at its row, column and spans, filled from
 * ItemTemplate. A tap raises ItemTapped and then applies single or multiple selection. Selecting
 * swaps in SelectedItemTemplate content, and deselecting swaps back to ItemTemplate, while
 * SelectedItems and SelectedViewsDictionary track the state. SelectionChanging can cancel a
 * change, and SelectionChanged receives a copy of the selected items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.View.Controls.SelectionLayer
{
    public class SelectionLayerBase : Grid
    {
        public event ItemEventHandler ItemTapped;
        public event ItemEventHandler ItemSelected;
        public event ItemEventHandler ItemDeselected;
        public event SelectionChangingEventHandler SelectionChanging;
        public event ItemsEventHandler SelectionChanged;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
            typeof(IEnumerable<IGridElement>), typeof(SelectionLayerBase), null, BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var notificationView = (SelectionLayerBase)bindable;
                // Views and selection state from the previous source are removed before the new
                // source is drawn.
                foreach (var child in notificationView.Children.OfType<SelectableView>().ToList())
                    notificationView.Children.Remove(child);
                notificationView.SelectedItems?.Clear();
                notificationView.SelectedViewsDictionary?.Clear();
                notificationView.SelectedItem = null;
                // A null or empty new source leaves the grid with no item views.
                notificationView.DrawSelectableViews((IEnumerable<IGridElement>)newValue);
            });

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            "SelectionMode", typeof(SelectionMode), typeof(SelectionLayerBase), SelectionMode.Single,
            BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) =>
            {

            });

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem",
            typeof(object), typeof(SelectionLayerBase), null, BindingMode.OneWay);

        /// <summary>
        /// Starts as null; the constructor supplies an empty list.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create("SelectedItems",
            typeof(List<object>), typeof(SelectionLayerBase), null, BindingMode.OneWay);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate",
            typeof(DataTemplate), typeof(SelectionLayerBase), null, BindingMode.OneWay);

        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(
            "SelectedItemTemplate", typeof(DataTemplate), typeof(SelectionLayerBase), null, BindingMode.OneWay);


        public IEnumerable<IGridElement> ItemsSource
        {
            get
            {
                return (IEnumerable<IGridElement>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public List<Object> SelectedItems
        {
            get => (List<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Keyed by each selected item's binding context; it holds only views whose selected
        /// content was successfully created.
        /// </summary>
        public Dictionary<Object, SelectableView> SelectedViewsDictionary { get; internal set; }

        public IEnumerable<SelectableView> SelectedViews => SelectedViewsDictionary?.Values;

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate SelectedItemTemplate
        {
            get => (DataTemplate)GetValue(SelectedItemTemplateProperty);
            set => SetValue(SelectedItemTemplateProperty, value);
        }

        public SelectionLayerBase()
        {
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            // SelectedItems and the dictionary must exist before any tap, since the selection code
            // dereferences the dictionary without a null check.
            SelectedItems = SelectedItems ?? new List<Object>();

            SelectedViewsDictionary = SelectedViewsDictionary ?? new Dictionary<Object, SelectableView>();
        }

        private void DrawSelectableViews(IEnumerable<IGridElement> itemsSource)
        {
            // ItemTemplate must be set before a non-empty source arrives, because it is used
            // without a null check below.
            if (itemsSource == null || (itemsSource != null && itemsSource.Count() < 1)) return;

            foreach (var item in itemsSource)
            {
                int column = item.Column;
                int row = item.Row;
                int columnSpan = item.ColumnSpan;
                int rowSpan = item.RowSpan;
                var bindingContext = item;

                var content = this.ItemTemplate.CreateContent() as Xamarin.Forms.View;

                // Lets taps pass through the template content to the tap recognizer on the
                // surrounding SelectableView.
                if (content != null) content.InputTransparent = true;

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGesture.Tapped += TapGesture_Tapped;

                var selectableView = new SelectableView
                {
                    BindingContext = bindingContext,
                    Content = content
                };

                selectableView.GestureRecognizers.Add(tapGesture);

                // Placed at the element's column and row, then given its spans; an element
                // spanning 2 columns from column 1 covers columns 1 and 2.
                base.Children.Add(selectableView, column, row);

                Grid.SetColumnSpan(selectableView, columnSpan);

                Grid.SetRowSpan(selectableView, rowSpan);
            }
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            // The recognizer is attached to the SelectableView, so the sender is that view.
            var selectableView = sender as SelectableView;

            if (selectableView == null) return;

            var context = selectableView.BindingContext;

            // Raised before selection is handled, in every mode including None.
            ItemTapped?.Invoke(this, new ItemEventArgs(context));

            ManageSelection(selectableView);
        }

        internal void ManageSelection(SelectableView selectableView)
        {
            // With SelectionMode None, or when SelectionChanging sets Cancel, neither selection
            // nor SelectionChanged happens.
            if (selectableView == null || this.SelectionMode == SelectionMode.None) return;

            var args = new SelectionChangingEventArgs(selectableView.BindingContext);

            SelectionChanging?.Invoke(this, args);

            if (args.Cancel) return;

            switch (this.SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Single:

                    // Tapping the already selected item here first deselects it, raising
                    // ItemDeselected, then reselects it, raising ItemSelected.
                    DeselectItems(this.SelectedViews);

                    SelectItem(selectableView);

                    break;
                case SelectionMode.Multiple:

                    ManageMultipleSelection(selectableView);

                    break;
            }

            // Handlers get a copy, so later changes to SelectedItems don't show up in the list
            // they hold.
            var selectedItems = this.SelectedItems != null ? new List<Object>(this.SelectedItems) : null;

            SelectionChanged?.Invoke(this, new ItemsEventArgs(selectedItems));
        }

        private void SelectItem(SelectableView selectableView)
        {
            if (selectableView == null) return;

            var context = selectableView.BindingContext;

            // Set even when the context is null; only the list and dictionary updates are skipped
            // then.
            this.SelectedItem = context;

            if (context == null) return;

            //add the selected item to the SelectedItems collection

            this.SelectedItems = this.SelectedItems ?? new List<object>();

            // Items are matched by reference with ==.
            if (!this.SelectedItems.Any(element => element == context))
            {
                this.SelectedItems.Add(context);

                //check if the selected item is already in the selectedViewDictionary collection else draw selecteditem template, add/update the dictionary
                if (!this.SelectedViewsDictionary.Any(element => element.Key == context))
                {
                    // Without usable selected content, the item stays in SelectedItems, but gets
                    // no dictionary entry and no ItemSelected event.
                    if (!(this.SelectedItemTemplate?.CreateContent() is Xamarin.Forms.View content)) return;

                    content.InputTransparent = true;

                    selectableView.Content = content;

                    this.SelectedViewsDictionary.Add(context, selectableView);
                }

                this.ItemSelected?.Invoke(this, new ItemEventArgs(context));
            }

        }

        private void DeselectItem(SelectableView selectableView)
        {
            if (selectableView == null) return;

            var context = selectableView.BindingContext;

            // Only views recorded in the dictionary can be deselected; others return here
            // unchanged.
            if (!SelectedViewsDictionary.Any(element => element.Key == context)) return;

            //remove the selected item from the SelectedItems collection

            this.SelectedItems = this.SelectedItems ?? new List<Object>();

            this.SelectedItems.Remove(context);

            var content = this.ItemTemplate.CreateContent() as Xamarin.Forms.View;

            // If ItemTemplate yields no view, the item is already out of SelectedItems but keeps
            // its dictionary entry and raises no event.
            if (content == null) return;

            content.InputTransparent = true;

            selectableView.Content = content;

            SelectedViewsDictionary.Remove(context);

            this.ItemDeselected?.Invoke(this, new ItemEventArgs(context));
        }

        private void DeselectItems(IEnumerable<SelectableView> selectableViews)
        {
            if (selectableViews == null || (selectableViews != null && selectableViews.Count() < 1))
                return;

            // A snapshot is taken because DeselectItem removes entries from the dictionary whose
            // Values are being passed in; views are then processed from last to first.
            var tempViews = selectableViews.ToList();

            var tempViewsLength = tempViews.Count;

            while (tempViewsLength-- > 0)
            {
                var selectedView = tempViews[tempViewsLength];

                DeselectItem(selectedView);
            }
        }

        private void ManageMultipleSelection(SelectableView selectableView)
        {
            if (selectableView == null) return;

            this.SelectedItems = this.SelectedItems ?? new List<object>();

            var context = selectableView.BindingContext;
            // Toggles the tapped item: if it is present it is deselected, otherwise it is
            // selected.
            if (this.SelectedItems.Any(element => element == context))
            {
                DeselectItem(selectableView);
            }
            else
            {
                SelectItem(selectableView);
            }

            // SelectedItem follows the most recently added item. After selecting A and B and then
            // tapping A, SelectedItems is [B] and SelectedItem is B, and an empty list gives null.
            if (this.SelectedItems != null)
                this.SelectedItem = this.SelectedItems.LastOrDefault();
            else this.SelectedItem = null;
        }
    }
}
