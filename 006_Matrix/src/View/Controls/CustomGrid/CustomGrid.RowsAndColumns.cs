/*
 * Inserts and removes single rows and columns of the grid, moving, stretching or trimming the
 * cells around them and reporting how their positions change. Each public operation is raised
 * between PreSaveUndoRedoEvent and SaveUndoRedoEvent. Cell changes are collected as EntityAction
 * entries in the shared affectedCellContainers list, sent in one GridElementsChanged call when
 * there are any, and then cleared. The grid definitions are adjusted next, and RowsColumnsChanged
 * reports the index that was created or deleted. The private AddColumn, AddRow and RemoveColumns
 * helpers turn the current selection into the index the public methods need.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.Utilities.Events;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.ViewModels;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Matrix.Services;
using Grid = Xamarin.Forms.Grid;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;

namespace Matrix.View.Controls.CustomGrid {
    public partial class CustomGrid : Grid {
        /// <summary>
        /// Adds one column beside startingColumn: leftOrRight -1 inserts before it and 1 inserts
        /// after it, while other values shift no cells and pass no parent rows. The base layer
        /// grows at its end first. Cells past the insertion point then move one column right, and
        /// only after that are the new column's cells created, so the fresh cells are not shifted
        /// themselves. parentRows comes from the Expand helpers or lists every row index, and is
        /// passed to PopulateColumns to build the new column.
        /// </summary>
        public void AddColumnAt(int startingColumn, int leftOrRight) {
            // Raised first, with SaveUndoRedoEvent raised last, so the whole insertion sits
            // between the two undo events.
            PreSaveUndoRedoEvent?.Invoke(this, null);
            // ColumnsRequest is incremented before the branches below, so every ColumnsRequest
            // comparison in them sees the new count.
            ColumnsRequest++;
            CreateBaseColumns();
            // Only the newly appended last base column, index ColumnsRequest - 1, is populated;
            // existing base columns are left as they are.
            PopulateBaseColumns(ColumnsRequest - 1, ColumnsRequest);

            List<CustomGridCell> selectedGridElements = null;
            int[] parentRows = null;

            if (leftOrRight == -1) {
                // Default for a left insert at column 0: the whole live cell list is shifted,
                // since every cell sits at or after column 0.
                selectedGridElements = CustomGridCellList;
                // Inserting left of a column greater than 0 moves every cell at or after it one
                // column right. For example, with startingColumn 3, cells at 3 and beyond move to
                // 4, and the new column is built at index 3, the one they left.
                if (startingColumn > 0) {
                    selectedGridElements = CustomGridCellList.Where(element => element.Column >= startingColumn).ToList();
                    // ExpandAllLeftCellsIfNeeded receives the column pair on either side of the
                    // insertion point, and its result is the row set handed to PopulateColumns.
                    parentRows = ExpandAllLeftCellsIfNeeded(startingColumn - 1, startingColumn);
                } else {
                    // At column 0 there is no column to the left, so the new column is built for
                    // every row, 0 to RowsRequest - 1.
                    parentRows = Enumerable.Range(0, RowsRequest).ToArray();
                }
            } else if (leftOrRight == 1) {
                // ColumnsRequest is already the new count here, so ColumnsRequest - 1 is the index
                // of the base column just appended. Example with 4 columns before the call:
                // ColumnsRequest is 5. startingColumn 1 moves cells in columns 2 and up, gets
                // parent rows from ExpandAllRightCellsIfNeeded(1, 2) and becomes 2 for the new
                // column. startingColumn 3 moves no cells, fails the 3 < 3 test below and uses all
                // rows.
                if (startingColumn != ColumnsRequest - 1) {
                    selectedGridElements = CustomGridCellList.Where(element => element.Column > startingColumn).ToList();
                    if (startingColumn < (ColumnsRequest - 1 - 1)) {
                        parentRows = ExpandAllRightCellsIfNeeded(startingColumn, startingColumn + leftOrRight);
                    } else {
                        parentRows = Enumerable.Range(0, RowsRequest).ToArray();
                    }
                    // After a right-hand shift, the insertion index becomes the column just past
                    // startingColumn, which the moved cells have left empty.
                    startingColumn++;
                } else {
                    parentRows = Enumerable.Range(0, RowsRequest).ToArray();
                }
            }

            // Each moved cell's descriptor is read before and after SetColumn, so the Modified
            // action carries both positions; cells without a CellContainerDescriptor still move
            // but are not reported.
            if (selectedGridElements != null) {
                foreach (CustomGridCell selectedCell in selectedGridElements) {
                    GridPosition oldGridPosition = null;
                    if (selectedCell.BindingContext != null &&
                        selectedCell.BindingContext is CellContainerDescriptor presentCellContainerPress) {
                        oldGridPosition = new GridPosition(presentCellContainerPress.Column, presentCellContainerPress.Row, presentCellContainerPress.ColumnSpan,
                            presentCellContainerPress.RowSpan, presentCellContainerPress.AssociatedCellContainer.ZIndex);
                    }

                    selectedCell.SetColumn(selectedCell.Column + 1);
                    if (selectedCell.BindingContext != null &&
                        selectedCell.BindingContext is CellContainerDescriptor cellContainerPress) {
                        var newGridPosition = new GridPosition(cellContainerPress.Column, cellContainerPress.Row, cellContainerPress.ColumnSpan,
                                                               cellContainerPress.RowSpan, cellContainerPress.AssociatedCellContainer.ZIndex);

                        // Entries carry GridEditorViewModel.SaveVersion and build up in the shared
                        // affectedCellContainers field until the batch below is sent.
                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified, cellContainerPress,
                                                                                  oldGridPosition, newGridPosition,
                                                                                  GridEditorViewModel.SaveVersion));
                    }
                }
            }

            // The list is cleared after sending so the next operation that uses the same field
            // does not send these entries again.
            if (affectedCellContainers.Any()) {
                GridElementsChanged?.Invoke(this, affectedCellContainers);
                affectedCellContainers.Clear();
            }

            // The new column's definition and cells are created only after the shift, in the gap
            // the moved cells left.
            CreateColumns(startingColumn, startingColumn + 1);
            PopulateColumns(startingColumn, startingColumn + leftOrRight, parentRows);

            RefreshSelectionBorderPosition();
            RefreshPlaceHolders(true);

            // In either branch the Created change lists only startingColumn, which for a right
            // insert is already the incremented index.
            if (leftOrRight > 0) {
                RowsColumnsChanged?.Invoke(this, new ColumnsRowsChange(EntityEditingStatus.Created, Enumerable.Range(startingColumn, 1).ToList(), null));
            } else {
                RowsColumnsChanged?.Invoke(this,
                                           new ColumnsRowsChange(EntityEditingStatus.Created, Enumerable.Range(startingColumn, 1).ToList(), null));
            }

            SaveUndoRedoEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Chooses the insertion index from the selection and calls AddColumnAt; nothing happens
        /// once ColumnsRequest reaches maxColumnNumber, or when side is neither "Left" nor "Right".
        /// </summary>
        private void AddColumn(string side) {
            if (ColumnsRequest >= maxColumnNumber) {
                return;
            }

            switch (side) {
                case "Left": {
                    int startingColumn;

                    // A selection index is used only when SelectedCell is set and SelectedCells is
                    // non-empty; otherwise Left falls back to the first column.
                    if (SelectedCell != null && SelectedCells.Count > 0) {
                        startingColumn = (SelectedCell.Column);
                    } else {
                        startingColumn = 0;
                    }

                    AddColumnAt(startingColumn, -1);
                    break;
                }
                case "Right": {
                    int startingColumn;

                    if (SelectedCell != null && SelectedCells.Count > 0) {
                        // The last column the selected cell covers, so the new column goes after
                        // the whole cell: a cell at column 2 with ColumnSpan 3 gives 4.
                        startingColumn = (SelectedCell.Column + SelectedCell.ColumnSpan - 1);
                    } else {
                        // With no selection, the column is appended after the current last column.
                        startingColumn = ColumnsRequest - 1;
                    }

                    AddColumnAt(startingColumn, 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Row counterpart of AddColumnAt: topOrBottom -1 inserts above startingRow and 1 below it.
        /// It follows the same order: grow the base rows, shift cells down, then create the new row
        /// for parentColumns.
        /// </summary>
        public void AddRowAt(int startingRow, int topOrBottom) {
            PreSaveUndoRedoEvent?.Invoke(this, null);
            // RowsRequest is incremented first, so later RowsRequest comparisons use the new
            // count.
            RowsRequest++;
            CreateBaseRows();
            PopulateBaseRows(RowsRequest - 1, RowsRequest);

            List<CustomGridCell> selectedGridElements = null;
            int[] parentColumns = null;

            if (topOrBottom == -1) {
                // For a top insert at row 0, the whole live cell list is shifted down; for any
                // other row, the filtered list below replaces it.
                selectedGridElements = CustomGridCellList;
                if (startingRow != 0) {
                    selectedGridElements = CustomGridCellList.Where(element => element.Row >= startingRow).ToList();
                    if (startingRow > 0) {
                        // ExpandAllTopCellsIfNeeded gets the row above the insertion point and the
                        // row at it, and returns the columns the new row is populated for.
                        parentColumns = ExpandAllTopCellsIfNeeded(startingRow - 1, startingRow);
                    } else {
                        // Reached only for a negative startingRow; the new row is then built
                        // across every column.
                        parentColumns = Enumerable.Range(0, ColumnsRequest).ToArray();
                    }
                } else {
                    parentColumns = Enumerable.Range(0, ColumnsRequest).ToArray();
                }
            } else if (topOrBottom == 1) {
                // RowsRequest - 1 is the base row just appended. Example with 5 rows before the
                // call: RowsRequest is 6, and startingRow 2 shifts rows 3 and up. It asks
                // ExpandAllBottomCellsIfNeeded(2, 3) for the columns, and the new row lands at 3.
                if (startingRow != RowsRequest - 1) {
                    selectedGridElements = CustomGridCellList.Where(element => element.Row > startingRow).ToList();
                    if (startingRow < (RowsRequest - 1 - 1)) {
                        parentColumns = ExpandAllBottomCellsIfNeeded(startingRow, startingRow + 1);
                    } else {
                        parentColumns = Enumerable.Range(0, ColumnsRequest).ToArray();
                    }
                    startingRow++;
                } else {
                    parentColumns = Enumerable.Range(0, ColumnsRequest).ToArray();
                }
            }

            if (selectedGridElements != null) {
                // As with columns, positions are read before and after SetRow so the Modified
                // action records the move; cells without a CellContainerDescriptor are moved
                // without being reported.
                foreach (CustomGridCell selectedCell in selectedGridElements) {
                    GridPosition oldGridPosition = null;
                    if (selectedCell.BindingContext != null &&
                        selectedCell.BindingContext is CellContainerDescriptor presentCellContainerPress) {
                        oldGridPosition = new GridPosition(presentCellContainerPress.Column, presentCellContainerPress.Row, presentCellContainerPress.ColumnSpan,
                            presentCellContainerPress.RowSpan, presentCellContainerPress.AssociatedCellContainer.ZIndex);
                    }

                    selectedCell.SetRow(selectedCell.Row + 1);
                    if (selectedCell.BindingContext != null &&
                        selectedCell.BindingContext is CellContainerDescriptor cellContainerPress) {
                        var newGridPosition = new GridPosition(cellContainerPress.Column, cellContainerPress.Row, cellContainerPress.ColumnSpan,
                                                               cellContainerPress.RowSpan, cellContainerPress.AssociatedCellContainer.ZIndex);

                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified, cellContainerPress,
                                                                                  oldGridPosition, newGridPosition,
                                                                                  GridEditorViewModel.SaveVersion));
                    }
                }
            }

            // The batched row-shift actions are sent once, and the shared list is emptied for the
            // next operation.
            if (affectedCellContainers.Any()) {
                GridElementsChanged?.Invoke(this, affectedCellContainers);
                affectedCellContainers.Clear();
            }

            // The new row is created only after the existing cells have moved down, so its cells
            // are not caught by the shift.
            CreateRows(startingRow, startingRow + 1);
            PopulateRows(startingRow, startingRow + 1, parentColumns);
            RefreshSelectionBorderPosition();
            RefreshPlaceHolders(true);

            RowsColumnsChanged?.Invoke(this, new ColumnsRowsChange(EntityEditingStatus.Created, null, Enumerable.Range(startingRow, 1).ToList()));

            SaveUndoRedoEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Chooses the insertion row from the whole selection and calls AddRowAt; nothing happens
        /// at maxRowNumber, or for a side other than "Top" or "Bottom".
        /// </summary>
        private void AddRow(string side) {
            if (RowsRequest >= maxRowNumber) {
                return;
            }

            switch (side) {
                case "Top": {
                    int startingRow;

                    if (SelectedCells != null && SelectedCells.Count > 0) {
                        // Top uses the smallest Row among the selected cells: cells at rows 5 and
                        // 2 give 2.
                        startingRow = SelectedCells.OrderBy(element => element.Row).FirstOrDefault().Row;
                    } else {
                        startingRow = 0;
                    }

                    AddRowAt(startingRow, -1);
                    break;
                }
                case "Bottom": {
                    int startingRow;

                    if (SelectedCells != null && SelectedCells.Count > 0) {
                        // Bottom uses the largest EndingRow among the selected cells, so the new
                        // row goes below the lowest selected cell: ending rows 3 and 6 give 6.
                        startingRow = SelectedCells.OrderBy(element => element.EndingRow).LastOrDefault().EndingRow;
                    } else {
                        // Without a selection, the row is appended after the current last row.
                        startingRow = RowsRequest - 1;
                    }

                    AddRowAt(startingRow, 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the column at fisrtSelectedColumn. Cells lying wholly inside it are deleted,
        /// cells crossing it lose the removed part of their span, and cells to its right move one
        /// column left. The changed descriptors go out in one GridElementsChanged batch. After
        /// that, the last column definition is dropped, and ColumnsRemoved and RowsColumnsChanged
        /// are raised.
        /// </summary>
        public void RemoveColumnAt(int fisrtSelectedColumn) {
            // Placeholder refreshing stays paused while cells are removed and moved, and is
            // unpaused just before the single RefreshPlaceHolders call at the end.
            refreshingPlacholdersPaused = true;
            PreSaveUndoRedoEvent?.Invoke(this, null);
            var gridElementsInColumnSelection = new List<CustomGridCell>();
            var cellsCompletelyInSelection = new List<CustomGridCell>();
            var deletedCellContainerDescriptors = new List<object>();
            var affectedCellContainerDescriptors = new List<object>();

            // The range is a single column, so lastSelectedColumn equals fisrtSelectedColumn and
            // numberOfSelectedColumns is 1; the tests below compare cells against both bounds.
            var lastSelectedColumn = fisrtSelectedColumn;
            // GetCellsByColumns supplies the cells the loop sorts into cases; its result is also
            // passed on in ColumnsRemovedEventArgs.
            gridElementsInColumnSelection = GetCellsByColumns(fisrtSelectedColumn, lastSelectedColumn);

            var numberOfSelectedColumns = lastSelectedColumn - fisrtSelectedColumn + 1;

            // The base layer is shrunk by the same column count before the cell layer is changed.
            RemoveBaseColumns(numberOfSelectedColumns);

            foreach (var gridElement in gridElementsInColumnSelection) {
                // Every content cell found here has its BindingContext listed as deleted,
                // including cells that only cross the column and are kept.
                if (gridElement.HasContent) {

                    if (gridElement.BindingContext == null) {
                        break;
                    }

                    if (deletedCellContainerDescriptors == null) {
                        deletedCellContainerDescriptors = new List<object>();
                    }

                    deletedCellContainerDescriptors.Add(gridElement.BindingContext);
                }

                // A cell whose Column and EndingColumn both fall inside the removed range is
                // removed entirely; if it has content, its descriptor is later reported as
                // Deleted.
                if (fisrtSelectedColumn <= gridElement.Column && lastSelectedColumn >= gridElement.EndingColumn) {

                    if (cellsCompletelyInSelection == null) {
                        cellsCompletelyInSelection = new List<CustomGridCell>();
                    }

                    cellsCompletelyInSelection.Add(gridElement);
                    if (gridElement.HasContent) {
                        if (gridElement.BindingContext == null) {
                            break;
                        }

                        if (affectedCellContainerDescriptors == null) {
                            affectedCellContainerDescriptors = new List<object>();
                        }

                        affectedCellContainerDescriptors.Add(gridElement.BindingContext);
                    }
                } else {
                    GridPosition oldGridPosition = null;
                    if (gridElement.BindingContext != null &&
                        gridElement.BindingContext is CellContainerDescriptor presentCellContainerPress) {
                        oldGridPosition = new GridPosition(
                            presentCellContainerPress.Column, presentCellContainerPress.Row,
                            presentCellContainerPress.ColumnSpan, presentCellContainerPress.RowSpan,
                            presentCellContainerPress.AssociatedCellContainer.ZIndex);
                    }

                    // Cells that reach beyond the removed range are trimmed instead. A cell
                    // starting before the range and ending inside it is cut to end at the column
                    // before: Column 1 ending at 3, with column 3 removed, gets span 3 - 1 = 2.
                    if (fisrtSelectedColumn > gridElement.Column && lastSelectedColumn >= gridElement.EndingColumn) {
                        var explandedRowSpan =
                            (fisrtSelectedColumn - 1) - gridElement.Column + 1;
                        gridElement.SetColumnSpan(explandedRowSpan);
                    } else if (fisrtSelectedColumn <= gridElement.Column && lastSelectedColumn < gridElement.EndingColumn) {
                        gridElement.SetColumnSpan((gridElement.ColumnSpan - 1));
                    } else if (fisrtSelectedColumn > gridElement.Column && lastSelectedColumn < gridElement.EndingColumn) {
                        var newColumnSpan = gridElement.ColumnSpan - numberOfSelectedColumns;
                        gridElement.SetColumnSpan(newColumnSpan);
                    }

                    var gridElementBindingContext = gridElement.BindingContext as CellContainerDescriptor;
                    if (gridElementBindingContext != null) {
                        GridPosition newGridPosition;
                        // The reported new position uses the descriptor's current span. Its column
                        // moves left by one when it lies after the removed column, and is
                        // otherwise unchanged.
                        if (gridElementBindingContext.Column > lastSelectedColumn) {
                            newGridPosition = new GridPosition(
                                gridElementBindingContext.Column - 1, gridElementBindingContext.Row,
                                gridElementBindingContext.ColumnSpan, gridElementBindingContext.RowSpan,
                                gridElementBindingContext.AssociatedCellContainer.ZIndex);
                        }
                        else {
                            newGridPosition = new GridPosition(
                                gridElementBindingContext.Column, gridElementBindingContext.Row,
                                gridElementBindingContext.ColumnSpan, gridElementBindingContext.RowSpan,
                                gridElementBindingContext.AssociatedCellContainer.ZIndex);
                        }

                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                  gridElementBindingContext,
                                                                                  oldGridPosition, newGridPosition,
                                                                                  GridEditorViewModel.SaveVersion));
                    }

                }
            }

            // Descriptors of fully removed content cells become Deleted actions before the cells
            // themselves are removed.
            foreach (object dcc in affectedCellContainerDescriptors) {
                var cellContainerPress = dcc as CellContainerDescriptor;
                if (cellContainerPress != null) {
                    affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Deleted,
                                                                              cellContainerPress,
                                                                              GridEditorViewModel.SaveVersion));
                }
            }

            // Removal happens after the loop above, so that loop runs over an unchanged cell list.
            foreach (var cell in cellsCompletelyInSelection) {
                RemoveCell(cell);
            }

            // Cells starting after the removed column shift left by numberOfSelectedColumns;
            // ToArray fixes the set of cells before any of them move. These Modified actions carry
            // no old or new position.
            foreach (CustomGridCell gridElement in CustomGridCellList.Where(element => element.Column > lastSelectedColumn).ToArray()) {
                _ = gridElement.CurrentGridPosition;

                gridElement.SetColumn(gridElement.Column - numberOfSelectedColumns);
                var cellContainerPress = gridElement.BindingContext as CellContainerDescriptor;
                if (cellContainerPress != null) {
                    affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                              cellContainerPress,
                                                                              GridEditorViewModel.SaveVersion));
                }
            }

            // All deletions, span changes and shifts go out in one batch, and then the shared list
            // is cleared.
            if (affectedCellContainers.Any()) {
                GridElementsChanged?.Invoke(this, affectedCellContainers);
                affectedCellContainers.Clear();
            }

            // Cells have already been renumbered, so only trailing column definitions of _mainGrid
            // are removed, and ColumnsRequest drops by the same count.
            for (var i = 0; i < numberOfSelectedColumns; i++) {
                ColumnDefinition lastMainColumnDefinition = _mainGrid.ColumnDefinitions.LastOrDefault();
                _mainGrid.ColumnDefinitions.Remove(lastMainColumnDefinition);
                ColumnsRequest--;
            }

            // ColumnsRemoved receives four lists in this order: the cells examined, the cells
            // removed, every content descriptor found, and the descriptors of removed content
            // cells.
            ColumnsRemoved?.Invoke(
                               this,
                               new ColumnsRemovedEventArgs(gridElementsInColumnSelection, cellsCompletelyInSelection, deletedCellContainerDescriptors,
                                                           affectedCellContainerDescriptors));

            RowsColumnsChanged?.Invoke(this, new ColumnsRowsChange(EntityEditingStatus.Deleted,
                                                            Enumerable.Range(fisrtSelectedColumn, 1).ToList(), null));

            refreshingPlacholdersPaused = false;
            RefreshPlaceHolders(true);
            SaveUndoRedoEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Removes the leftmost column touched by the selection. It does nothing without a
        /// selection or when fewer than two columns exist, so this path never leaves the grid
        /// without a column.
        /// </summary>
        private void RemoveColumns() {
            if (SelectedCells == null || SelectedCells.Count < 1 ||
                ColumnsRequest < 2) {
                return;
            }

            var orderedSelectedCells = SelectedCells.OrderBy(element => element.Column);
            // Only the first column in the ordering is removed, even if the selection covers
            // several.
            RemoveColumnAt(orderedSelectedCells.FirstOrDefault().Column);

            // The selection is cleared after removal because its cells may have been deleted or
            // moved.
            ClearSelectionBorders();
            SelectedCell = null;
            SelectedCells.Clear();
        }

        /// <summary>
        /// Row counterpart of RemoveColumnAt, with the same pause, sorting of cells, batching and
        /// removal of trailing definitions. It differs in how a cell that starts in the removed row
        /// and continues below it is adjusted.
        /// </summary>
        public void RemoveRowAt(int fisrtSelectedRow) {
            refreshingPlacholdersPaused = true;
            PreSaveUndoRedoEvent?.Invoke(this, null);

            var gridElementsInRowSelection = new List<CustomGridCell>();
            var cellsCompletelyInSelection = new List<CustomGridCell>();
            var deletedCellContainerDescriptors = new List<object>();
            var affectedCellContainerDescriptors = new List<object>();

            // As with columns, the range is the single row fisrtSelectedRow, so
            // numberOfSelectedRows is 1.
            var lastSelectedRow = fisrtSelectedRow;
            gridElementsInRowSelection = GetCellsByRows(fisrtSelectedRow, lastSelectedRow);

            var numberOfSelectedRows = lastSelectedRow - fisrtSelectedRow + 1;

            RemoveBaseRows(numberOfSelectedRows);

            foreach (var gridElement in gridElementsInRowSelection) {
                // Every content cell found in the row is listed as deleted, whether it is later
                // removed or only trimmed.
                if (gridElement.HasContent) {

                    if (gridElement.BindingContext == null) {
                        break;
                    }

                    if (deletedCellContainerDescriptors == null) {
                        deletedCellContainerDescriptors = new List<object>();
                    }

                    deletedCellContainerDescriptors.Add(gridElement.BindingContext);
                }

                // Cells wholly inside the removed row are queued for removal, and their content
                // descriptors for Deleted actions.
                if (fisrtSelectedRow <= gridElement.Row && lastSelectedRow >= gridElement.EndingRow) {

                    if (cellsCompletelyInSelection == null) {
                        cellsCompletelyInSelection = new List<CustomGridCell>();
                    }

                    cellsCompletelyInSelection.Add(gridElement);
                    if (gridElement.HasContent) {
                        if (gridElement.BindingContext == null) {
                            break;
                        }

                        if (affectedCellContainerDescriptors == null) {
                            affectedCellContainerDescriptors = new List<object>();
                        }

                        affectedCellContainerDescriptors.Add(gridElement.BindingContext);
                    }
                } else {
                    GridPosition oldGridPosition = null;
                    if (gridElement.BindingContext != null &&
                        gridElement.BindingContext is CellContainerDescriptor presentCellContainerPress) {
                        oldGridPosition = new GridPosition(
                            presentCellContainerPress.Column, presentCellContainerPress.Row,
                            presentCellContainerPress.ColumnSpan, presentCellContainerPress.RowSpan,
                            presentCellContainerPress.AssociatedCellContainer.ZIndex);
                    }

                    // A cell starting above the row and ending in it is cut to end just above it:
                    // Row 1 ending at 3, with row 3 removed, gets span 2.
                    if (fisrtSelectedRow > gridElement.Row && lastSelectedRow >= gridElement.EndingRow) {
                        var explandedRowSpan =
                            (fisrtSelectedRow - 1) - gridElement.Row + 1;
                        gridElement.SetRowSpan(explandedRowSpan);
                    } else if (fisrtSelectedRow <= gridElement.Row && lastSelectedRow < gridElement.EndingRow) {
                        // A cell starting in the removed row and continuing below is moved to the
                        // row after it and shortened by the rows it skipped: Row 3 with span 3,
                        // with row 3 removed, becomes Row 4 with span 2. Now past lastSelectedRow,
                        // it is picked up by the shift loop below and ends at row 3.
                        var newRow = lastSelectedRow + 1;
                        var explandedRowSpan = newRow - gridElement.Row;
                        var newRowSpan = gridElement.RowSpan - explandedRowSpan;
                        gridElement.SetRow(newRow);
                        gridElement.SetRowSpan(newRowSpan);
                    } else if (fisrtSelectedRow > gridElement.Row && lastSelectedRow < gridElement.EndingRow) {
                        // A cell crossing the whole removed range loses numberOfSelectedRows of
                        // span.
                        var newRowSpan = gridElement.RowSpan - numberOfSelectedRows;
                        gridElement.SetRowSpan(newRowSpan);
                    }

                    var gridElementBindingContext = gridElement.BindingContext as CellContainerDescriptor;
                    if (gridElementBindingContext != null) {
                        GridPosition newGridPosition;
                        // The reported position keeps the descriptor's current span. Its row moves
                        // up by one when it lies below the removed row.
                        if (gridElementBindingContext.Row > lastSelectedRow) {
                            newGridPosition = new GridPosition(
                                gridElementBindingContext.Column, gridElementBindingContext.Row - 1,
                                gridElementBindingContext.ColumnSpan, gridElementBindingContext.RowSpan,
                                gridElementBindingContext.AssociatedCellContainer.ZIndex);
                        }
                        else {
                            newGridPosition = new GridPosition(
                                gridElementBindingContext.Column, gridElementBindingContext.Row,
                                gridElementBindingContext.ColumnSpan, gridElementBindingContext.RowSpan,
                                gridElementBindingContext.AssociatedCellContainer.ZIndex);
                        }

                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                  gridElementBindingContext,
                                                                                  oldGridPosition, newGridPosition,
                                                                                  GridEditorViewModel.SaveVersion));
                    }
                }
            }

            // Deleted actions are queued for removed content cells before RemoveCell runs on them.
            foreach (object dcc in affectedCellContainerDescriptors) {
                var cellContainerPress = dcc as CellContainerDescriptor;
                if (cellContainerPress != null) {
                    affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Deleted,
                                                                              cellContainerPress,
                                                                              GridEditorViewModel.SaveVersion));
                }
            }

            foreach (var cell in cellsCompletelyInSelection) {
                RemoveCell(cell);
            }

            // Cells below the removed row move up; the array fixes the set of cells before any row
            // changes.
            foreach (CustomGridCell gridElement in CustomGridCellList.Where(element => element.Row > lastSelectedRow).ToArray()) {
                _ = gridElement.CurrentGridPosition;

                gridElement.SetRow(gridElement.Row - numberOfSelectedRows);
                var cellContainerPress = gridElement.BindingContext as CellContainerDescriptor;
                if (cellContainerPress != null) {
                    affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                              cellContainerPress,
                                                                              GridEditorViewModel.SaveVersion));
                }
            }

            // One GridElementsChanged batch carries every row deletion, trim and shift, and the
            // shared list is then emptied.
            if (affectedCellContainers.Any()) {
                GridElementsChanged?.Invoke(this, affectedCellContainers);
                affectedCellContainers.Clear();
            }

            // Only trailing row definitions are dropped, because the remaining cells have already
            // been renumbered upward.
            for (var i = 0; i < numberOfSelectedRows; i++) {
                RowDefinition lastMainRowDefinition = _mainGrid.RowDefinitions.LastOrDefault();
                _mainGrid.RowDefinitions.Remove(lastMainRowDefinition);
                RowsRequest--;
            }

            // RowsRemoved gets the same four lists as ColumnsRemoved, built for the row.
            RowsRemoved?.Invoke(
                this,
                new RowsRemovedEventArgs(gridElementsInRowSelection, cellsCompletelyInSelection, deletedCellContainerDescriptors,
                                         affectedCellContainerDescriptors));

            RowsColumnsChanged?.Invoke(this,
                                       new ColumnsRowsChange(EntityEditingStatus.Deleted, null,
                                                             Enumerable.Range(fisrtSelectedRow, 1).ToList()));

            // Placeholders are refreshed once, after unpausing, and SaveUndoRedoEvent is raised
            // last.
            refreshingPlacholdersPaused = false;
            RefreshPlaceHolders(true);
            SaveUndoRedoEvent?.Invoke(this, null);
        }
    }
}
