/*
 * Declares the bindable properties of the partial CustomGrid and two helpers that place content on
 * its inner grid. The change callbacks cast the bindable object back to CustomGrid: a non-null
 * ItemsSource rebuilds the grid and listens for collection changes, SelectedItem finds the cell at
 * the element's column and row and passes it to SelectItem, and CellSpacing reapplies spacing.
 * SetCellPosition builds a cell, wires its selection events, adds it to _mainGrid, positions it
 * and records it in CustomGridCellList. Both helpers turn any exception into a false result.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls.CustomGrid.Utilities.Events;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.Shared.Utility.Descriptors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Matrix.View.Controls.CustomGrid.SelectionControls;

namespace Matrix.View.Controls.CustomGrid
{
    public partial class CustomGrid : Grid
    {
        #region Bindable Properties

        /// <summary>
        /// Command for a double tap on a placeholder, with its parameter in the next property; both
        /// default to null and bind two-way.
        /// </summary>
        public static readonly BindableProperty PlaceholderDoubleTappedCommandProperty =
            BindableProperty.Create(nameof(PlaceholderDoubleTappedCommand), typeof(ICommand), typeof(CustomGrid), null, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                }, null, null, null);

        public static readonly BindableProperty PlaceholderDoubleTappedCommandParameterProperty =
            BindableProperty.Create(nameof(PlaceholderDoubleTappedCommandParameter), typeof(object), typeof(CustomGrid), null, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                }, null, null, null);

        /// <summary>
        /// Requested column and row counts both default to 1.
        /// </summary>
        public static readonly BindableProperty ColumnsRequestProperty =
            BindableProperty.Create(nameof(ColumnsRequest), typeof(int), typeof(CustomGrid), 1, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;
                }, null, null, null);

        public static readonly BindableProperty RowsRequestProperty =
            BindableProperty.Create(nameof(RowsRequest), typeof(int), typeof(CustomGrid), 1, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;
                }, null, null, null);

        /// <summary>
        /// The default is cast to double because BindableProperty.Create rejects a default whose
        /// type differs from the declared return type, and a plain 2 would be an int.
        /// </summary>
        public static readonly BindableProperty CellSpacingProperty =
            BindableProperty.Create(nameof(CellSpacing), typeof(double), typeof(CustomGrid), (double)2, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;
                    // Every change of CellSpacing reapplies spacing to the grid through
                    // SetCellSpacing.
                    _customGrid.SetCellSpacing();
                }, null, null, null);

        /// <summary>
        /// OneWayToSource lets the grid push its collection out to the bound source. The default
        /// collection is created once with the static field, so every grid that never sets this
        /// property shares that one instance; the same holds for SelectedEmptyGridPositions below.
        /// </summary>
        public static readonly BindableProperty SelectedGridPositionsProperty =
            BindableProperty.Create(nameof(SelectedGridPositions), typeof(ObservableCollection<GridPosition>), typeof(CustomGrid), new ObservableCollection<GridPosition>(), BindingMode.OneWayToSource
                , null, (bindable, value, newValue) =>
                {
                }, null, null, null);

        public static readonly BindableProperty SelectedEmptyGridPositionsProperty =
            BindableProperty.Create(nameof(SelectedEmptyGridPositions), typeof(ObservableCollection<GridPosition>), typeof(CustomGrid), new ObservableCollection<GridPosition>(), BindingMode.OneWayToSource
                , null, (bindable, value, newValue) =>
                {
                }, null, null, null);

        public static readonly BindableProperty RequiredSelectionModeProperty =
            BindableProperty.Create(nameof(RequiredSelectionMode), typeof(SelectionMode), typeof(CustomGrid), SelectionMode.Single, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;

                    // Returns early while no cells have been created yet, so the mode can be set
                    // before ItemsSource arrives.
                    if (_customGrid.CustomGridCellList == null || _customGrid.CustomGridCellList.Count < 1) return;

                    switch ((SelectionMode)value)
                    {
                        case SelectionMode.None:
                            break;

                        case SelectionMode.Single:
                            break;

                        case SelectionMode.SingleDeselection:
                            break;

                        case SelectionMode.Multiple:
                            break;
                    }
                }, null, null, null);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<CellContainerDescriptor>), typeof(CustomGrid), null, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;

                    // Assigning null leaves the current layout and subscriptions as they are.
                    if (newValue != null)
                    {
                        // The grid is rebuilt from the new collection before listening to it, so
                        // later change notifications apply to an initialized grid.
                        _customGrid.InitializeCustomGrid();

                        // Removing the handler before adding it keeps it from being attached twice
                        // when the same collection is assigned again.
                        _customGrid.ItemsSource.CollectionChanged -= _customGrid.ItemsSource_CollectionChanged;
                        _customGrid.ItemsSource.CollectionChanged += _customGrid.ItemsSource_CollectionChanged;
                    }
                }, null, null, null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CustomGrid), null, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;

                    // Only an IGridElement can be matched to a cell: an element at Column 2, Row 1
                    // selects the cell whose Column is 2 and Row is 1. If no cell matches, or the
                    // cell list is still null, customGridCell is null when passed to SelectItem.
                    if (newValue is IGridElement categoryElement)
                    {
                        CustomGridCell customGridCell = _customGrid.CustomGridCellList?.Where((CustomGridCell element)
                            => element.Column == categoryElement.Column && element.Row == categoryElement.Row).FirstOrDefault();

                        _customGrid.SelectItem(newValue, customGridCell);
                    }
                    else
                    {
                        // A non-grid value or null clears SelectedItems only in Single mode; other
                        // modes keep their existing selection.
                        if (_customGrid.RequiredSelectionMode == SelectionMode.Single)
                        {
                            _customGrid.SelectedItems?.Clear();
                        }
                    }

                    // Raised on every change, after the selection work above, carrying both the
                    // old and the new item.
                    _customGrid.SelectedItemChanged?.Invoke(_customGrid, new Utilities.Events.SelectionChangedEventArgs(value, newValue));
                }, null, null, null);

        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(CustomGrid), null, BindingMode.TwoWay
                , null, (bindable, value, newValue) =>
                {
                }, null, null, null);

        /// <summary>
        /// The template is read one-way from the binding source.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CustomGrid), null, BindingMode.OneWay
                , null, (bindable, value, newValue) =>
                {
                    CustomGrid _customGrid = (CustomGrid)bindable;
                }, null, null, null);

        #endregion

        #region Methods

        /// <summary>
        /// Wraps a fresh CellSingleArea and delegates to the overload that takes the area; returns
        /// true unless that call throws.
        /// </summary>
        private async Task<bool> SetSingleGridAreaPosition
        (
            int column,
            int row,
            int columnSpan,
            int rowSpan
        )
        {
            try
            {
                CellSingleArea singleGridArea = new CellSingleArea();

                SetSingleGridAreaPosition(singleGridArea, column, row, columnSpan, rowSpan);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<bool> SetCellPosition
        (
            int column,
            int row,
            int columnSpan,
            int rowSpan
        )
        {
            try
            {
                // New cells start at 0.7 opacity.
                CustomGridCell customGridCell = new CustomGridCell()
                {
                    Opacity = 0.7
                };

                // Subscribing before the cell is shown means any selection on it reaches
                // Cell_Selected and Cell_Deselected.
                customGridCell.Selected += Cell_Selected;
                customGridCell.Deselected += Cell_Deselected;

                // The cell joins _mainGrid before its position is set, then
                // SetStartingCellPositionAndBounds runs on the positioned cell.
                _mainGrid.Children.Add(customGridCell);

                SetCellPosition(customGridCell, column, row, columnSpan, rowSpan);
                SetStartingCellPositionAndBounds(customGridCell);

                // The cell list is created on first use, so it stays null until the first cell is
                // placed.
                CustomGridCellList = CustomGridCellList ?? new List<CustomGridCell>();
                CustomGridCellList.Add(customGridCell);

                return true;
            }
            catch (Exception)
            {
                // A failure after the Add above leaves the cell in _mainGrid but absent from
                // CustomGridCellList.
                return false;
            }
        }

        #endregion
    }
}
