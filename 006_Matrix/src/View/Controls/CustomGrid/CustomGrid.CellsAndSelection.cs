/*
 * Manages the cells, placeholder areas and selection state of a grid control. Cells are created
 * over single-area placeholders in the base grid and linked to the areas they span; those areas
 * are marked covered or uncovered depending on whether ItemsSource has an item at the cell's
 * origin. A selection starts from a cell's Selected event or a tap on a selection border and goes
 * through SelectCustomGridCell. That method updates SelectedCell, SelectedItem, SelectedCells and
 * the two grid-position collections, and draws a SelectionBorder on the main grid. Removal undoes
 * the same state, finding each border through its associated cell.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using SelectionChangedEventArgs = Matrix.View.Controls.CustomGrid.Utilities.Events.SelectionChangedEventArgs;

namespace Matrix.View.Controls.CustomGrid
{
    public partial class CustomGrid : Xamarin.Forms.Grid
    {
        /// <summary>
        /// Removes a single row: the lowest Row index among the selected cells, not every row that
        /// has a selection. For example, with selected cells in rows 3, 1 and 4, only row 1 is
        /// removed. It does nothing when no cell is selected or RowsRequest is below 2. Afterwards
        /// all borders, SelectedCell and SelectedCells are reset.
        /// </summary>
        private void RemoveRows()
        {
            if (SelectedCells == null || SelectedCells.Count < 1 || RowsRequest < 2)
                return;

            var orderedCells = SelectedCells.OrderBy(element => element.Row).ToList();

            var rowToRemove = orderedCells.FirstOrDefault().Row;

            RemoveRowAt(rowToRemove);

            ClearSelectionBorders();
            SelectedCell = null;
            SelectedCells.Clear();
        }

        private void SetCellSpacing()
        {
            // CellSpacing is a percentage of the smaller side. For a 400 by 300 grid with
            // CellSpacing 2, the spacing is 2 * 300 / 100 = 6. The result depends on the current
            // size, so it is only meaningful once the grid has been laid out.
            var absoluteSize = Math.Min(this.Height, this.Width);

            _absoluteCellSpacing = (CellSpacing * absoluteSize) / 100;

            // The same absolute value is used for the outer padding and for the gaps between rows
            // and columns, so the edges match the inner gaps.
            _mainGrid.Padding = new Thickness(_absoluteCellSpacing);
            _mainGrid.ColumnSpacing = _absoluteCellSpacing;
            _mainGrid.RowSpacing = _absoluteCellSpacing;
        }

        private void SetSingleGridAreaPosition(CellSingleArea area, int column, int row, int columnSpan, int rowSpan)
        {
            // A null area is ignored. Otherwise the area is added to the base grid before it is
            // positioned.
            if (area == null) return;

            _baseGrid.Children.Add(area);
            area.SetPosition(column, row, columnSpan, rowSpan);
        }

        /// <summary>
        /// Creates a placeholder area in the base grid that spans one column and one row unless
        /// spans are given.
        /// </summary>
        private void InitSingleGridArea(int column, int row, int columnSpan = 1, int rowSpan = 1)
        {
            var area = new CellSingleArea();
            SetSingleGridAreaPosition(area, column, row, columnSpan, rowSpan);
        }

        private void SetSingleGridAreaPositionIndex()
        {
            if (SingleGridAreas == null || SingleGridAreas?.Count < 1)
                return;

            // OrderBy is a stable sort, so areas in the same row keep their existing list order.
            // Indexes run from 0 to Count - 1 in row order.
            var areas = SingleGridAreas.OrderBy(element => element.Row).ToList();

            for (int i = 0; i < areas.Count; i++)
            {
                areas[i].SetGridPositionIndex(i);
            }
        }

        private void RemoveCellSingleArea(CellSingleArea cellSingleAreaToRemove)
        {
            // Removes the area from the base grid only. SingleGridAreas is left unchanged.
            _baseGrid.Children.Remove(cellSingleAreaToRemove);
        }

        /// <summary>
        /// Only areas whose state differs are switched, so already uncovered areas are left
        /// untouched.
        /// </summary>
        private void UncoverCoveredAreas(List<CellSingleArea> areasToUncover)
        {
            if (areasToUncover == null || areasToUncover.Count < 1) return;

            foreach (var area in areasToUncover)
            {
                if (area.IsCovered)
                    area.SetAsUncovered();
            }
        }

        /// <summary>
        /// Only areas that are not yet covered are switched, so covered areas are left untouched.
        /// </summary>
        private void CoverFreeAreas(List<CellSingleArea> areasToCover)
        {
            if (areasToCover == null || areasToCover.Count < 1) return;

            foreach (var area in areasToCover)
            {
                if (!area.IsCovered)
                    area.SetAsCovered();
            }
        }

        /// <summary>
        /// Creates a 1x1 cell on every area that is uncovered when the loop reaches it. Returns
        /// null rather than an empty list when the input is empty or no cell was created, so
        /// callers must check for null.
        /// </summary>
        private List<CustomGridCell> PopulateFreeAreas(List<CellSingleArea> areasToCover, bool setAreasAsCovered = true)
        {
            if (areasToCover == null || areasToCover.Count < 1)
                return null;

            List<CustomGridCell> cellsToPopulate = null;

            foreach (var area in areasToCover)
            {
                if (!area.IsCovered)
                {
                    cellsToPopulate = cellsToPopulate ?? new List<CustomGridCell>();
                    var cell = InitializeCell(area.Column, area.Row);
                    cellsToPopulate.Add(cell);
                }
            }

            // InitializeCell already marks each new cell's areas covered or uncovered based on
            // ItemsSource. This step then covers every listed area regardless of that choice.
            if (setAreasAsCovered)
                CoverFreeAreas(areasToCover);

            return cellsToPopulate;
        }

        private void SetCellPosition(CustomGridCell cell, int column, int row, int columnSpan, int rowSpan)
        {
            if (cell == null) return;

            cell.SetPosition(column, row, columnSpan, rowSpan);
        }


        private void SetCellPosition(CustomGridCell cell, GridPosition newGridPosition)
        {
            // A null position is ignored. Otherwise its four values are forwarded to the overload
            // that checks the cell.
            if (newGridPosition == null) return;

            SetCellPosition(cell, newGridPosition.Column, newGridPosition.Row, newGridPosition.ColumnSpan, newGridPosition.RowSpan);
        }

        private void SetStartingCellPositionAndBounds(CustomGridCell cell)
        {
            // Snapshots the cell's current grid position, index and measured bounds.
            // ReplaceCellToStartingPosition and later code read these snapshots back.
            if (cell == null) return;

            var position = new GridPosition()
            {
                Column = cell.Column,
                Row = cell.Row,
                ColumnSpan = cell.ColumnSpan,
                RowSpan = cell.RowSpan,
                Index = cell.GridPositionIndex
            };

            var bounds = new Bounds()
            {
                Height = cell.Height,
                Margin = cell.Margin,
                Width = cell.Width,
                X = cell.X,
                Y = cell.Y
            };

            cell.SetStartingGridPosition(position);
            cell.SetStartingBounds(bounds);
        }

        /// <summary>
        /// Links the new cell to every area inside its span rectangle, with inclusive bounds. For
        /// column 2, row 1, columnSpan 2, rowSpan 1, that covers columns 2 to 3 in row 1.
        /// SingleGridAreas and ItemsSource must both be set, because LINQ throws on a null source.
        /// </summary>
        private CustomGridCell InitializeCell(int column, int row, int columnSpan = 1, int rowSpan = 1)
        {
            var cell = new CustomGridCell();
            cell.Selected += Cell_Selected;
            cell.Deselected += Cell_Deselected;

            cell.InitialLinkedAreas = SingleGridAreas.Where(item => item.Column >= column && item.Column <= column + columnSpan - 1 && item.Row >= row && item.Row <= row + rowSpan - 1).ToList();

            // Only the cell's origin is compared with the items. An item is not matched against
            // the whole span.
            if (!ItemsSource.Any(item => item.Column == column && item.Row == row))
            {
                cell.InitialLinkedAreas.ForEach(area => area.SetAsUncovered());
            }
            else
            {
                cell.InitialLinkedAreas.ForEach(area => area.SetAsCovered());
            }

            _mainGrid.Children.Add(cell);

            // Sends the cell to the back of the main grid, so that selection borders added later
            // stay above it.
            _mainGrid.LowerChild(cell);

            SetCellPosition(cell, column, row, columnSpan, rowSpan);
            SetStartingCellPositionAndBounds(cell);

            // The list is created on first use. Every initialized cell is tracked here until
            // RemoveCell takes it out.
            CustomGridCellList = CustomGridCellList ?? new List<CustomGridCell>();
            CustomGridCellList.Add(cell);

            return cell;
        }

        private void ReplaceCellToStartingPosition(CustomGridCell cell)
        {
            // Restores only the grid position and spans recorded when the cell was created. The
            // stored bounds are not applied.
            if (cell == null) return;

            SetCellPosition(cell, cell.StartingGridPosition.Column, cell.StartingGridPosition.Row, cell.StartingGridPosition.ColumnSpan, cell.StartingGridPosition.RowSpan);
        }

        /// <summary>
        /// A single tap on a border reselects its cell. In Single mode this returns at once because
        /// the cell is already selected. In Multiple mode it toggles the cell off.
        /// </summary>
        private void SelectionBorder_EventOneTapped(object sender, EventArgs e)
        {
            var selectionBorder = sender as SelectionBorder;
            if (selectionBorder == null) return;

            SelectCustomGridCell(selectionBorder.AssociatedCustomGridCell);
        }

        private void Cell_CreateCellContainerDoubleTapped(object sender, EventArgs e)
        {
            // The event is raised on every double tap. The command runs only when the border's
            // cell is empty and selected, and it receives a one-element list holding that cell's
            // current position.
            PlaceholderDoubleTapped?.Invoke(this, null);

            if (sender is SelectionBorder selectionBorder && !selectionBorder.AssociatedCustomGridCell.HasContent && selectionBorder.AssociatedCustomGridCell.IsSelected)
            {
                var parameter = new List<GridPosition> { selectionBorder.AssociatedCustomGridCell.CurrentGridPosition };

                PlaceholderDoubleTappedCommandParameter = parameter;
                PlaceholderDoubleTappedCommand?.Execute(PlaceholderDoubleTappedCommandParameter);
            }

            // Unsubscribes this border after its first double tap. A later double tap on the same
            // border does nothing until a new border is drawn.
            var createCellContainerGridPosition = sender as SelectionBorder;
            if (createCellContainerGridPosition != null)
                createCellContainerGridPosition.EventDoubleTapped -= Cell_CreateCellContainerDoubleTapped;
        }

        void Cell_CellContentTapped(object sender, EventArgs e)
        {
            // Forwards a tap on cell content as the grid's CellTapped event, with null event args.
            CellTapped?.Invoke(this, null);
        }

        /// <summary>
        /// The order matters. The bound item leaves currentItems, CellRemoving fires while the cell
        /// is still fully attached, then the handlers, grid child, list entry and selection entries
        /// are removed, and CellRemoved fires last.
        /// </summary>
        private void RemoveCell(CustomGridCell cellToRemove)
        {
            if (cellToRemove == null) return;

            var item = cellToRemove.BindingContext as IGridElement;

            if (item != null)
                currentItems.Remove(item);

            CellRemoving?.Invoke(this, new ItemEventArgs(cellToRemove));

            cellToRemove.Selected -= Cell_Selected;
            cellToRemove.Deselected -= Cell_Deselected;

            _mainGrid.Children.Remove(cellToRemove);

            CustomGridCellList.Remove(cellToRemove);

            SelectedCells?.Remove(cellToRemove);
            RemoveFromSelectedEmptyGridPosition(cellToRemove.CurrentGridPosition);

            CellRemoved?.Invoke(this, new ItemEventArgs(cellToRemove));
        }

        /// <summary>
        /// RemoveCell removes each cell from CustomGridCellList, so passing that same list here
        /// would modify it during the foreach and throw. Pass a separate list.
        /// </summary>
        private void RemoveCells(List<CustomGridCell> cellsToRemove)
        {
            if (cellsToRemove == null || cellsToRemove?.Count < 1) return;

            foreach (var cell in cellsToRemove)
            {
                RemoveCell(cell);
            }
        }

        /// <summary>
        /// Adds a position to SelectedGridPositions only when no entry matches it under the ==
        /// operator, and creates the collection on first use.
        /// </summary>
        private void AddSelectedGridPosition(GridPosition gridPosition)
        {
            if (gridPosition == null) return;

            SelectedGridPositions = SelectedGridPositions ?? new ObservableCollection<GridPosition>();

            if (!SelectedGridPositions.Any(element => element == gridPosition))
            {
                SelectedGridPositions.Add(gridPosition);
            }
        }

        private void RemoveSelectedGridPosition(GridPosition gridPosition)
        {
            if (gridPosition == null) return;

            SelectedGridPositions?.Remove(gridPosition);
        }

        /// <summary>
        /// IsSelected is set only when the cell is newly added. The empty-position set is updated
        /// on every call: cells with content are taken out of it and empty cells are put in.
        /// </summary>
        private void AddSelectedCell(CustomGridCell customGridCell)
        {
            if (customGridCell == null) return;

            SelectedCells = SelectedCells ?? new ObservableCollection<CustomGridCell>();

            if (!SelectedCells.Any(element => element == customGridCell))
            {
                customGridCell.IsSelected = true;
                SelectedCells.Add(customGridCell);
            }

            if (customGridCell.HasContent)
                RemoveFromSelectedEmptyGridPosition(customGridCell.CurrentGridPosition);
            else
                AddToSelectedEmptyGridPosition(customGridCell.CurrentGridPosition);

            AddSelectedGridPosition(customGridCell?.CurrentGridPosition);
        }


        /// <summary>
        /// Duplicates are detected with Equals. The collection is created on first use.
        /// </summary>
        private void AddToSelectedEmptyGridPosition(GridPosition gridPosition)
        {
            if (gridPosition == null) return;

            SelectedEmptyGridPositions = SelectedEmptyGridPositions ?? new ObservableCollection<GridPosition>();

            if (!SelectedEmptyGridPositions.Any(element => element.Equals(gridPosition)))
            {
                SelectedEmptyGridPositions.Add(gridPosition);
            }
        }

        /// <summary>
        /// Nothing happens when the position is null or the collection was never created.
        /// </summary>
        private void RemoveFromSelectedEmptyGridPosition(GridPosition gridPosition)
        {
            if (gridPosition == null) return;

            SelectedEmptyGridPositions?.Remove(gridPosition);
        }

        /// <summary>
        /// Clears every trace of one selected cell: its flag, its list entry, both position entries
        /// and its border, which is found through AssociatedCustomGridCell.
        /// </summary>
        private void RemoveSelectedCell(CustomGridCell customGridCell)
        {
            if (customGridCell == null) return;

            customGridCell.IsSelected = false;

            SelectedCells?.Remove(customGridCell);
            RemoveFromSelectedEmptyGridPosition(customGridCell.CurrentGridPosition);
            RemoveSelectedGridPosition(customGridCell?.CurrentGridPosition);

            var selectionBorderToRemove = _selectionBorders.FirstOrDefault(s => s.AssociatedCustomGridCell == customGridCell);
            RemoveSelectionBorder(selectionBorderToRemove);

            // In Multiple mode, SelectedCell falls back to the most recently added remaining cell,
            // or null when none is left. The border and cell pair is also removed from
            // MultipleSelection.
            if (RequiredSelectionMode == SelectionMode.Multiple)
            {
                if (customGridCell == SelectedCell)
                    SelectedCell = SelectedCells?.LastOrDefault();

                MultipleSelection.Remove((selectionBorderToRemove, customGridCell));
            }
        }

        private void RemoveSelectedCells()
        {
            if (SelectedCells?.Any() == true)
            {
                // The loop runs backwards because each Remove shifts the later indexes.
                for (int i = SelectedCells.Count - 1; i >= 0; i--)
                {
                    var item = SelectedCells[i];
                    if (item != null)
                    {
                        item.IsSelected = false;
                        SelectedCells.Remove(item);
                        RemoveSelectedGridPosition(item.CurrentGridPosition);
                        RemoveFromSelectedEmptyGridPosition(item.CurrentGridPosition);
                    }
                }

                // All borders are removed, not only those of the cells cleared above. SelectedCell
                // and MultipleSelection are left as they are.
                ClearSelectionBorders();
            }
        }

        private void Cell_Deselected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The reference comparisons use the == operator on object, which compares references. In
        /// Single mode, every other item is removed and the chosen item is added if absent. For
        /// example, [a, b, c] with b selected becomes [b]. In Multiple mode the item is only added
        /// if absent, and SelectionMode.None changes nothing.
        /// </summary>
        private void SelectItem(object selectedItem, CustomGridCell cellToSelect)
        {
            SelectedItems = SelectedItems ?? new ObservableCollection<object>();

            switch (RequiredSelectionMode)
            {
                case SelectionMode.Single:
                    if (SelectedItems != null)
                    {
                        if (SelectedItems?.Count > 0)
                        {
                            // clean selected items
                            int t = SelectedItems.Count;

                            // iterate collection
                            while (t-- > 0)
                            {
                                var item = SelectedItems[t];
                                if (item != selectedItem)
                                {
                                    // remove from collection
                                    SelectedItems.Remove(item);
                                }
                            }
                        }
                    }

                    if (SelectedItems.Any(element => element == selectedItem))
                        break;

                    // add selected item
                    SelectedItems.Add(selectedItem);

                    break;
                case SelectionMode.Multiple:
                    if (SelectedItems.Any(element => element == selectedItem))
                        break;

                    // if not present
                    // add to selected items
                    SelectedItems.Add(selectedItem);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clearing also resets the mode to Single, so any mode set before this call is replaced.
        /// </summary>
        public void HandleSelectionModeSwitch()
        {
            ClearSelection();
        }

        /// <summary>
        /// Clears the selected controls, and the actives selection marks drawn
        /// </summary>
        public void ClearSelection()
        {
            // When no border has ever been drawn, nothing is cleared here, and the mode is not
            // reset either.
            if (_selectionBorders != null)
            {
                // single selection
                // the tapped control
                RemoveSelectionBorder(_selectionBorders.FirstOrDefault(s => s.AssociatedCustomGridCell == SelectedCell));
                RemoveSelectedCells();
                SelectedItem = null;
                SelectedItems?.Clear();

                // multiple selection
                foreach (var item in MultipleSelection)
                {
                    if (item.Item1 != null)
                        RemoveSelectionBorder(item.Item1);
                }
                MultipleSelection = MultipleSelection ?? new List<(SelectionBorder, CustomGridCell)>();
                MultipleSelection.Clear();

                // The mode is reset on CurrentCustomGrid rather than through this instance's own
                // property.
                CurrentCustomGrid.RequiredSelectionMode = SelectionMode.Single;
                SelectedCell = null;
            }
        }

        /// <summary>
        /// Any exception is caught and ignored. A failure partway through therefore leaves partial
        /// updates and raises no event.
        /// </summary>
        private void SelectCustomGridCell(CustomGridCell cellToSelect)
        {
            try
            {
                var previousSelectedCell = SelectedCell;

                switch (RequiredSelectionMode)
                {
                    case SelectionMode.Single:
                        // Reselecting the current cell returns before the event is raised.
                        // Otherwise the previous cell is deselected first, which is a no-op when
                        // it is null.
                        if (cellToSelect == SelectedCell) return;

                        RemoveSelectedCell(previousSelectedCell);
                        SelectedCell = cellToSelect;
                        // Records the cell's bounds at the moment of selection, replacing the
                        // snapshot taken in InitializeCell.
                        SelectedCell.SetStartingBounds(new Bounds() 
                        { 
                            Height = SelectedCell.Height,
                            Width = SelectedCell.Width,
                            Margin = SelectedCell.Margin,
                            X = SelectedCell.X,
                            Y = SelectedCell.Y
                        });

                        // SelectedItem is the content's binding context, or null for an empty
                        // placeholder cell.
                        if (cellToSelect.HasContent)
                            SelectedItem = cellToSelect.Content.BindingContext;
                        else
                            SelectedItem = null;

                        AddSelectedCell(cellToSelect);
                        DrawSelectionBorder(cellToSelect);

                        break;

                    case SelectionMode.Multiple:
                        // Membership in SelectedCells decides whether the tap deselects or adds,
                        // so Multiple mode works as a toggle.
                        if (SelectedCells?.Any(element => element == cellToSelect) == true)
                        {
                            RemoveSelectedCell(cellToSelect);

                            // A cell without content has no bound item, so nothing is removed
                            // from the selected items for it.
                            var gridElement = cellToSelect.Content?.BindingContext as IGridElement;
                            if (gridElement != null)
                            {
                                SelectedItems?.Remove(gridElement);

                                // When the removed item was the current SelectedItem, the last
                                // remaining selected item takes its place, or null when none is
                                // left.
                                if (SelectedItem == gridElement)
                                    SelectedItem = SelectedItems?.LastOrDefault();
                            }
                        }
                        else
                        {
                            SelectedCell = cellToSelect;
                            SelectedCell.SetStartingBounds(new Bounds()
                            {
                                Height = SelectedCell.Height,
                                Width = SelectedCell.Width,
                                Margin = SelectedCell.Margin,
                                X = SelectedCell.X,
                                Y = SelectedCell.Y
                            });

                            if (cellToSelect.HasContent)
                                SelectedItem = cellToSelect.Content.BindingContext;
                            else
                                SelectedItem = null;

                            AddSelectedCell(cellToSelect);
                            var grid = DrawSelectionBorder(cellToSelect);


                            // The pair is stored so that ClearSelection can remove the border and
                            // RemoveSelectedCell can drop this exact entry.
                            MultipleSelection.Add((grid, cellToSelect));
                        }

                        break;
                }

                SelectedCustomGridCellChanged?.Invoke(this, new SelectionChangedEventArgs(previousSelectedCell, SelectedCell));

            }
            catch (Exception)
            {

            }
        }

        private void Cell_Selected(object sender, EventArgs e)
        {
            try
            {
                // A cell's selection request is ignored while the selection mode is None.
                if (RequiredSelectionMode == SelectionMode.None)
                    return;

                var customGridCell = sender as CustomGridCell;
                if (customGridCell == null) return;

                SelectCustomGridCell(customGridCell);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Both tap handlers are detached before the border leaves the main grid and the tracking
        /// list, so a removed border no longer drives selection.
        /// </summary>
        private void RemoveSelectionBorder(SelectionBorder selectionBorderToRemove)
        {
            if (selectionBorderToRemove == null)
                return;

            selectionBorderToRemove.EventDoubleTapped -= Cell_CreateCellContainerDoubleTapped;
            selectionBorderToRemove.EventOneTapped -= SelectionBorder_EventOneTapped;

            _mainGrid.Children.Remove(selectionBorderToRemove);
            _selectionBorders.Remove(selectionBorderToRemove);
        }

        public void ClearSelectionBorders()
        {
            if (_selectionBorders == null || _selectionBorders?.Count < 1)
                return;

            // The loop counts down because RemoveSelectionBorder shrinks _selectionBorders on each
            // pass.
            var t = _selectionBorders.Count;
            while (t-- > 0)
            {
                RemoveSelectionBorder(_selectionBorders[t]);
            }
        }

        /// <summary>
        /// Places a border at the cell's origin and copies its spans when they are positive. The
        /// border is raised above all children, so it receives taps before the cell underneath.
        /// </summary>
        public SelectionBorder DrawSelectionBorder(CustomGridCell selectedCell)
        {
            if (selectedCell == null) return null;

            SelectionBorder selectionMark = new SelectionBorder();
            selectionMark.AssociatedCustomGridCell = selectedCell;
            _mainGrid.Children.Add(selectionMark, selectedCell.Column, selectedCell.Row);

            if (selectedCell.ColumnSpan > 0)
                Grid.SetColumnSpan(selectionMark, selectedCell.ColumnSpan);

            if (selectedCell.RowSpan > 0)
                Grid.SetRowSpan(selectionMark, selectedCell.RowSpan);

            _mainGrid.RaiseChild(selectionMark);

            _selectionBorders = _selectionBorders ?? new List<SelectionBorder>();
            _selectionBorders.Add(selectionMark);
            selectionMark.EventDoubleTapped += Cell_CreateCellContainerDoubleTapped;
            // Removing the handler before adding it keeps at most one subscription for the
            // single-tap handler.
            selectionMark.EventOneTapped -= SelectionBorder_EventOneTapped;
            selectionMark.EventOneTapped += SelectionBorder_EventOneTapped;

            return selectionMark;
        }
    }
}
