/*
 * Lays out one view per item of a bound list, placing each view at the row, column and spans that
 * the item reports through IGridElement. ColumnsRequest and RowsRequest set the number of column
 * and row definitions by adding or trimming them at the end. CellSpacing is a percentage of the
 * grid's smaller side, so the constructor hooks PropertyChanged to recompute it whenever Height or
 * Width changes. Assigning ItemsSource rebuilds every child from ItemTemplate and then raises
 * PopulationCompleted, so ItemTemplate must already be set at that point. Assigning SelectedItem
 * finds the child that occupies the same cell span and stores it as CurrentShapeContainer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.View.Controls.CustomGrid.PlayerCustomGrid
{
    public class PlayerCustomGrid : Grid
    {
        #region Events

        /// <summary>
        /// Raised at the end of a Populate call that got past the null, empty and missing-template
        /// checks, with the grid's Children as they stand after population. It fires even if no
        /// item produced a view.
        /// </summary>
        public event EventHandler<ItemsEventArgs> PopulationCompleted;

        #endregion Events

        #region Bindable Properties

        /// <summary>
        /// Two-way Point that defaults to (-1, -1). Setting it starts no layout work in this class.
        /// </summary>
        public static readonly BindableProperty PointerRelativeCoordinatesProperty =
            BindableProperty.Create(
                propertyName: "PointerRelativeCoordinates",
                returnType: typeof(Point),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: new Point(-1, -1),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var playerCustomGrid = (PlayerCustomGrid)bindable;
                });

        public Point PointerRelativeCoordinates
        {
            get { return (Point)GetValue(PointerRelativeCoordinatesProperty); }
            set { SetValue(PointerRelativeCoordinatesProperty, value); }
        }

        /// <summary>
        /// Each change calls SetColumns, so the ColumnDefinitions count follows this value.
        /// BindableProperty does not invoke propertyChanged for the default of 1, so until a value
        /// is set the grid keeps whatever definitions it already has.
        /// </summary>
        public static readonly BindableProperty ColumnsRequestProperty =
            BindableProperty.Create(
                propertyName: "ColumnsRequest",
                returnType: typeof(int),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((PlayerCustomGrid)bindable).SetColumns((int)newValue);
                });

        public int ColumnsRequest
        {
            get { return (int)GetValue(ColumnsRequestProperty); }
            set { SetValue(ColumnsRequestProperty, value); }
        }

        /// <summary>
        /// Behaves like ColumnsRequest: each change calls SetRows, and the default of 1 triggers
        /// nothing on its own.
        /// </summary>
        public static readonly BindableProperty RowsRequestProperty =
            BindableProperty.Create(
                propertyName: "RowsRequest",
                returnType: typeof(int),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((PlayerCustomGrid)bindable).SetRows((int)newValue);
                });

        public int RowsRequest
        {
            get { return (int)GetValue(RowsRequestProperty); }
            set { SetValue(RowsRequestProperty, value); }
        }

        /// <summary>
        /// A percentage of the grid's smaller side, not a value in device units. SetCellSpacing
        /// converts it into _absoluteCellSpacing.
        /// </summary>
        public static readonly BindableProperty CellSpacingProperty =
            BindableProperty.Create(
                propertyName: "CellSpacing",
                returnType: typeof(double),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: 2D,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    ((PlayerCustomGrid)bindable).SetCellSpacing();
                });

        public double CellSpacing
        {
            get { return (double)GetValue(CellSpacingProperty); }
            set { SetValue(CellSpacingProperty, value); }
        }

        /// <summary>
        /// Spacing last computed in device units. The same value is applied to Padding,
        /// ColumnSpacing and RowSpacing.
        /// </summary>
        private double _absoluteCellSpacing { get; set; }
        
        /// <summary>
        /// Assigning any new list, null included, clears and rebuilds the children through
        /// Populate. Edits made inside the same IList instance are not observed, so the list has to
        /// be reassigned to refresh the grid.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: "ItemsSource",
                returnType: typeof(IList),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    ((PlayerCustomGrid)bindable).Populate((IList)newValue);
                });

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                propertyName: "SelectedItem",
                returnType: typeof(object),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var playerCustomGrid = (PlayerCustomGrid)bindable;

                    // Values that are not IGridElement, null included, return here and leave
                    // CurrentShapeContainer unchanged.
                    if(!(newValue is IGridElement gridElement))
                    {
                        return;
                    }

                    // A child matches only if its row, column, row span and column span all equal
                    // the item's. If nothing matches, ciao is null and CurrentShapeContainer
                    // becomes null.
                    var ciao = playerCustomGrid.Children
                        .Where(x => Grid.GetRow(x) == gridElement.Row && Grid.GetColumn(x) == gridElement.Column && Grid.GetRowSpan(x) == gridElement.RowSpan && Grid.GetColumnSpan(x) == gridElement.ColumnSpan)
                        .FirstOrDefault();

                    playerCustomGrid.CurrentShapeContainer = (ShapeContainer)ciao;
                });

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(
                propertyName: "SelectedItems",
                returnType: typeof(List<object>),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    return;
                });

        public List<object> SelectedItems
        {
            get { return (List<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: "ItemTemplate",
                returnType: typeof(DataTemplate),
                declaringType: typeof(PlayerCustomGrid),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    return;
                });

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        
        /// <summary>
        /// Written only by the SelectedItem callback in this class. It is a plain property and
        /// raises no change notification.
        /// </summary>
        public ShapeContainer CurrentShapeContainer { get; set; }

        #endregion






        #region Constructor

        public PlayerCustomGrid()
        {
            // The grid's own PropertyChanged is the hook for size changes. Without it, spacing
            // would be recomputed only when CellSpacing itself changes.
            PropertyChanged += PlayerCustomGrid_PropertyChanged;
        }

        #endregion Constructor





        #region Methods

        private void SetCellSpacing()
        {
            // Height and Width stay at -1 until the first layout, so spacing is skipped until a
            // real size exists.
            if (Height < 0 || Width < 0)
            {
                return;
            }

            // Example: with the default CellSpacing of 2 on a 300 x 500 grid, dim is 300 and the
            // spacing is 2 * 300 / 100 = 6.
            var dim = Math.Min(this.Height, this.Width);

            this._absoluteCellSpacing = CellSpacing * dim / 100;
            

            this.Padding = _absoluteCellSpacing;

            this.ColumnSpacing = _absoluteCellSpacing;
            this.RowSpacing = _absoluteCellSpacing;
        }


        private void PlayerCustomGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both dimensions are watched because dim takes the smaller of the two.
            if (e.PropertyName == "Height" || e.PropertyName == "Width")
            {
                if (Height < 0 || Width < 0)
                {
                    return;
                }

                SetCellSpacing();
            }
        }

        /// <summary>
        /// Adds or removes definitions at the end until the count equals newValue; definitions that
        /// stay keep their settings. Example: going from 3 to 5 appends two columns. Zero or a
        /// negative value removes every definition. Children placed in removed columns are not
        /// moved.
        /// </summary>
        public void SetColumns(int newValue)
        {
            int currentColumnsCount = this.ColumnDefinitions.Count;

            if(newValue > currentColumnsCount)
            {
                for (int i = currentColumnsCount; i < newValue; i++)
                {
                    this.ColumnDefinitions.Add(new ColumnDefinition());
                }

                return;
            }

            if(newValue < currentColumnsCount)
            {
                // Removing from the highest index down keeps the lower indices valid. Example:
                // going from 5 to 2 removes index 4, then 3, then 2.
                for (int i = currentColumnsCount - 1; i >= newValue; i--)
                {
                    this.ColumnDefinitions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Same add-or-trim logic as SetColumns, applied to RowDefinitions.
        /// </summary>
        public void SetRows(int newValue)
        {
            int currentRowsCount = this.RowDefinitions.Count;

            if (newValue > currentRowsCount)
            {
                for (int i = currentRowsCount; i < newValue; i++)
                {
                    this.RowDefinitions.Add(new RowDefinition());
                }

                return;
            }

            if (newValue < currentRowsCount)
            {
                for (int i = currentRowsCount - 1; i >= newValue; i--)
                {
                    this.RowDefinitions.RemoveAt(i);
                }
            }
        }

        public void Populate(IList items)
        {
            // Children are cleared before any check, so null, an empty list or a missing template
            // all leave the grid empty and raise no PopulationCompleted.
            this.Children.Clear();

            if(items == null || items.Count < 1)
            {
                return;
            }

            // Changing ItemTemplate does not repopulate, so a template set after ItemsSource takes
            // effect only when ItemsSource is assigned again.
            if(ItemTemplate == null)
            {
                return;
            }

            foreach(var item in items)
            {
                // Items that are not IGridElement are skipped because they carry no position.
                if(!(item is IGridElement gridElement))
                {
                    continue;
                }

                // An exception while creating or placing one view skips only that item. The
                // remaining items are still added and the event still fires.
                try
                {
                    // If the template's root is not a ShapeContainer, view is null and the item is
                    // skipped. This keeps every populated child castable for the SelectedItem
                    // lookup.
                    var view = ItemTemplate.CreateContent() as ShapeContainer;

                    if (view != null)
                    {
                        // BindingContext is set before the view is added, so its bindings resolve
                        // against the item. Children.Add takes the column first, then the row.
                        view.BindingContext = gridElement;
                        this.Children.Add(view, gridElement.Column, gridElement.Row);
                        // Spans are applied after the add. Example: Column 1, Row 2, ColumnSpan 2
                        // and RowSpan 1 make the view cover columns 1 and 2 of row 2.
                        Grid.SetColumnSpan(view, gridElement.ColumnSpan);
                        Grid.SetRowSpan(view, gridElement.RowSpan);
                    }
                }
                catch (Exception)
                {

                }

            }

            PopulationCompleted?.Invoke(this, new ItemsEventArgs(this.Children));
        }

        #endregion Methods
        
    }
}
