using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Controls.IControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.ViewModels;
using Grid = Xamarin.Forms.Grid;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;


namespace Matrix.View.Controls.CustomGrid
{
    public partial class CustomGrid : Grid
    {
        public void RefreshSelectionBorderPosition()
        {
            // Only the first SelectionBorder child is moved, to match the selected cell's position
            // and spans. With no border or no selection this does nothing.
            var selectionBorder = _mainGrid.Children.FirstOrDefault(element => element is SelectionBorder) as SelectionBorder;
            if (selectionBorder == null || SelectedCell == null)
            {
                return;
            }

            SetColumn(selectionBorder, SelectedCell.Column);
            SetRow(selectionBorder, SelectedCell.Row);
            SetColumnSpan(selectionBorder, SelectedCell.ColumnSpan);
            SetRowSpan(selectionBorder, SelectedCell.RowSpan);
        }

        private void AlignCellToSelectionBorder(SelectionBorder selectionBorder)
        {
            // The same 15 is added on every side of the border's margin so the cell content sits
            // inside the border while it is being resized.
            var leftGap = 15; // quite arbitrary gap distance, which is necessary to perfectly align selection border with cell content after resizing
            var topGap = 15;
            var rightGap = 15;
            var bottomGap = 15;
            SelectedCell.Margin = new Thickness(selectionBorder.Margin.Left + leftGap,
                                                selectionBorder.Margin.Top + topGap,
                                                selectionBorder.Margin.Right + rightGap,
                                                selectionBorder.Margin.Bottom + bottomGap);
        }

        private void CreateEmptyGrid()
        {
            
            CreateBaseRows(); // this create rows on the two grids on the same time
            CreateBaseColumns(); // this create columns on the two grids on the same time
            CreateRows(-1, -1); // this create rows below the central two grids
            CreateColumns(-1, -1); // this create columns on the right of the central two grids

            /// populate all created grids
            PopulateBaseRows(0, RowsRequest);

            /// Populate all grid cells
            int[] placeholderIndexes = Enumerable.Range(0, ColumnsRequest).ToArray();

            // Every column index in every row gets a placeholder.
            PopulateRows(0, RowsRequest, placeholderIndexes);
        }

        public void ResetAllGrid()
        {
            // resets selected elements and selection border
            SelectedItem = null;
            // The selection is cleared before the children and definitions are removed, so nothing
            // points at cells that are being deleted.
            SelectedItems?.Clear();
            SelectedCell = null;
            SelectedCells?.Clear();
            ClearSelectionBorders();

            // clears all children views
            _baseGrid.Children.Clear();

            // clears all base row definitions
            _baseGrid.RowDefinitions.Clear();

            // clears all row definitions
            _mainGrid.RowDefinitions.Clear();

            // clears all base column definitions
            _baseGrid.ColumnDefinitions.Clear();

            // clears all column definitions
            _mainGrid.ColumnDefinitions.Clear(); // clears all column definitions

            if (CustomGridCellList != null)
            {
                // Iterates over a copy because RemoveCell changes CustomGridCellList.
                foreach (CustomGridCell cell in new List<CustomGridCell>(CustomGridCellList))
                {
                    RemoveCell(cell);
                }
                CustomGridCellList.Clear();
            }
        }

        /// <summary>
        /// Keeps exactly one 1x1 placeholder on every grid position no item covers. Empty cells
        /// that are spanned, or that sit on covered positions, are removed. Does nothing while
        /// refreshing is paused.
        /// </summary>
        public void RefreshPlaceHolders(bool checkNewOrDeletedElements = true)
        {

            if (refreshingPlacholdersPaused)
            {
                return;
            }

            if (checkNewOrDeletedElements)
            {
                AddOrRemoveCustomGridElements();
            }

            // Null when CustomGridCellList is null. In that case every free position gets a new
            // placeholder and nothing is removed.
            List<CustomGridCell> customGridCellsNotContainingContent = CustomGridCellList?
                                                                                         .Where(x => !x.HasContent)
                                                                                           .ToList();

            List<(int, int)> containersCell = new List<(int, int)>();

            /// this for loop add all cell positions occupied by this.ItemSource in the containersCell list
            foreach (CellContainerDescriptor cellContainer in ItemsSource)
            {
                for (int r = 0; r < cellContainer.RowSpan; r++)
                {
                    for (int c = 0; c < cellContainer.ColumnSpan; c++)
                    {
                        containersCell.Add((cellContainer.Row + r, cellContainer.Column + c));
                    }
                }
            }

            /// this for loop cycle all the empty cell and create a cell with CreatePlaceholder
            /// only if the current cell is not contained in the containersCell list.
            /// If the specified cell position is not contained in cellContainersList is removed from the customGridCellsNotContainingContent
            for (int row = 0; row < RowsRequest; row++)
            {
                for (int column = 0; column < ColumnsRequest; column++)
                {
                    // containersCell is a list, so each lookup is linear. The whole check costs
                    // about rows x columns x covered positions.
                    if (!containersCell.Contains((row, column)))
                    {
                        if (customGridCellsNotContainingContent != null)
                        {
                            // An existing 1x1 empty cell at this position is kept and taken out of
                            // the removal list. Any empty cell left in that list after the loop is
                            // deleted.
                            if (!customGridCellsNotContainingContent.Any(x => x.Row == row && x.Column == column && x.RowSpan == 1 && x.ColumnSpan == 1))
                            {
                                _ = InitializeCell(column, row, 1, 1);
                            }
                            else
                            {
                                customGridCellsNotContainingContent.RemoveAll(x => x.Row == row && x.Column == column);
                            }
                        }
                        else
                        {
                            _ = InitializeCell(column, row, 1, 1);
                        }
                    }
                }
            }

            RemoveCells(customGridCellsNotContainingContent);
        }

        /// <summary>
        /// Rebuilds the grid from ItemsSource. A non-empty source makes one cell per item, an empty
        /// one makes a grid of placeholders only, and a null source leaves the grid untouched.
        /// </summary>
        public void InitializeCustomGrid()
        {
            if (ItemsSource == null)
            {
                return;
            }

            if ((ItemsSource != null) && (ItemsSource.Count > 0))
            {
                ResetAllGrid();
            
                CreateBaseRows(); // this create rows on the two grids on the same time
                CreateBaseColumns(); // this create columns on the two grids on the same time
                CreateRows(-1, -1); // this create rows below the central two grids
                CreateColumns(-1, -1); // this create columns on the right of the central two grids

                /// populate all created grids
                PopulateBaseRows(0, RowsRequest);

                foreach (CellContainerDescriptor cellContainer in ItemsSource)
                {
                    IGridElement itemSourceData = cellContainer;

                    if (itemSourceData != null)
                    {
                        CustomGridCell newCell = InitializeCell(itemSourceData.Column, 
                                                                itemSourceData.Row,
                                                                itemSourceData.ColumnSpan,
                                                                itemSourceData.RowSpan);

                        DynamicPopulateCells(cellContainer, true, newCell);
                    }
                }
            }

            else if ((ItemsSource != null) && (ItemsSource.Count == 0))
            {

                ResetAllGrid();
                CreateEmptyGrid();

            }
            
            else
            {
                ResetAllGrid();
            }

            if (ItemsSource != null)
            {
                IEnumerable<object> itemsSourceEnum = ItemsSource;
                if (itemsSourceEnum != null)
                {
                    // Takes a snapshot of the items, so AddOrRemoveCustomGridElements can later
                    // find additions and removals by comparing against it.
                    currentItems = new List<object>(itemsSourceEnum);
                }
            }
            else if (ItemsSource == null)
            {
                currentItems = null;
            }
            RefreshPlaceHolders();
        }

        private void ToggleAutomaticAddRemove(bool mode)
        {
            automaticAddRemoveActive = mode;
        }

        public void AddOrRemoveCustomGridElements()
        {

            if ((ItemsSource == null) || (!automaticAddRemoveActive))
            {
                return;
            }

            // currentItems is only set by InitializeCustomGrid and by this method, so it must run
            // first or this call throws on null.
            if (currentItems.SequenceEqual(ItemsSource))
            {
                return;
            }

            List<object> previousItemsSource = new List<object>();
            List<object> previousCurrentItems = new List<object>();
            if (currentItems != null)
            {
                IEnumerable<object> currentItemsEn = currentItems;
                if (currentItemsEn != null)
                {
                    previousCurrentItems = new List<object>(currentItemsEn);
                }
            }
            if (ItemsSource != null)
            {
                IEnumerable<object> itemsSourceEnum = ItemsSource;
                if (itemsSourceEnum != null)
                {
                    previousItemsSource = new List<object>(itemsSourceEnum);
                }
            }
            // Except compares by the items' equality and drops duplicates. An item listed twice is
            // handled only once.
            List<object> addedItems = previousItemsSource.Except(previousCurrentItems).ToList();
            List<object> removedItems = previousCurrentItems.Except(previousItemsSource).ToList();


            // Additions are applied first, then removals. A removed item whose cell was taken over
            // by an added item is left alone; otherwise the cell still bound to it is removed.
            if (addedItems.Any())
            {
                foreach (var item in addedItems)
                {
                    DynamicPopulateCells(item, true);
                }
            }
            if (removedItems.Any())
            {
                foreach (var item in removedItems)
                {
                    CustomGridCell removedCell = CustomGridCellList?.FirstOrDefault(x => x.BindingContext == item);
                    if (removedCell != null)
                    {
                        DynamicPopulateCells(item, false, removedCell);
                    }
                }
            }
            currentItems = new List<object>(previousItemsSource);
        }

        public void DynamicPopulateCells(object item, bool isAdding, CustomGridCell customGridCell = null)
        {
            if (!(item is IGridElement itemSourceData))
            {
                return;
            }

            if (isAdding)
            {
                int containerColumn = itemSourceData.Column;
                int containerRow = itemSourceData.Row;

                // When no cell is passed in, the item reuses the cell at its top-left position,
                // which is usually a placeholder. A new cell is made only if that position has
                // none.
                customGridCell ??= CustomGridCellList.Where(x => x.Column == containerColumn && 
                                                          x.Row == containerRow)
                                                     .FirstOrDefault();

                customGridCell ??= InitializeCell(containerColumn, containerRow, itemSourceData.ColumnSpan, itemSourceData.RowSpan);

                customGridCell.ColumnSpan = itemSourceData.ColumnSpan;
                customGridCell.RowSpan = itemSourceData.RowSpan;
                // these bindings bind the cell position with the binded grid element (their source,
                // as the cell still has the grid's context until CellContainerBinding)
                customGridCell.SetBinding(CustomGridCell.ColumnProperty, new Binding("Column", source: itemSourceData));
                customGridCell.SetBinding(CustomGridCell.RowProperty, new Binding("Row", source: itemSourceData));
                customGridCell.SetBinding(CustomGridCell.ColumnSpanProperty, new Binding("ColumnSpan", source: itemSourceData));
                customGridCell.SetBinding(CustomGridCell.RowSpanProperty, new Binding("RowSpan", source: itemSourceData));

                CellContainerBinding(customGridCell, itemSourceData);
            }
            else
            {
                int containerColumn = itemSourceData.Column;
                int containerRow = itemSourceData.Row;

                customGridCell ??= CustomGridCellList.Where(x => x.Column == containerColumn && 
                                                          x.Row == containerRow)
                                                     .FirstOrDefault();

                if (customGridCell != null)
                {
                    RemoveCell(customGridCell);
                }
            }
        }

        public void CellContainerBinding(CustomGridCell cell, IGridElement item)
        {
            // A cell that already shows a different grid element is being replaced. Listeners hear
            // about it before the swap, and again after it only if the new content was built.
            bool isCellContainingElementToReplace = cell.BindingContext is IGridElement && cell.BindingContext != item;
            object replacedItem = cell.BindingContext;
            if (isCellContainingElementToReplace)
            {
                itemDeletingByReplacing?.Invoke(this, replacedItem);
            }
            cell.BindingContext = item;

            try
            {

                // Without a template, or if it does not make a View, the binding context is still
                // changed but the cell stays without content and the replaced-item event is not
                // raised a second time.
                if (ItemTemplate == null)
                {
                    return;
                }

                if (!(ItemTemplate.CreateContent() is Xamarin.Forms.View view))
                {
                    return;
                }

                view.BindingContext = item;

                cell.Content = view;

                cell.HasContent = true;

                // A cell that now has content is no longer an empty selected position.
                RemoveFromSelectedEmptyGridPosition(cell.CurrentGridPosition);

                if (isCellContainingElementToReplace)
                {
                    itemDeletedByReplacing?.Invoke(this, replacedItem);
                }

            }
            catch (Exception)
            {
            }
        }

        private void SetSelectedCellContent(IGridElement content)
        {
            _ = SelectedCell;
        }

        #region cell drag and resize
        public void OnPointerPressed()
        {
            IsPointerPressed = true;

            if (CanResizeCell())
            {
                OnResizeStarting();
            }

            if (CanDragCell())
            {
                OnDragStarting();
            }
        }

        public void OnPointerMoved()
        {
            // Both checks run on every move. Resizing and dragging are each gated by their own
            // condition.
            ResizeCell(CanResizeCell());
            DragCell(CanDragCell());
        }

        public void OnPointerReleased()
        {
            IsPointerPressed = false;

            if (CellResizing)
            {
                // Only a move that really resized anchors the cell. A press and release with no
                // movement leaves CellResizing false.
                ResizeAnchor();
            }

            if (CellDragging)
            {
                DragAnchor();
            }
        }

        public bool CanResizeCell()
        {

            if (!IsPointerPressed)
            {
                return false;
            }

            if (_selectionBorder == null)
            {
                return false;
            }

            // Resizing needs a handle that is pressed right now, on a selected cell that has
            // content. Placeholders cannot be resized.
            if ((_selectionBorder.LastSelectedHandle == null) ||
                _selectionBorder.LastSelectedHandle?.IsPressed == false)
            {
                return false;
            }

            if (!SelectedCell.HasContent)
            {
                return false;
            }

            return true;
        }

        private void OnResizeStarting()
        {
            // The cells that could be overlapped are collected once, when the resize begins. They
            // are checked again in ResizeAnchor and cleared in OnCellResizeEnd.
            _possibleFutureOverlappedCells = GetPossibleFutureOverlappedCells();

            

            /// set the current cell bounds as starting bounds
            SelectedCell.CurrentBounds = new Bounds()
            {
                Height = SelectedCell.Height,
                Margin = SelectedCell.Margin,
                Width = SelectedCell.Width,
                X = SelectedCell.X,
                Y = SelectedCell.Y
            };

            /// update all cell "starting bounds"
            foreach (var cell in CustomGridCellList)
            {
                // Every cell records its starting bounds and position, which ResizeAnchor compares
                // against to decide what moved.
                SetStartingCellPositionAndBounds(cell);
            }

            
        }

        private void ResizeCell(bool canResizeCell)
        {
            if (!canResizeCell)
            {
                return;
            }

            // resize the selection border based on current pointer position
            _selectionBorder.Resize(PointerAbsoluteCoordinates,
                                  _controlCell.Bounds.Size, // this is the default size of the elements on the grid
                                  SelectedCell.StartingBounds.Height, SelectedCell.StartingBounds.Width);

            // align the selected cell with the resizing selection border
            AlignCellToSelectionBorder(_selectionBorder);

            OnCellResizing();
        }

        /// <summary>
        /// This method marks that a cell is currently being resized
        /// </summary>
        private void OnCellResizing()
        {
            CellResizing = true;
        }

        private void ResizeAnchor()
        {
            if (SelectedCell == null)
            {
                return;
            }

            /// get all areas of the grid overlapped by the resized cell
            List<CellSingleArea> overlappedAreas = GetOverlappedAreas(SelectedCell.X, SelectedCell.Y,
                                                                      SelectedCell.OppositeX, SelectedCell.OppositeY);
            
            // If the resized bounds overlap no grid area, the resize is abandoned. CellResizing
            // stays true and the border is not redrawn.
            if ((overlappedAreas == null) || (overlappedAreas?.Count < 1))
            {
                return;
            }

            GridPosition startingResizingGridPosition = new GridPosition(SelectedCell.StartingGridPosition);
            List<CustomGridCell> cellToRemove = new List<CustomGridCell>();

            /// build new resizingGridPosition values
            List<CellSingleArea> listOverlappedAreas = overlappedAreas.OrderBy(element => element.Row).ToList();

            List<IGrouping<int, CellSingleArea>> overlappedRows = overlappedAreas.GroupBy(element => element.Row).ToList();

            List<IGrouping<int, CellSingleArea>> overlappedColumns = overlappedAreas.GroupBy(element => element.Column).ToList();

            var firstOverlapColumn = listOverlappedAreas.FirstOrDefault();

            GridPosition resizingGridPosition = new GridPosition(firstOverlapColumn.Column,
                                                                 firstOverlapColumn.Row,
                                                                 overlappedColumns.Count,
                                                                 overlappedRows.Count,
                                                                 firstOverlapColumn.GridPositionIndex);


            
            /// sets the resized cell margin so that, if this method doesn't call any cell movement, the cell is back to its exect
            /// resized calculation position
            SelectedCell.Margin = SelectedCell.StartingBounds.Margin;

            // If the snapped position equals the starting one, nothing moves or is reported; only
            // the border is redrawn.
            if (!SelectedCell.StartingGridPosition.Equals(resizingGridPosition))
            {
                

                /// get current selection bounds area before moving the cell
                Bounds oldResizedBounds2 = SelectedCell.CurrentBounds;

                /// get current selection bounds area before the cell movement
                List<CellSingleArea> oldResizedOverlappedAreas2 = GetOverlappedAreas(oldResizedBounds2.X, oldResizedBounds2.Y,
                                                                                         oldResizedBounds2.OppositeX, oldResizedBounds2.OppositeY);

                /// change the position and alignment of the resized cell on the grid to match the new selection bounds 
                SetCellPosition(SelectedCell, resizingGridPosition);
                // Refreshing the starting position of the resized cell keeps
                // ManageOverlappedElementsAfterResize and later resizes comparing against its new
                // placement.
                SetStartingCellPositionAndBounds(SelectedCell);

                /// after moving the cell based on the new selection bounds, if the new cell position is not equal to the old one, then:
                /// cover this space to prevent empty space on the grid
                CoverFreeAreas(overlappedAreas);

                /// find the FreedArea (the uncovered area) comparing area, from the old selection, with the new one
                /// This check if some area, which was covered by the previous
                List<CellSingleArea> freeAreaAfterResize = oldResizedOverlappedAreas2?.Except(overlappedAreas).ToList();

                /// then uncover it to prevent empty space on the grid
                UncoverCoveredAreas(freeAreaAfterResize);

                /// check if some overlapped area to the new selection is containing an BottomLeftColumn position
                /// out of bounds
                List<CustomGridCell> bottomOoverlappedCells = GetOverlappedCells(_possibleFutureOverlappedCells, listOverlappedAreas, false);
                                                                                  
                cellToRemove = ManageOverlappedElementsAfterResize(bottomOoverlappedCells, listOverlappedAreas);

                if (SelectedCell.BindingContext is IGridElement itemSourceData)
                {
                    ItemMove itemMove = new ItemMove(itemSourceData, startingResizingGridPosition, null, SelectedCell.CurrentGridPosition);
                    MessagingCenter.Send<CustomGrid, object>(this, "CellPositionChangedAfterResize", itemMove);

                    affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                            itemSourceData,
                                                                            new GridPosition(startingResizingGridPosition),
                                                                            new GridPosition(SelectedCell.CurrentGridPosition),
                                                                            GridEditorViewModel.SaveVersion));
                }

            }

            /// remove current selection border from the grid
            ClearSelectionBorders();

            /// re-draw the new selection border based on the resized cell bounds
            DrawSelectionBorder(SelectedCell);

            /// on ending resizing currentGridPosition
            OnCellResizeEnd(SelectedCell, startingResizingGridPosition, cellToRemove);
        }

        /// <summary>
        /// Removal, then reporting, then the placeholder refresh must run in this order.
        /// Placeholders fill only the spots left free once the deleted cells are gone.
        /// </summary>
        private void OnCellResizeEnd(CustomGridCell resizedCell, GridPosition resizedCellStartingGridPosition, List<CustomGridCell> cellToRemove)
        {
            CellResizing = false;
            _possibleFutureOverlappedCells = null;

            if ((resizedCell == null) || (resizedCellStartingGridPosition == null))
            {
                return;
            }

            foreach (CustomGridCell cell in cellToRemove)
            {
                RemoveCell(cell);
            }

            // Turning off automatic add/remove stops ItemsSource changes made by
            // GridElementsChanged handlers from being diffed and applied a second time by
            // AddOrRemoveCustomGridElements.
            ToggleAutomaticAddRemove(false);

            if (affectedCellContainers.Any())
            {
                // Listeners get the pre-save, change and save events in that order, once per
                // resize. The list is cleared afterwards so the next gesture starts empty.
                PreSaveUndoRedoEvent?.Invoke(this, null);

                GridElementsChanged?.Invoke(this, affectedCellContainers);

                SaveUndoRedoEvent?.Invoke(this, null);

                affectedCellContainers.Clear();

            }

            ToggleAutomaticAddRemove(true);


            // Called without arguments, so it also runs AddOrRemoveCustomGridElements now that
            // automatic mode is back on.
            RefreshPlaceHolders();
        }

        /// <summary>
        /// Returns the cells to delete rather than deleting them, so removal can happen after the
        /// selection border is redrawn, in OnCellResizeEnd. Deletions and span changes are added to
        /// affectedCellContainers for saving and undo.
        /// </summary>
        private List<CustomGridCell> ManageOverlappedElementsAfterResize(List<CustomGridCell> overlappedCells, List<CellSingleArea> overlappedAreas)
        {
            var cellToRemove = new List<CustomGridCell>();

            if ((overlappedCells == null) || (overlappedCells?.Count < 1))
            {
                return cellToRemove;
            }

            if ((overlappedAreas == null) || (overlappedAreas?.Count < 1))
            {
                return cellToRemove;
            }

            var firstOverlappedArea = overlappedAreas.FirstOrDefault();
            var lastOverlappedArea = overlappedAreas.LastOrDefault();

            /// find overlapped areas out of bounds, which need to be removed
            foreach (var area in overlappedCells)
            {
                
                /// condition comparing the resized cell overlapped area and every overlapped cell
                /// finding all the overlapped cells contained in the overlapped area
                if ((firstOverlappedArea.Column <= area.Column && lastOverlappedArea.Column >= area.EndingColumn) &&
                    (firstOverlappedArea.Row <= area.Row && lastOverlappedArea.Row >= area.EndingRow))
                {
                    if (area.BindingContext is CellContainerDescriptor itemsSourceCellContainer)
                    {
                        // The list is created lazily here, but other paths add to
                        // affectedCellContainers without a null check.
                        this.affectedCellContainers = this.affectedCellContainers ?? new List<EntityAction<IGridElement>>();

                        this.affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Deleted,
                                                                                       itemsSourceCellContainer,
                                                                                       GridEditorViewModel.SaveVersion));
                    }
                    cellToRemove.Add(area);
                }
                else if (area.ColumnSpan > 1 || area.RowSpan > 1)
                {
                    /// reduce the cell positions

                    var containableAreas = GetOverlappedAreas(area.X, area.Y,
                                                              area.OppositeX, area.OppositeY);

                    GridPosition cellGridPosition = new GridPosition()
                    {
                        Column = area.Column,
                        Row = area.Row,
                        ColumnSpan = area.ColumnSpan,
                        RowSpan = area.RowSpan,
                        Index = area.GridPositionIndex
                    };

                    /// condition comparing the resized cell overlapped area and every overlapped cell
                    /// the cell doesn't need to be removed, because just his span needs to be changed
                    /// based on if the starting column is after, the overlapped cell needs to diminish the column span
                    if (firstOverlappedArea.Column > area.Column)
                    {
                        // Shrinks the span so the cell ends in the column just before the resized
                        // cell's first overlapped column. For example, a cell at column 2 with the
                        // overlap starting at column 5 gets span 5 - 1 - 2 + 1 = 3, covering
                        // columns 2 to 4.
                        int cellNewColumn = firstOverlappedArea.Column - 1 - area.Column + 1;

                        cellGridPosition.ColumnSpan = cellNewColumn;
                    }

                    /// condition comparing the resized cell overlapped area and every overlapped cell
                    /// the cell doesn't need to be removed, because just his span needs to be changed
                    /// based on if the ending cell column is before, the overlapped cell needs to diminish the column span
                    /// and needs to change the starting column
                    else if (firstOverlappedArea.Column <= area.Column && lastOverlappedArea.Column < area.EndingColumn)
                    {
                        // The cell now starts in the first column after the overlap, and its span
                        // drops by the columns it gave up. For example, a cell at column 2
                        // spanning 4 (ending at column 5), overlapped up to column 3, moves to
                        // column 4 with span 4 - (4 - 2) = 2.
                        int newStartingColumn = lastOverlappedArea.Column + 1;
                        int columnSpanDifference = newStartingColumn - area.Column;
                        int newColumnSpan = area.ColumnSpan - columnSpanDifference;
                        cellGridPosition.Column = newStartingColumn;
                        cellGridPosition.ColumnSpan = newColumnSpan;

                    }

                    /// condition comparing the resized cell overlapped area and every overlapped cell
                    /// the cell doesn't need to be removed, because just his span needs to be changed
                    /// based on if the starting area row is after, the overlapped row needs to diminish the row span
                    else if (firstOverlappedArea.Row > area.Row)
                    {
                        // Same as the column case, on rows: a cell at row 1 with the overlap
                        // starting at row 3 gets row span 3 - 1 - 1 + 1 = 2.
                        int cellNewRowSpan = firstOverlappedArea.Row - 1 - area.Row + 1;
                        cellGridPosition.RowSpan = cellNewRowSpan;
                    }

                    /// condition comparing the resized cell overlapped area and every overlapped cell
                    /// the cell doesn't need to be removed, because just his span needs to be changed
                    /// based on if the ending cell row is before, the overlapped cell needs to diminish the row span
                    /// and needs to change the starting row
                    else if (firstOverlappedArea.Row <= area.Row && lastOverlappedArea.Row < area.EndingRow)
                    {
                        // The cell restarts in the first row after the overlap. For example, a
                        // cell at row 0 spanning 3, overlapped through row 1, becomes row 2 with
                        // span 3 - 2 = 1.
                        int newStartingRow = lastOverlappedArea.Row + 1;
                        int rowSpanDifference = newStartingRow - area.Row;
                        int newRowSpan = area.RowSpan - rowSpanDifference;
                        cellGridPosition.Row = newStartingRow;
                        cellGridPosition.RowSpan = newRowSpan;
                    }

                    /// check if current cell position is different from the mouved one, than starts the mouvement
                    if (!cellGridPosition.Equals(area.StartingGridPosition))
                    {
                        if (area.BindingContext is CellContainerDescriptor itemsSourceCellContainer)
                        {
                            affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                     itemsSourceCellContainer, new GridPosition(area.StartingGridPosition),
                                                                                     new GridPosition(cellGridPosition), GridEditorViewModel.SaveVersion));
                        }
                        
                        SetCellPosition(area, cellGridPosition);
                        SetStartingCellPositionAndBounds(area);

                        var newContainableAreas = GetOverlappedAreas(area.X, area.Y,
                                                                     area.OppositeX, area.OppositeY);

                        /// find the FreedArea (the uncovered area) comparing area, from the old position, with the new one
                        var freeAreaAfterMovement = containableAreas.Except(newContainableAreas).Except(overlappedAreas).ToList();

                        /// then uncover it to prevent empty space on the grid
                        UncoverCoveredAreas(freeAreaAfterMovement);
                    }

                }
            }

            return cellToRemove;
        }
        #endregion

    }
}
