/*
 * Moves the grid editor between undo/redo snapshots by replaying recorded edit actions.
 * LoadStateFromCurrentState steps the undo/redo manager one snapshot at a time toward a target,
 * and each step calls LoadSequentialState with the new and the current snapshot. Each snapshot
 * holds one index per tracker: rows/columns, cell container descriptors, cell descriptors,
 * plugins, grid properties and configuration. Going backward walks a tracker from the current
 * index down to the target index and applies the inverse of each action; going forward walks
 * upward and applies each action as recorded. Reaching the root snapshot instead runs
 * BackToNoChanges, which inverts every action down to index 0. Saving to the manager is switched
 * off during a replay so the replayed changes are not recorded as new edits.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.Services;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;

namespace Matrix.ViewModels
{
    //Methods for inverting Cell Edits
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        /// <summary>
        /// Builds a new list of opposite actions and leaves the input list unchanged, while the new
        /// actions share the same Data objects. Created becomes Deleted and Deleted becomes
        /// Created. Modified keeps its status but passes PrevData and NewData to the constructor in
        /// the reverse order from the Created and Deleted branches. None entries and unknown
        /// statuses are dropped, so the result can be shorter than the input. For example,
        /// [Created, None, Modified] yields [Deleted, Modified].
        /// </summary>
        private List<EntityAction<T>> InvertStatusOfEntityActions<T>(List<EntityAction<T>> tracker)
        {
            var oppTracker = new List<EntityAction<T>>();
            foreach (var entAction in tracker)
            {
                switch (entAction.Status)
                {
                    // A None action has nothing to invert, so it is left out of the result.
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created:
                        oppTracker.Add(new EntityAction<T>(EntityEditingStatus.Deleted, entAction.Data, entAction.NewData, entAction.PrevData, entAction.Version));
                        break;
                    case EntityEditingStatus.Deleted:
                        oppTracker.Add(new EntityAction<T>(EntityEditingStatus.Created, entAction.Data, entAction.NewData, entAction.PrevData, entAction.Version));
                        break;
                    case EntityEditingStatus.Modified:
                        // The status stays Modified, and only the order of the two stored values
                        // passed in changes.
                        oppTracker.Add(new EntityAction<T>(EntityEditingStatus.Modified, entAction.Data, entAction.PrevData, entAction.NewData, entAction.Version));
                        break;
                    default:
                        break;
                }

            }

            return oppTracker;
        }        
    }

    //methods for redocreating states 
   public partial class GridEditorViewModel : EditorBaseViewModel
    {
        /// <summary>
        /// Direction is decided once. The loop then calls Undo or Redo repeatedly, applies each
        /// returned snapshot against CurrentStateSnapshot and makes it current, until
        /// CurrentStateSnapshot equals the target. For example, a target three steps back gives
        /// three Undo calls, each replaying one adjacent pair of snapshots. The loop also stops
        /// when the manager returns null or the root snapshot is reached.
        /// </summary>
        private void LoadStateFromCurrentState(StateSnapshot stateToLoad, StateSnapshot stateLoadingFrom)
        {
            // This initial clone is replaced by the result of the first Undo or Redo. If
            // CurrentStateSnapshot already equals the target, the loop body never runs.
            var prevState = (StateSnapshot)stateLoadingFrom.Clone();

            // The step is an undo when the target is not later than the snapshot being left.
            // Otherwise every step is a redo.
            var changedAreUndos = undoRedoManager.IsFirstSnapshotLater(stateToLoad, stateLoadingFrom) == false;

            // The loop ends only by equality with the target, by a null step or by reaching the
            // root.
            while (CurrentStateSnapshot.Equals(stateToLoad) == false)
            {
                if (changedAreUndos)
                {
                    prevState = (StateSnapshot)undoRedoManager.Undo();
                }
                else
                {
                    prevState = (StateSnapshot)undoRedoManager.Redo();
                }

                if (prevState != null)
                {
                    // The state is applied before CurrentStateSnapshot is reassigned, because
                    // LoadSequentialState and BackToNoChanges read the indexes of the snapshot
                    // being left.
                    LoadSequentialState(prevState, CurrentStateSnapshot);
                    CurrentStateSnapshot = prevState;

                    // The root snapshot has no earlier state, so stepping stops there even when
                    // the target is not yet reached.
                    if (CurrentStateSnapshot.Equals(StateSnapshot.RootSnapshot()))
                    {
                        return; // reached the start no need to continue
                    }
                }
                else
                {
                    // A null result means the manager has no further snapshot in this direction.
                    return; // reached the start no need to continue
                }
            }
        }

        /// <summary>
        /// Applies the difference between two snapshots. If they are equal it returns at once, with
        /// no refresh and no change to UnsavedChangesPresent. Otherwise every tracker loader
        /// receives the same pair of snapshots, so each one can choose its own direction and index
        /// range.
        /// </summary>
        private void LoadSequentialState(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            if (stateToLoad.Equals(currentState))
            {
                return;
            }

            // Saving is off while replayed actions change the collections, so the replay is not
            // pushed onto the undo/redo history as new edits.
            undoRedoManager.EnableSaving(false);

            if (stateToLoad.Equals(StateSnapshot.RootSnapshot()))
            {
                // The root has no useful indexes to compare against, so every recorded action up
                // to the current snapshot is inverted instead.
                BackToNoChanges(); //return back to no changes
            }
            else
            {
                // Rows and columns are restored first, before the container and cell loaders that
                // follow.
                LoadStateGridRowsColumns(stateToLoad, currentState);            
                LoadStateCellContainerDescriptor(stateToLoad, currentState);
                LoadStateCellDescriptor(stateToLoad, currentState);
                LoadStatePlugins(stateToLoad, currentState);
                LoadStateGridProperties(stateToLoad, currentState);
                LoadStateConfiguration(stateToLoad, currentState);
            }

            //Re-Enable adding to undo redo manager
            undoRedoManager.EnableSaving(true);
            // The editor is marked as having unsaved changes after every replay step in either
            // direction, including a return to the root.
            UnsavedChangesPresent = true;
            RefreshCanUndoRedo();
            // Placeholders are refreshed and the selection is cleared so the grid view matches the
            // replayed collections.
            CustomGrid.CurrentCustomGrid.RefreshPlaceHolders(true);
            CustomGrid.CurrentCustomGrid.ClearSelection();

        }

        /// <summary>
        /// Uses CurrentStateSnapshot, which still holds the snapshot being left, because
        /// LoadSequentialState runs before it is reassigned. Each tracker is walked from that
        /// snapshot's index down to 0 inclusive. For example, a ColumnsRowsIndex of 2 inverts
        /// entries 2, 1 and 0. Modified row/column and plugin entries are ignored. Grid properties
        /// and configuration handle only Modified.
        /// </summary>
        private void BackToNoChanges()
        {
            //Undo Column/Row Indexes

            for (int i = CurrentStateSnapshot.ColumnsRowsIndex; i >= 0; i--)
            {
                // A created row or column is removed, and a deleted one is added back.
                switch (AfectedColumnsRowsTracker[i].Status)
                {
                    case EntityEditingStatus.None:  break;
                    case EntityEditingStatus.Created: LoadState_DeleteColumnsRows(AfectedColumnsRowsTracker[i]); break;
                    case EntityEditingStatus.Deleted: LoadState_RecreateColumnsRows(AfectedColumnsRowsTracker[i]); break;
                    case EntityEditingStatus.Modified: break;
                    default: break;
                }
            }

            //Undo CellContainerDescriptors
            for (int i = CurrentStateSnapshot.CellContainerDescriptorIndex; i >= 0; i--)
            {
                // Modified container entries restore the previous position through usePrev set to
                // true.
                switch (AfectedCellContainerDescriptorTracker[i].Status)
                {
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created: LoadState_DeleteCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                    case EntityEditingStatus.Deleted: LoadState_RecreateCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                    case EntityEditingStatus.Modified: LoadState_ModifyCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i], true); break;
                    default: break;
                }
            }
            // Undo CellDescriptors
            for (int i = CurrentStateSnapshot.CellDescriptorIndex; i >= 0; i--)
            {
                // The cell descriptors are undone after the containers, and each status maps to
                // its inverse action.
                switch (AfectedCellDescriptorTracker[i].Status)
                {
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created: LoadState_DeleteCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                    case EntityEditingStatus.Deleted: LoadState_RecreateCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                    case EntityEditingStatus.Modified: LoadState_ModifyCellDescriptor(AfectedCellDescriptorTracker[i], true); break;
                    default: break;
                }
            }
            //Undo Plugins

            for (int i = CurrentStateSnapshot.ExecutionPluginIndex; i >= 0; i--)
            {
                // Plugin modifications have no undo here, so only creation and deletion are
                // reversed.
                switch (AfectedExecutionPluginsTracker[i].Status)
                {
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created: LoadState_DeletePlugin(AfectedExecutionPluginsTracker[i]); break;
                    case EntityEditingStatus.Deleted: LoadState_RecreatePlugin(AfectedExecutionPluginsTracker[i]); break;
                    case EntityEditingStatus.Modified: break;
                    default: break;
                }
            }
            //GridProperties
            for (int i = CurrentStateSnapshot.GridPropertiesIndex; i >= 0; i--)
            {
                // Grid properties are only ever modified, so Created and Deleted entries are
                // ignored.
                switch (AfectedGridPropertiesTracker[i].Status)
                {
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created: break;
                    case EntityEditingStatus.Deleted: break;
                    // True is passed, as in the other undo paths of this method.
                    case EntityEditingStatus.Modified: LoadState_ModifyGridProperties(AfectedGridPropertiesTracker[i], true); break;
                    default: break;
                }
            }
            //ConfigProperties
            for (int i = CurrentStateSnapshot.ConfigurationIndex; i >= 0; i--)
            {
                // Configuration entries follow the same rule as grid properties: only
                // modifications are reverted.
                switch (AfectedConfigurationsTracker[i].Status)
                {
                    case EntityEditingStatus.None: break;
                    case EntityEditingStatus.Created: break;
                    case EntityEditingStatus.Deleted: break;
                    case EntityEditingStatus.Modified: LoadState_ModifyConfiguration(AfectedConfigurationsTracker[i], true); break;
                    default: break;
                }
            }

        }
        
        //Load Cell Descriptors
        private void LoadState_RecreateCellContainerDescriptor(EntityAction<CellContainerDescriptor> source)
        {
            // Adds the recorded descriptor back to cellContainerDescriptors and its
            // AssociatedCellContainer back to CellContainers. Unlike the cell recreation method,
            // it does not check whether either object is already present.
            var containerDescriptor = source.Data;
            cellContainerDescriptors.Add(containerDescriptor);

            //Readd To Cell containers
            var container = source.Data.AssociatedCellContainer;
            CellContainers.Add(container);
        }

        /// <summary>
        /// The reverse of recreation: the associated container leaves CellContainers and the
        /// descriptor leaves cellContainerDescriptors, both removed by reference.
        /// </summary>
        private void LoadState_DeleteCellContainerDescriptor(EntityAction<CellContainerDescriptor> source)
        {
            //Remove from Cell Container List
            var container = source.Data.AssociatedCellContainer;
            CellContainers.Remove(container);

            var containerDescriptor = source.Data;
            cellContainerDescriptors.Remove(containerDescriptor);
            
        }

        /// <summary>
        /// PrevData and NewData hold GridPosition values. The chosen one is copied field by field
        /// onto the same descriptor object. For example, a PrevData of row 1, column 2, spans 1 and
        /// 3 with usePrev set to true puts those four values back.
        /// </summary>
        private void LoadState_ModifyCellContainerDescriptor(EntityAction<CellContainerDescriptor> source, bool usePrev)
        {
            // The method returns when PrevData is null, whichever direction is requested.
            if (source.PrevData == null) { return; }

            var containerDesc = source.Data;

            // choose direction and modify stored cell container display pos
            GridPosition position;

            if (usePrev)
            {
                position = (GridPosition)source.PrevData;
            }
            else
            {
                position = (GridPosition)source.NewData;
            }

            // All four position fields are set, so a change to the span alone is also reverted.
            containerDesc.Row = position.Row;
            containerDesc.Column = position.Column;
            containerDesc.RowSpan = position.RowSpan;
            containerDesc.ColumnSpan = position.ColumnSpan;
        }
        #region CellContainerDescriptor States
        /// <summary>
        /// Chooses the direction by asking the manager whether the current snapshot is later than
        /// the target. Backward goes from currentIndex down to one above the target index. Forward
        /// goes from currentIndex + 1 up to the target index inclusive. For example, going from 4
        /// to 2 inverts entries 4 and 3, and going from 2 to 4 replays entries 3 and 4.
        /// </summary>
        private void LoadStateCellContainerDescriptor(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            var currentIndex = currentState.CellContainerDescriptorIndex;
            var stateToLoadIndex = stateToLoad.CellContainerDescriptorIndex;

            if (undoRedoManager.IsFirstSnapshotLater(currentState, stateToLoad))
            {
                //loading in reverse
                for (int i = currentIndex; i > stateToLoadIndex; i--)
                {
                    switch (AfectedCellContainerDescriptorTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Created: LoadState_DeleteCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_RecreateCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                        case EntityEditingStatus.Modified:
                            // True selects PrevData, which restores the position held before the
                            // recorded move.
                            LoadState_ModifyCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i], true);
                            break;
                        default: break;
                    }
                }

                return;
            }
            else
            {
                //load starting from state after current
                for (int i = currentIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedCellContainerDescriptorTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Created: LoadState_RecreateCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_DeleteCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i]); break;
                        // False selects NewData, which reapplies the recorded position.
                        case EntityEditingStatus.Modified: LoadState_ModifyCellContainerDescriptor(AfectedCellContainerDescriptorTracker[i], false); break;
                        default: break;
                    }
                }
            }
        }
        #endregion
        #region CellDescriptor States

        /// <summary>
        /// Handles three kinds of change on one descriptor. If SpecifiedElement names Cell_StyleId
        /// or PluginTags, the matching string property is set and the method returns. Otherwise an
        /// int PrevData marks a z-index change, and any other PrevData is treated as a string for
        /// the displayed content. usePrev picks PrevData when true and NewData when false.
        /// </summary>
        private void LoadState_ModifyCellDescriptor(EntityAction<CellDescriptor> source, bool usePrev)
        {

            var cellDescriptor = source.Data;

            if (!string.IsNullOrWhiteSpace(source.SpecifiedElement))
            {
                // nameof gives the property name as a string, so the test compares
                // SpecifiedElement with "Cell_StyleId" and does not read the property's value.
                if (source.SpecifiedElement == nameof(cellDescriptor.AssociatedCell.Cell_StyleId))
                {
                    if (usePrev)
                    {
                        source.Data.AssociatedCell.Cell_StyleId = (string)source.PrevData;
                    }
                    else
                    {
                        source.Data.AssociatedCell.Cell_StyleId = (string)source.NewData;
                    }

                    return;
                }else if(source.SpecifiedElement == nameof(cellDescriptor.AssociatedCell.PluginTags))
                {
                    if (usePrev)
                    {
                        source.Data.AssociatedCell.PluginTags = (string)source.PrevData;
                    }
                    else
                    {
                        source.Data.AssociatedCell.PluginTags = (string)source.NewData;
                    }

                    return;
                }
            }

            //z-index
            if (source.PrevData is int)
            {
                // An int value marks a z-index change. After the value is set, the container's
                // cells and the parent descriptor's loaded cell descriptors are both rebuilt in
                // ZIndex order.
                if (usePrev)
                {
                    cellDescriptor.AssociatedCell.ZIndex = (int)source.PrevData;
                }
                else
                {
                    cellDescriptor.AssociatedCell.ZIndex = (int)source.NewData;
                }

                //Modify z-index

                var loadStateCellsToArrange = LoadState_GetAllCells();

                // Selects the cells that share this cell's container ID and orders them by ZIndex.
                // For example, ZIndex values 2, 0 and 1 come out as 0, 1 and 2. The query is
                // deferred, so it runs during the foreach below, after the Clear.
                var cellsInDescContainer = loadStateCellsToArrange.Where(x => x.CellContainer_ID == cellDescriptor.AssociatedCell.CellContainer_ID)
                    .OrderBy(item => item.ZIndex);

                // Clearing and re-adding rebuilds the collection in the new z-order instead of
                // sorting it in place.
                cellDescriptor.AssociatedCell.CellContainer.Cells.Clear();

                foreach (var cell in cellsInDescContainer)
                {
                    cellDescriptor.AssociatedCell.CellContainer.Cells.Add(cell);
                }

                var loadStateCellContainerDescriptors = LoadState_GetAllCellContDescriptors();

                //OrderBy Zindex on displaycell pane.
                var parentCellContainerDescriptor = loadStateCellContainerDescriptors.FirstOrDefault(x => cellDescriptor.AssociatedCell.CellContainer_ID == x.AssociatedCellContainer.ID);

                // ToList takes a copy of the sorted descriptors before Clear. Without it, clearing
                // LoadedCellDescriptors would empty the sequence that is about to be re-added.
                var arrangedCellDescriptors = parentCellContainerDescriptor.LoadedCellDescriptors.OrderBy(item => item.AssociatedCell.ZIndex).ToList();
                parentCellContainerDescriptor.LoadedCellDescriptors.Clear();

                foreach (var cellDesc in arrangedCellDescriptors)
                {
                    parentCellContainerDescriptor.LoadedCellDescriptors.Add(cellDesc);
                }
            }
            else
            {
                // Content change: the string is written into DisplayedContent. The cell's
                // CellContainer and the content's Cell are then looked up again by ID, so they
                // point at the objects currently held by the editor.
                if (usePrev)
                {
                    cellDescriptor.DisplayedContent.Value = (string)source.PrevData;
                }
                else
                {
                    cellDescriptor.DisplayedContent.Value = (string)source.NewData;
                }

                var loadStateCellContainers = LoadState_GetAllCellContainers();

                // FirstOrDefault assigns null when no container has a matching ID.
                cellDescriptor.AssociatedCell.CellContainer = loadStateCellContainers.FirstOrDefault(x => x.ID == cellDescriptor.AssociatedCell.CellContainer_ID);

                var loadStateCells = LoadState_GetAllCells();

                cellDescriptor.DisplayedContent.Cell = loadStateCells.FirstOrDefault(x => x.ID == cellDescriptor.DisplayedContent.Cell_ID);

                //change displayed pane
                selectedCellDescriptor = cellDescriptor;
                ((dynamic)cellDescriptor.DisplayedIControlViewModel).SetCurrentValue(cellDescriptor.DisplayedContent);
            }
        }

        /// <summary>
        /// Finds the parent container by CellContainer_ID, inserts the cell there and builds a
        /// descriptor through addCellDescriptor, which is then selected. The descriptor object in
        /// source.Data is not added back itself.
        /// </summary>
        private void LoadState_RecreateCellDescriptor(EntityAction<CellDescriptor> source)
        {
            var descriptor = source.Data;
            var Cell = descriptor.AssociatedCell;

            // readd to parent cellContainer and Grid
            var parentCellContainer = LoadState_GetAllCellContainers().FirstOrDefault(x => x.ID == Cell.CellContainer_ID);

            // The Contains guard makes recreating idempotent, so an already-present cell is not
            // inserted twice. A null Cells collection counts as not containing the cell.
            if (parentCellContainer.Cells == null || !parentCellContainer.Cells.Contains(Cell))
            {
                if (parentCellContainer.Cells == null)
                {
                    parentCellContainer.Cells = new TableSource<Cell>(null);
                }
                // The cell is inserted at its ZIndex, so its position in the list matches its
                // stacking order.
                parentCellContainer.Cells.Insert(Cell.ZIndex, Cell);

                var containerDescriptor = LoadState_GetAllCellContDescriptors().FirstOrDefault(x => x.AssociatedCellContainer.ID == parentCellContainer.ID);

                // The descriptor returned here, not source.Data, becomes the selected descriptor.
                var addedCellDescriptor = addCellDescriptor(Cell, containerDescriptor);

                //change displayed pane
                SelectedCellDescriptor = addedCellDescriptor;

            }

        }

        /// <summary>
        /// Removes the cell from Cells and the descriptor from CellDescriptors. It then finds the
        /// container descriptor whose container holds a cell with the same ID, removes the cell and
        /// its descriptor there, and selects that container's displayed descriptor.
        /// </summary>
        private void LoadState_DeleteCellDescriptor(EntityAction<CellDescriptor> source)
        {
            var descriptor = source.Data;
            var Cell = descriptor.AssociatedCell;
            //remove Cell
            Cells.Remove(Cell);

            //remove from descriptors.
            var desc = descriptor;
            if (desc != null)
            {
                CellDescriptors.Remove(desc);

                // The container is matched by cell ID rather than by reference, so a container
                // still holds the cell even after it was removed from Cells above.
                var containerDesc = LoadState_GetAllCellContDescriptors().FirstOrDefault(x => x.AssociatedCellContainer.Cells.Any(z => z.ID == Cell.ID));
                if (containerDesc != null)
                {
                    // The null-conditional covers only a missing AssociatedCellContainer. When a
                    // container descriptor is found, RemoveCellDescriptor and the selection change
                    // still run.
                    containerDesc.AssociatedCellContainer?.Cells.Remove(Cell);
                    containerDesc.RemoveCellDescriptor(desc);
                    //change displayed pane
                    SelectedCellDescriptor = containerDesc.DisplayedCellDescriptor;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the container descriptor loader: the manager's ordering
        /// picks the direction, the entry at the target index is included, and the entry at the
        /// current index is included only when going backward.
        /// </summary>
        private void LoadStateCellDescriptor(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            var currentIndex = currentState.CellDescriptorIndex;
            var stateToLoadIndex = stateToLoad.CellDescriptorIndex;

            if (undoRedoManager.IsFirstSnapshotLater(currentState, stateToLoad))
            {
                //loading in reverse
                for (int i = currentIndex; i > stateToLoadIndex; i--)
                {
                    switch (AfectedCellDescriptorTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Created: LoadState_DeleteCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_RecreateCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                        case EntityEditingStatus.Modified: LoadState_ModifyCellDescriptor(AfectedCellDescriptorTracker[i], true); break;
                        default: break;
                    }
                }

                return;
            }
            else
            {
                //load starting from state after current
                for (int i = currentIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedCellDescriptorTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Created: LoadState_RecreateCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_DeleteCellDescriptor(AfectedCellDescriptorTracker[i]); break;
                        case EntityEditingStatus.Modified: LoadState_ModifyCellDescriptor(AfectedCellDescriptorTracker[i], false); break;
                        default: break;
                    }
                }
            }
        }
           
            #endregion
            #region GridRows/Columns States
        /// <summary>
        /// A ColumnsRowsChange is treated as a row change or a column change depending on which
        /// index list is non-null. When both lists are null or both are set, nothing happens. Only
        /// the first index is used, and an empty list gives 0 through FirstOrDefault.
        /// </summary>
        private void LoadState_RecreateColumnsRows(EntityAction<ColumnsRowsChange> source)
        {
            var data = source.Data;

            if (data.changedRowsIndexes == null && data.changedColumnsIndexes != null)
            {
                CustomGrid.CurrentCustomGrid.AddColumnAt(data.changedColumnsIndexes.FirstOrDefault(), -1);
            }
            else if (data.changedRowsIndexes != null && data.changedColumnsIndexes == null)
            {
                CustomGrid.CurrentCustomGrid.AddRowAt(data.changedRowsIndexes.FirstOrDefault(), -1);
            }
        }

        /// <summary>
        /// The inverse of recreation: it removes the column or row at the first recorded index,
        /// under the same null rules.
        /// </summary>
        private void LoadState_DeleteColumnsRows(EntityAction<ColumnsRowsChange> source)
        {
            var data = source.Data;

            if (data.changedRowsIndexes == null && data.changedColumnsIndexes != null)
            {
                CustomGrid.CurrentCustomGrid.RemoveColumnAt(data.changedColumnsIndexes.FirstOrDefault());
            }
            else if (data.changedRowsIndexes != null && data.changedColumnsIndexes == null)
            {
                CustomGrid.CurrentCustomGrid.RemoveRowAt(data.changedRowsIndexes.FirstOrDefault());
            }
                                             
        }

        /// <summary>
        /// Unlike the descriptor loaders, it picks the direction by comparing the two indexes
        /// directly. Equal indexes take the forward branch, whose loop then runs zero times.
        /// Modified entries are ignored in both directions.
        /// </summary>
        private void LoadStateGridRowsColumns(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            var currentIndex = currentState.ColumnsRowsIndex;
            var stateToLoadIndex = stateToLoad.ColumnsRowsIndex;

            if (currentIndex > stateToLoadIndex)
            {
                // load Undo state
                for (int i = currentIndex; i > stateToLoadIndex; i--)
                {
                    switch (AfectedColumnsRowsTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Modified: break;
                        case EntityEditingStatus.Created: LoadState_DeleteColumnsRows(AfectedColumnsRowsTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_RecreateColumnsRows(AfectedColumnsRowsTracker[i]); break;
                        default: break;
                    }

                }
            }
            else
            {
                // Load Redo State
                for (int i = currentIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedColumnsRowsTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Modified: break;
                        case EntityEditingStatus.Created: LoadState_RecreateColumnsRows(AfectedColumnsRowsTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_DeleteColumnsRows(AfectedColumnsRowsTracker[i]); break;
                        default: break;
                    }
                }
            }

        }
        #endregion

        //Plugins states
        #region Plugins States
        private void LoadState_RecreatePlugin(EntityAction<ExecutionPlugin> source)
        {
            // A plugin whose Entity_ID equals the working grid's ID is a grid plugin. Any other
            // plugin belongs to the cell with that ID.
            var exPlugin = source.Data;

            //grid execution plugin
            if (exPlugin.Entity_ID == workingGrid.ID)
            {
                if (source.PrevData != null)
                {
                    // PrevData, when present, holds the plugin's original position in the list,
                    // and the plugin is inserted back at that position. Without it, the plugin is
                    // appended.
                    GridExecutionPlugins.Insert(((ExecutionPluginPosition)source.PrevData).positionInListOfPlugins, exPlugin);
                }
                else
                {
                    // The grid plugin is added with no presence check, whereas the cell branch
                    // below checks Contains first.
                    GridExecutionPlugins.Add(exPlugin);
                }

                //reorder plugins
                GridExecutionPlugins = new ObservableCollection<ExecutionPlugin>(GridExecutionPlugins.OrderBy(x => x.CreationDate));

            }
            else //cell execution plugin.
            {
                //find the cell owning the plugin.

                var loadStateCellContDescriptors = LoadState_GetAllCellContDescriptors();

                // The cell lookup by Entity_ID uses the list from LoadState_GetAllCells.
                var loadStateCells = LoadState_GetAllCells();

                var loadCell = loadStateCells.FirstOrDefault(cell => cell.ID == exPlugin.Entity_ID);

                // The Contains guard keeps a cell plugin from being added twice when recreation
                // runs for a plugin already on the cell.
                if (!loadCell.ExecutionPlugins.Contains(exPlugin))
                {
                    if (source.PrevData != null)
                    {
                        loadCell.ExecutionPlugins.Insert(((ExecutionPluginPosition)source.PrevData).positionInListOfPlugins, exPlugin);
                    }
                    else
                    {
                        loadCell.ExecutionPlugins.Add(exPlugin);
                    }
                }
                
            }
        }

        /// <summary>
        /// Removes the plugin by reference from the grid's list or from its owning cell's list,
        /// found by the same Entity_ID rule as recreation.
        /// </summary>
        private void LoadState_DeletePlugin(EntityAction<ExecutionPlugin> source)
        {
            var exPlugin = source.Data;

            //grid execution plugin
            if (exPlugin.Entity_ID == workingGrid.ID)
            {
                GridExecutionPlugins.Remove(exPlugin);
                // GridExecutionPlugins is reassigned to a new collection with the same items
                // instead of keeping the mutated instance.
                GridExecutionPlugins = new ObservableCollection<ExecutionPlugin>(GridExecutionPlugins);
            }
            else //cell execution plugin.
            {
                //find the cell owning the plugin.
                var loadStateCells = LoadState_GetAllCells();

                var loadCell = loadStateCells.FirstOrDefault(cell => cell.ID == exPlugin.Entity_ID);

                loadCell.ExecutionPlugins.Remove(exPlugin);

                // The cell's plugin list is likewise replaced by a new TableSource built from the
                // remaining plugins.
                loadCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(loadCell.ExecutionPlugins);
            }
        }

        /// <summary>
        /// Uses the same direct index comparison as the rows/columns loader. Created and Deleted
        /// map to delete and recreate when undoing, and the reverse when redoing. Modified plugin
        /// entries are never replayed.
        /// </summary>
        private void LoadStatePlugins(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            var currentIndex = currentState.ExecutionPluginIndex;
            var stateToLoadIndex = stateToLoad.ExecutionPluginIndex;

            if (currentIndex > stateToLoadIndex)
            {
                // load Undo state
                for (int i = currentIndex; i > stateToLoadIndex; i--)
                {
                    switch (AfectedExecutionPluginsTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Modified: break;
                        case EntityEditingStatus.Created: LoadState_DeletePlugin(AfectedExecutionPluginsTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_RecreatePlugin(AfectedExecutionPluginsTracker[i]); break;
                        default: break;
                    }
                }
            }
            else
            {
                // Load Redo State
                for (int i = currentIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedExecutionPluginsTracker[i].Status)
                    {
                        case EntityEditingStatus.None: break;
                        case EntityEditingStatus.Modified: break;
                        case EntityEditingStatus.Created: LoadState_RecreatePlugin(AfectedExecutionPluginsTracker[i]); break;
                        case EntityEditingStatus.Deleted: LoadState_DeletePlugin(AfectedExecutionPluginsTracker[i]); break;
                        default: break;
                    }
                }
            }
        }
        #endregion
    }
}
