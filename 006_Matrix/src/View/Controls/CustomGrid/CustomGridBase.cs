/*
 * Lays out a bound list of items as templated views on a Grid. Setting ColumnsRequest or
 * RowsRequest rebuilds the column or row definitions. Setting ItemsSource clears the children and,
 * for each IGridElement, creates a view from ItemTemplate and places it at the item's column and
 * row with its spans. Spacing is given as a percentage of the grid's shorter side, so it is
 * recomputed whenever Height, Width or PercentageItemSpacing changes. Refresh reapplies columns,
 * rows and items in that order.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.CustomGrid
{
    /// <summary>
    /// XAML content placed inside the element becomes the ItemTemplate instead of a child view.
    /// </summary>
    [ContentProperty("ItemTemplate")]
    public class CustomGridBase : Grid
    {
        #region Bindable Properties

        /// <summary>
        /// Each change rebuilds ColumnDefinitions with that many equal columns. Xamarin.Forms does
        /// not raise propertyChanged for the default value 1, so no definitions exist until the
        /// property is set or Refresh runs.
        /// </summary>
        public static readonly BindableProperty ColumnsRequestProperty = BindableProperty.Create(
                        "ColumnsRequest",
                        typeof(int),
                        typeof(CustomGridBase),
                        1, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((CustomGridBase)bindable).SetColumns((int)newValue); });
        public int ColumnsRequest
        {
            get { return (int)GetValue(ColumnsRequestProperty); }
            set { SetValue(ColumnsRequestProperty, value); }
        }

        public static readonly BindableProperty RowsRequestProperty = BindableProperty.Create(
                        "RowsRequest",
                        typeof(int),
                        typeof(CustomGridBase),
                        1,
                        BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((CustomGridBase)bindable).SetRows((int)newValue); });
        public int RowsRequest
        {
            get { return (int)GetValue(RowsRequestProperty); }
            set { SetValue(RowsRequestProperty, value); }
        }

        /// <summary>
        /// Registered under the name "PercentageItemSpacing". The value is a percentage (default
        /// 2.0), not device units; ManageItemSpacing converts it.
        /// </summary>
        public static readonly BindableProperty ItemsSpacingProperty = BindableProperty.Create(
                        "PercentageItemSpacing",
                        typeof(double), typeof(CustomGridBase), 2.0, BindingMode.TwoWay,
                        propertyChanged: (bindable, value, newValue) => { ((CustomGridBase)bindable).ManageItemSpacing(); });

        public double PercentageItemSpacing
        {
            get { return (double)GetValue(ItemsSpacingProperty); }
            set { SetValue(ItemsSpacingProperty, value); }
        }

        /// <summary>
        /// Holds the last spacing in device units computed by ManageItemSpacing; it stays 0 until a
        /// valid size is known.
        /// </summary>
        public double AbsoluteItemSpacing { get; internal set; }

        /// <summary>
        /// Only assigning a new list calls Populate; changes inside the same list are not picked up
        /// until Refresh runs.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
                        "ItemsSource",
                        typeof(System.Collections.IList),
                        typeof(CustomGridBase),
                        null,
                        BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((CustomGridBase)bindable).Populate((IList)newValue); });
        public System.Collections.IList ItemsSource
        {
            get { return (System.Collections.IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// A change of template does nothing by itself. Populate reads the template when it runs,
        /// so set the template before ItemsSource or call Refresh afterwards.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
                       "ItemTemplate",
                       typeof(DataTemplate),
                       typeof(CustomGridBase),
                       null, BindingMode.OneWay, propertyChanged: (bindable, value, newValue) => { });
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        #endregion
        public CustomGridBase()
        {
            // The grid listens to its own property changes so spacing follows size changes.
            PropertyChanged += PlayerCustomGrid_PropertyChanged;
        }

        private void PlayerCustomGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
            {
                // Height and Width are negative before the first layout, and spacing from them
                // would be meaningless.
                if (Height < 0 || Width < 0)
                    return;

                ManageItemSpacing();
            }
        }

        public void SetColumns(int numberOfColumns)
        {
            // Clearing first makes the count equal the argument; zero or a negative count leaves
            // no definitions.
            ColumnDefinitions.Clear();
            for (int i = 0; i < numberOfColumns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        public void SetRows(int numberOfRows)
        {
            RowDefinitions.Clear();
            for (int i = 0; i < numberOfRows; i++)
            {
                RowDefinitions.Add(new RowDefinition());
            }
        }

        internal void ManageItemSpacing()
        {
            if (Height < 0 || Width < 0)
                return;

            // Example: 2% with Height 300 and Width 200 gives 2 * 200 / 100 = 4, so padding on
            // every side and both spacings become 4.
            var minimumSide = Math.Min(Height, Width);
            AbsoluteItemSpacing = PercentageItemSpacing * minimumSide / 100;

            Padding = new Thickness(AbsoluteItemSpacing);
            ColumnSpacing = AbsoluteItemSpacing;
            RowSpacing = AbsoluteItemSpacing;
        }

        public void Populate(IList items)
        {
            // A null or empty list leaves the grid with no children.
            if (items == null || items != null && items.Count < 1)
            {
                Children.Clear();
                return;
            }

            Children.Clear();
            foreach (var item in items)
            {
                // Items that are not IGridElement are skipped without a view.
                if (item is IGridElement newItem)
                {
                    // A missing template, or one that does not produce a View, ends the loop;
                    // views already added for earlier items stay.
                    if (ItemTemplate == null)
                        return;

                    var newChild = ItemTemplate.CreateContent() as Xamarin.Forms.View;
                    if (newChild == null)
                        return;

                    newChild.BindingContext = newItem;
                    // Children.Add(view, left, top) takes the column first, then the row.
                    Children.Add(newChild, newItem.Column, newItem.Row);
                    SetColumnSpan(newChild, newItem.ColumnSpan);
                    SetRowSpan(newChild, newItem.RowSpan);
                }
            }
        }

        public void Refresh()
        {
            // Definitions are rebuilt before populating so the cells exist when children are
            // placed.
            SetColumns(ColumnsRequest);
            SetRows(RowsRequest);
            Populate(ItemsSource);
        }
    }
}
