/*
 * Lets a user drag one filled cell to a new place in the grid and keeps the cells it covers out of
 * the way. OnDragStarting records every cell's starting position and the areas under the selected
 * cell. Each DragCell step rebuilds the layout from those starting positions: it moves fully
 * covered cells into the freed areas and shrinks partly covered multi-span cells. DragAnchor ends
 * the drag: it fixes the dragged cell's position, removes or trims cells still under it, or
 * restores everything if the drop covers no area. OnCellDragEnd then publishes the moves and sends
 * the changes to the undo/redo and change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.ViewModels;
using Matrix.View.Controls.CustomGrid.Utilities;
using Matrix.View.Controls.IControls;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;



namespace Matrix.View.Controls.CustomGrid
{
    public partial class CustomGrid : Xamarin.Forms.Grid
    {
        #region Private methods
        /// <summary>
        /// Returns true only when the pointer is down, a selection border exists, its central area
        /// is pressed, the selected cell has content and at most one cell is selected; any failed
        /// check returns false at once.
        /// </summary>
        public bool CanDragCell()
        {
            if (IsPointerPressed == false) { return false; }

            if (_selectionBorder is null) { return false; }

            // A missing central area counts the same as one that is not pressed.
            if (_selectionBorder.CentralArea is null || _selectionBorder.CentralArea?.IsPressed == false) { return false; }

            if (SelectedCell.HasContent == false) { return false; }

            // Dragging a multi-cell selection is refused here, so the drag logic below only ever
            // handles SelectedCell.
            if (SelectedCells.Count > 1) { return false; }

            return true;

        }
        /// <summary>
        /// Must run before the first DragCell, because later steps read each cell's
        /// StartingGridPosition and StartingBounds and the two tracking lists set up here.
        /// </summary>
        private void OnDragStarting() // Move Cell
        {
            // Every cell is snapshotted, not just the selected one, because any cell may be pushed
            // or trimmed during the drag and must be restorable.
            foreach (CustomGridCell cell in CustomGridCellList)
            {
                SetStartingCellPositionAndBounds(cell);
            }

            if (SelectedCell is null) { return; }

            // The areas under the dragged cell at the start become the source of free space once
            // the cell moves off them.
            var overlappedAreas = GetOverlappedAreas(SelectedCell.X, SelectedCell.Y, SelectedCell.OppositeX, SelectedCell.OppositeY);

            if (overlappedAreas == null || overlappedAreas?.Count < 1)
            {
                _startingOccupatedAreas = _startingOccupatedAreas ?? new List<CellSingleArea>();
            }

            // The list is ordered by row here; it is null if GetOverlappedAreas returned null, and
            // OnCellDragging then skips its uncover and move steps.
            _startingOccupatedAreas = overlappedAreas != null ? overlappedAreas.OrderBy(element => element.Row).ToList() : null;
            // Fresh empty lists mean the first drag step has nothing to revert.
            _movedCells = new List<CustomGridCell>();
            _resizedCells = new List<CustomGridCell>();

        }
        /// <summary>
        /// Each pointer move moves the border first, then snaps the cell to it, so the overlap
        /// computed in OnCellDragging reflects the new pointer position.
        /// </summary>
        private void DragCell(bool canDragCell)
        {
            if (canDragCell == false) { return; }

            _selectionBorder.Drag(PointerAbsoluteCoordinates);
            AlignCellToSelectionBorder(_selectionBorder);

            OnCellDragging();
        }
        /// <summary>
        /// Runs on every drag step and recomputes the neighbours' layout from their starting
        /// positions, so changes do not pile up from one step to the next.
        /// </summary>
        private async void OnCellDragging()
        {
            // Set before any early return, so the flag stays true for the whole drag until
            // OnCellDragEnd clears it.
            CellDragging = true;
            lastOverlappedAreas = GetOverlappedAreas(SelectedCell.X, SelectedCell.Y, SelectedCell.OppositeX, SelectedCell.OppositeY);

            if (lastOverlappedAreas == null || lastOverlappedAreas?.Count < 1) { return; }

            // Neighbours are found by their starting bounds rather than their current ones,
            // because cells moved in the previous step are about to be put back.
            var overlappedCells = GetOverlappedCellsByStartingBounds(CustomGridCellList, lastOverlappedAreas, true);

            if (overlappedCells == null || overlappedCells?.Count < 1) { return; }
            if (_movedCells is null) { return; }

            List<CustomGridCell> surplusElementsToRemoveList = null;

            // Cells moved or resized in the previous step go back to their starting positions and
            // leave both lists, so the loop below rebuilds the displacement from scratch for the
            // current overlap.
            foreach (CustomGridCell movedCell in _movedCells)
            {
                ReplaceCellToStartingPosition(movedCell);
                surplusElementsToRemoveList = surplusElementsToRemoveList ?? new List<CustomGridCell>();
                surplusElementsToRemoveList.Add(movedCell);
            }

            foreach (CustomGridCell resizedCell in _resizedCells)
            {
                ReplaceCellToStartingPosition(resizedCell);
                surplusElementsToRemoveList = surplusElementsToRemoveList ?? new List<CustomGridCell>();
                surplusElementsToRemoveList.Add(resizedCell);
            }

            // Removal uses a separate list because the lists being looped over cannot be changed
            // inside their own foreach.
            if (surplusElementsToRemoveList != null)
            {
                foreach (var movedCellToRemove in surplusElementsToRemoveList)
                {
                    _movedCells.Remove(movedCellToRemove);
                    _resizedCells.Remove(movedCellToRemove);
                }

                surplusElementsToRemoveList.Clear();
            }


            // With no starting areas there is no free space to move cells into, so the neighbours
            // are left in their starting positions.
            if (_startingOccupatedAreas is null) { return; }

            List<CellSingleArea> uncoveredStartingAreas = new List<CellSingleArea>();

            if (_startingOccupatedAreas is not null)
            {
                if (_startingOccupatedAreas?.Count > 0)
                {
                    // Starting areas the dragged cell no longer covers are the space it has freed;
                    // they are marked uncovered so displaced cells can use them.
                    uncoveredStartingAreas = _startingOccupatedAreas.Except(lastOverlappedAreas).ToList();

                    if (uncoveredStartingAreas is not null)
                    {
                        if (uncoveredStartingAreas?.Count > 0)
                        {
                            UncoverCoveredAreas(uncoveredStartingAreas);
                        }
                    }
                }
            }

            #region Drag Movement Logic

            // The first and last overlapped areas serve as the top-left and bottom-right corners
            // of the dragged cell's footprint in the containment and trimming tests below.
            var lastOverlappedAreasFirst = lastOverlappedAreas.FirstOrDefault();
            var lastOverlappedAreasLast = lastOverlappedAreas.LastOrDefault();


            // Each neighbour is either fully inside the footprint, and is moved into freed space,
            // or only partly inside, and is trimmed.
            foreach (CustomGridCell cell in overlappedCells)
            {
                var startingGridPosition = cell.StartingGridPosition;
                var startingBounds = cell.StartingBounds;

                #region Moving Right / Left

                // Rebuilt on each pass from areas whose IsCovered is false; the Except at the end
                // of the move branch only affects the current pass.
                var possibleAreasSet = uncoveredStartingAreas.Where(element => element.IsCovered == false).ToList();

                if (cell == SelectedCell) { continue; }

                // The neighbour lies entirely inside the footprint's rows and columns, so it must
                // leave: it is moved to the first free area.
                if (lastOverlappedAreasFirst.Column <= cell.Column && lastOverlappedAreasLast.Column >= cell.EndingColumn && lastOverlappedAreasFirst.Row <= cell.Row && lastOverlappedAreasLast.Row >= cell.EndingRow)
                {
                    // Move horizontale ovunque ci sia spazio disponibile che sia >= del differenza con la cella attuale
                    var firstFreeArea = possibleAreasSet.FirstOrDefault();
                    if (firstFreeArea is not null)
                    {
                        // Counts free areas in the same row from that column onward and in the
                        // same column from that row downward; these counts cap the span so the
                        // moved cell fits the freed space.
                        int freeColumns = possibleAreasSet.Where(x => x.Row == firstFreeArea.Row && x.Column >= firstFreeArea.Column).ToList().Count;
                        int freeRows = possibleAreasSet.Where(x => x.Column == firstFreeArea.Column && x.Row >= firstFreeArea.Row).ToList().Count;

                        int suitableColumns = cell.ColumnSpan;
                        int suitableRows = cell.RowSpan;

                        // Example: a cell with ColumnSpan 3 and only 2 free areas in the row is
                        // placed with ColumnSpan 2; a span that already fits is kept.
                        if (cell.ColumnSpan > freeColumns) { suitableColumns = freeColumns; }
                        if (cell.RowSpan > freeRows) { suitableRows = freeRows; }

                        // The move is recorded in _movedCells, so the next drag step puts it back
                        // and OnCellDragEnd reports it.
                        SetCellPosition(cell, firstFreeArea.Column, firstFreeArea.Row, suitableColumns, suitableRows);

                        var newOverlappedAreas = GetOverlappedAreasByGridPosition(cell.CurrentGridPosition, possibleAreasSet);
                        CoverFreeAreas(newOverlappedAreas);
                        _movedCells.Add(cell);
                        possibleAreasSet = possibleAreasSet.Except(newOverlappedAreas).ToList();

                    }

                    #endregion
                }
                else if (cell != SelectedCell)
                {
                    #region Resizing Out of the Selected Cell


                    // A single-span cell is never trimmed: it cannot be partly covered, so it
                    // either took the move branch or is left alone.
                    if (cell.ColumnSpan > 1 || cell.RowSpan > 1)
                    {
                        var previousGridPosition = cell.StartingGridPosition;
                        var previousOverlappedAreas = GetOverlappedAreas(cell.X, cell.Y, cell.OppositeX, cell.OppositeY);

                        // Starts as a copy of the current position; at most one of the four cases
                        // below changes it, and they are checked in order, columns before rows.
                        var suitablePosition = new GridPosition()
                        {
                            Column = cell.Column,
                            Row = cell.Row,
                            ColumnSpan = cell.ColumnSpan,
                            RowSpan = cell.RowSpan,
                            Index = cell.GridPositionIndex
                        };

                        // The footprint starts to the right of the cell, so the cell keeps only
                        // its left part; for example, a cell in column 1 with the footprint
                        // starting at column 3 gets ColumnSpan (3-1)-1+1 = 2.
                        if (lastOverlappedAreasFirst.Column > cell.Column)
                        {
                            int difference = (lastOverlappedAreasFirst.Column - 1) - cell.Column;
                            int remainingColumnSpans = difference + 1; // Avendo scalato di uno all'indietro, devo ri-sommare
                            suitablePosition.ColumnSpan = remainingColumnSpans;
                        }
                        else if (lastOverlappedAreasFirst.Column <= cell.Column && lastOverlappedAreasLast.Column < cell.EndingColumn)
                        {
                            // The footprint starts at or before the cell but ends inside it, so
                            // the cell keeps its right part; for example, a cell in columns 2 to 5
                            // with the footprint ending at column 3 moves to column 4 with
                            // ColumnSpan 4-2 = 2.
                            int firstColumnAvailable = lastOverlappedAreasLast.Column + 1; //new starting column
                            int differenceCalc = firstColumnAvailable - cell.Column;
                            int remainingColumnSpans = cell.ColumnSpan - differenceCalc; // results in the left space
                            suitablePosition.Column = firstColumnAvailable;
                            suitablePosition.ColumnSpan = remainingColumnSpans;
                        }
                        else if (lastOverlappedAreasFirst.Row > cell.Row)
                        {
                            // Same as the left-part case, for rows: the cell keeps the rows above
                            // the footprint.
                            int difference = (lastOverlappedAreasFirst.Row - 1) - cell.Row;
                            int remainingRowSpans = difference + 1;
                            suitablePosition.RowSpan = remainingRowSpans;
                        }
                        else if (lastOverlappedAreasFirst.Row <= cell.Row && lastOverlappedAreasLast.Row < cell.EndingRow)
                        {
                            // Same as the right-part case, for rows: the cell starts on the row
                            // after the footprint's last row and keeps only the rows below it.
                            int firstRowAvailable = lastOverlappedAreasLast.Row + 1; //new starting Row position
                            int differenceCalc = firstRowAvailable - cell.Row;
                            int remainingRowSpans = cell.RowSpan - differenceCalc; //results in the upper space
                            suitablePosition.Row = firstRowAvailable;
                            suitablePosition.RowSpan = remainingRowSpans;
                        }



                        // If none of the cases changed the position, the cell is not recorded as
                        // resized.
                        if (suitablePosition.Equals(previousGridPosition) == false)
                        {
                            SetCellPosition(cell, suitablePosition);
                            _resizedCells = _resizedCells ?? new List<CustomGridCell>();
                            _resizedCells.Add(cell);

                            // Areas the trimmed cell used to cover, minus those it still covers
                            // and those under the dragged cell, become free for moved cells.
                            var newOverlappedAreas = GetOverlappedAreasByGridPosition(cell.CurrentGridPosition, previousOverlappedAreas);
                            var uncoveringAreas = previousOverlappedAreas.Except(newOverlappedAreas).Except(lastOverlappedAreas).ToList();

                            UncoverCoveredAreas(uncoveringAreas);

                            var debuggedList = uncoveringAreas.Except(lastOverlappedAreas).ToList();

                        }
                    }
                    #endregion
                }
            }
            #endregion
        }
        /// <summary>
        /// Called when the drag is dropped: turns the dragged cell's final footprint into a grid
        /// position and resolves the cells it lands on.
        /// </summary>
        private void DragAnchor()
        {
            if (SelectedCell is null) { return; }

            lastOverlappedAreas = GetOverlappedAreas(SelectedCell.X, SelectedCell.Y, SelectedCell.OppositeX, SelectedCell.OppositeY);

            if (lastOverlappedAreas != null)
            {
                if (lastOverlappedAreas?.Count < 1)
                {
                    // A drop onto no area puts every touched cell back, redraws the border on the
                    // restored cell and still finalizes the drag.
                    AbortDragAndDrop();
                    ClearSelectionBorders();
                    DrawSelectionBorder(SelectedCell);
                    OnCellDragEnd();
                    return;
                }

                // Ordering by row puts a top-row area first; the numbers of distinct rows and
                // columns give the spans, so a footprint of 2 rows by 3 columns yields ColumnSpan
                // 3 and RowSpan 2.
                var safelyAreas = lastOverlappedAreas.OrderBy(element => element.Row).ToList();
                var groupedRow = lastOverlappedAreas.GroupBy(element => element.Row).ToList();
                var groupedColumn = lastOverlappedAreas.GroupBy(element => element.Column).ToList();
                var firstSafeArea = safelyAreas.FirstOrDefault();
                GridPosition currentGridPosition = new GridPosition(firstSafeArea.Column,
                                                    firstSafeArea.Row,
                                                    groupedColumn.Count,
                                                    groupedRow.Count,
                                                    firstSafeArea.GridPositionIndex);

                // Restoring the starting margin removes the offset added while dragging, so the
                // cell sits on its grid slot again.
                SelectedCell.Margin = SelectedCell.StartingBounds.Margin;

                // A drop back on the starting position changes nothing, so no neighbours are
                // removed or trimmed.
                if (SelectedCell.StartingGridPosition.Equals(currentGridPosition) == false)
                {
                    SetCellPosition(SelectedCell, currentGridPosition);
                    var overlappedCells = GetOverlappedCells(CustomGridCellList, safelyAreas, false);
                    // Unlike the drag steps, this uses the final areas and GetOverlappedCells
                    // rather than the starting bounds, and the result is permanent.
                    ManageOverlappedElementsAfterDrag(overlappedCells, safelyAreas);
                }


            }
            else
            {
                // A null result from GetOverlappedAreas also restores everything, but the border
                // is redrawn and the drag finalized below.
                AbortDragAndDrop();
            }

            ClearSelectionBorders();
            DrawSelectionBorder(SelectedCell);



            OnCellDragEnd();
        }
        /// <summary>
        /// Puts every moved cell, every resized cell and the dragged cell back at their starting
        /// grid positions and empties both tracking lists.
        /// </summary>
        private void AbortDragAndDrop()
        {
            foreach (var cell in _movedCells)
            {
                SetCellPosition(cell, cell.StartingGridPosition);
            }

            foreach (var cell in _resizedCells)
            {
                SetCellPosition(cell, cell.StartingGridPosition);
            }

            // The dragged cell is reset last, after the neighbours it displaced.
            SetCellPosition(SelectedCell, SelectedCell.StartingGridPosition);
            _movedCells.Clear();
            _resizedCells.Clear();
        }
        /// <summary>
        /// Returns false if any cell with non-null Content spans the given row and column;
        /// positions covered only by empty cells, or by no cell, return true.
        /// </summary>
        private bool RowColumnAvaiable(int row, int column)
        {
            foreach (var item in CustomGridCellList)
            {
                for (int r = 0; r < item.RowSpan; r++)
                {
                    for (int c = 0; c < item.ColumnSpan; c++)
                    {
                        if (item.Row + r == row && item.Column + c == column)
                        {
                            if (item.Content is not null) { return false; }
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Finalizes a drag: publishes moved items, records position changes as Modified actions,
        /// raises the save events and resets the drag state.
        /// </summary>
        private void OnCellDragEnd()
        {
            CellDragging = false;
            // Clearing the starting areas ends the snapshot taken in OnDragStarting.
            _startingOccupatedAreas = null;

            List<ItemMove> itemsMoved = new List<ItemMove>();

            if (_movedCells?.Any() == true)
            {
                // Works on a copy, so adding the selected cells for the ItemsMoved message does
                // not add them to _movedCells.
                var movedCells = new List<CustomGridCell>(_movedCells);

                if (SelectedCells?.Count > 0)
                {
                    // The selected cells are announced before their moves are added to the
                    // ItemsMoved list.
                    MessagingCenter.Send<CustomGrid, IEnumerable<object>>(this, "SelectedCellsDragEnded", SelectedCells);
                    movedCells.AddRange(SelectedCells);
                }

                foreach (var cell in movedCells)
                {
                    if (cell.HasContent == true)
                    {
                        var bindedObject = cell.BindingContext;

                        if (bindedObject != null)
                        {
                            // Only cells with content and a binding context are reported, each
                            // with its starting and current positions.
                            ItemMove itemMove = new ItemMove(bindedObject, cell.StartingGridPosition, null, cell.CurrentGridPosition);
                            itemsMoved.Add(itemMove);
                        }
                    }
                }

                if (itemsMoved.Any() == true)
                {
                    MessagingCenter.Send<CustomGrid, IEnumerable<object>>(this, "ItemsMoved", itemsMoved);
                }
            }

            if (_movedCells != null)
            {
                foreach (var cell in _movedCells)
                {
                    // The previous position is copied before SetStartingCellPositionAndBounds
                    // makes the current position the new starting one; taken afterwards, both
                    // positions in the action would match.
                    GridPosition previousPosition = new GridPosition(cell.StartingGridPosition);
                    SetStartingCellPositionAndBounds(cell);
                    var bindedObject = cell.BindingContext as CellContainerDescriptor;
                    if (bindedObject is not null)
                    {
                        // Only cells bound to a CellContainerDescriptor produce an action; other
                        // bindings are still rebased but not recorded.
                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                bindedObject,
                                                                                previousPosition,
                                                                                new GridPosition(cell.CurrentGridPosition),
                                                                                GridEditorViewModel.SaveVersion));
                    }
                }
            }
            if (_resizedCells != null)
            {
                foreach (var cell in _resizedCells)
                {
                    GridPosition previousPosition = new GridPosition(cell.StartingGridPosition);
                    SetStartingCellPositionAndBounds(cell);
                    var bindedObject = cell.BindingContext as CellContainerDescriptor;
                    if (bindedObject is not null)
                    {
                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                bindedObject,
                                                                                previousPosition,
                                                                                new GridPosition(cell.CurrentGridPosition),
                                                                                GridEditorViewModel.SaveVersion));
                    }
                }
            }

            if (_movedCells != null)
            {
                if (_movedCells?.Count > 0)
                {
                    List<object> movedExperiencesObjects = null;

                    // The SelectedItemsDragEnded message is sent only when at least one cell was
                    // moved and SelectedItems is not null.
                    if (SelectedItems != null)
                    {
                        MessagingCenter.Send<CustomGrid, IEnumerable<object>>(this, "SelectedItemsDragEnded", SelectedItems);
                        movedExperiencesObjects = movedExperiencesObjects ?? new List<object>();
                        movedExperiencesObjects.AddRange(SelectedItems);
                    }


                    foreach (var cell in _movedCells)
                    {
                        if (cell.HasContent == true)
                        {
                            var cellContainer = cell.BindingContext as IGridElement;

                            if (cellContainer is not null)
                            {
                                movedExperiencesObjects = movedExperiencesObjects ?? new List<object>();
                                movedExperiencesObjects.Add(cellContainer);
                            }
                        }
                    }
                }
            }

            // The selected cells' starting positions were not rebased above, so comparing them
            // with the current positions shows whether the drop really moved them.
            foreach (var cell in SelectedCells)
            {
                var bindedObject = cell.BindingContext as IGridElement;
                if (bindedObject is not null)
                {
                    if (cell.CurrentGridPosition.Equals(cell.StartingGridPosition) == false)
                    {
                        affectedCellContainers.Add(new EntityAction<IGridElement>(EntityEditingStatus.Modified,
                                                                                bindedObject,
                                                                                new GridPosition(cell.StartingGridPosition),
                                                                                new GridPosition(cell.CurrentGridPosition),
                                                                                GridEditorViewModel.SaveVersion));
                    }
                }
            }


            // Snaps the cell to the border again after the positions have settled.
            AlignCellToSelectionBorder(_selectionBorder);


            if (affectedCellContainers.Any() == true)
            {


                // The order is pre-save event, change notification, save event, so undo/redo
                // handlers bracket the change.
                PreSaveUndoRedoEvent?.Invoke(this, null);
                GridElementsChanged?.Invoke(this, affectedCellContainers);
                SaveUndoRedoEvent?.Invoke(this, null);
                // The shared list is cleared only after the handlers have run, so the next drag
                // starts with no leftover actions.
                affectedCellContainers.Clear();
            }

            // Nulling the lists marks that no drag is in progress; OnDragStarting creates them
            // again.
            _movedCells = null;
            _resizedCells = null;
            RefreshPlaceHolders(true);
        }
        /// <summary>
        /// Settles cells that lie under the dropped cell: cells fully inside the final footprint
        /// are removed, multi-span cells partly inside are trimmed to the part outside; it does
        /// nothing for null or empty inputs.
        /// </summary>
        private void ManageOverlappedElementsAfterDrag(List<CustomGridCell> overlappedCells, List<CellSingleArea> overlappedAreas)
        {
            if (overlappedCells == null || overlappedCells?.Count < 1) { return; }
            if (overlappedAreas == null || overlappedAreas?.Count < 1) { return; }

            var safelyAreasFirst = overlappedAreas.FirstOrDefault();
            var safelyAreasLast = overlappedAreas.LastOrDefault();

            foreach (var cell in overlappedCells)
            {
                // The dragged cell itself is skipped, and the cells after it in the list are
                // still handled.
                if (cell == SelectedCell)
                {
                    continue;
                }
                else if (safelyAreasFirst.Column <= cell.Column && safelyAreasLast.Column >= cell.EndingColumn && safelyAreasFirst.Row <= cell.Row && safelyAreasLast.Row >= cell.EndingRow)
                {
                    // The cell is taken off both the visual grid and the cell list, so the dropped
                    // cell replaces it for good.
                    _mainGrid.Children.Remove(cell);
                    CustomGridCellList.Remove(cell);
                }
                else if (cell.ColumnSpan > 1 || cell.RowSpan > 1)
                {
                    // Same trimming rules as during dragging, but here the result is applied
                    // without recording it as resized.
                    var suitablePosition = new GridPosition()
                    {
                        Column = cell.Column,
                        Row = cell.Row,
                        ColumnSpan = cell.ColumnSpan,
                        RowSpan = cell.RowSpan,
                        Index = cell.GridPositionIndex
                    };

                    // The footprint starts to the right of the cell, so the cell keeps only its
                    // left columns.
                    if (safelyAreasFirst.Column > cell.Column)
                    {
                        int difference = (safelyAreasFirst.Column - 1) - cell.Column;
                        int remainingColumnSpans = difference + 1; // Avendo scalato di uno all'indietro, devo ri-sommare
                        suitablePosition.ColumnSpan = remainingColumnSpans;
                    }
                    else if (safelyAreasFirst.Column <= cell.Column && safelyAreasLast.Column < cell.EndingColumn)
                    {
                        // The footprint covers the cell's left edge, so the cell starts right
                        // after the footprint with a shorter span.
                        int firstColumnAvailable = safelyAreasLast.Column + 1; //new starting column
                        int differenceCalc = firstColumnAvailable - cell.Column;
                        int remainingColumnSpans = cell.ColumnSpan - differenceCalc; // results in the left space
                        suitablePosition.Column = firstColumnAvailable;
                        suitablePosition.ColumnSpan = remainingColumnSpans;
                    }
                    else if (safelyAreasFirst.Row > cell.Row)
                    {
                        // The footprint starts below the cell, so the cell keeps only its upper
                        // rows.
                        int difference = (safelyAreasFirst.Row - 1) - cell.Row;
                        int remainingRowSpans = difference + 1;
                        suitablePosition.RowSpan = remainingRowSpans;
                    }
                    else if (safelyAreasFirst.Row <= cell.Row && safelyAreasLast.Row < cell.EndingRow)
                    {
                        // The footprint covers the cell's top edge, so the cell starts on the next
                        // free row.
                        int firstRowAvailable = safelyAreasLast.Row + 1; //new starting Row position
                        int differenceCalc = firstRowAvailable - cell.Row;
                        int remainingRowSpans = cell.RowSpan - differenceCalc; //results in the upper space
                        suitablePosition.Row = firstRowAvailable;
                        suitablePosition.RowSpan = remainingRowSpans;
                    }

                    // A cell that matches no case gets its unchanged position set again.
                    SetCellPosition(cell, suitablePosition.Column, suitablePosition.Row, suitablePosition.ColumnSpan, suitablePosition.RowSpan);
                }

            }
        }


        /// <summary>
        /// Returns every cell whose column range shares at least one column with
        /// column..endingColumn, inclusive at both ends.
        /// </summary>
        public List<CustomGridCell> GetCellsByColumns(int column, int endingColumn)
        {
            // The four clauses cover a cell inside the range, a cell containing it, a cell
            // overlapping its left edge and one overlapping its right edge; with range 2..4, a
            // cell in 0..2 or 3..6 matches, a cell in 5..6 does not.
            return CustomGridCellList.Where(element =>
               (element.Column >= column && element.EndingColumn <= endingColumn) ||
               (element.Column <= column && element.EndingColumn >= endingColumn) ||
               (element.Column <= column && element.EndingColumn <= endingColumn && element.EndingColumn >= column) ||
               (element.Column >= column && element.EndingColumn >= endingColumn && element.Column <= endingColumn)).ToList();
        }
        /// <summary>
        /// Same overlap test as GetCellsByColumns, applied to rows: a cell matches if any of its
        /// rows falls within row..endingRow.
        /// </summary>
        public List<CustomGridCell> GetCellsByRows(int row, int endingRow)
        {
            return CustomGridCellList.Where(element =>
               (element.Row >= row && element.EndingRow <= endingRow) ||
               (element.Row <= row && element.EndingRow >= endingRow) ||
               (element.Row <= row && element.EndingRow <= endingRow && element.EndingRow >= row) ||
               (element.Row >= row && element.EndingRow >= endingRow && element.Row <= endingRow)).ToList();
        }
        #endregion
    }
}
