/*
 * Places stored cell containers onto grid positions, creates new containers, and keeps the
 * editor's panel flags, control configuration manager and selected TextImage list in step with the
 * current selection. Every container, cell, content, execution plugin or configuration created
 * here is recorded as a Created action in the matching Afected*Tracker list, stamped with
 * SaveVersion. GetTrackerToSave trims a copy of such a tracker to the position held in
 * CurrentStateSnapshot, and SwapElements replaces entries in a tracker list. The paste command
 * runs PasteCopiedCellsToPositions between PreSaveUndoRedo and SaveUndoRedo(false).
 */
using Autofac;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.ViewModels;
using PCLStorage;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms.Internals;
using Syncfusion.DataSource.Interfaces;
using Syncfusion.SfCarousel.XForms;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using SelectionMode = Matrix.View.Controls.SelectionMode;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        #region Private Methods

        /// <summary>
        /// Hands the stored containers out in order, one per position that is not out of grid.
        /// Positions that are only occupied still receive one. entitiesContainer must hold at least
        /// one container for each such position, because First throws on an empty sequence.
        /// </summary>
        private void AddContainersToGrid(InMemoryEntitiesContainer entitiesContainer, List<GridPosition> gridPositions)
        {
            for (int i = 0; i < gridPositions.Count; i++)
            {
                GridPosition place = gridPositions[i];
                if (isGridPositionAvaiable(place) != AvaiabilityStatus.OutOfGrid)
                {
                    CellContainer newContainer = entitiesContainer.CellContainers.First();
                    newContainer.Grid_ID = workingGrid.ID;
                    newContainer.Column = place.Column;
                    newContainer.Row = place.Row;
                    newContainer.ColumnSpan = place.ColumnSpan;
                    newContainer.RowSpan = place.RowSpan;
                    // Cells are matched on the container's own ID, which is never changed here, so
                    // the stored entities must already be linked by ID.
                    newContainer.Cells = new TableSource<Cell>(entitiesContainer.Cells.Where(x => x.CellContainer_ID.Equals(newContainer.ID)));
                    foreach (Cell cell in newContainer.Cells)
                    {
                        cell.Contents = new TableSource<Content>(entitiesContainer.Contents.Where(c => c.Cell_ID == cell.ID).ToList());
                        // Plugins belong to a cell through Entity_ID, and each plugin gets its
                        // configurations before the list is wrapped and assigned to the cell.
                        List<ExecutionPlugin> executionPlugins = entitiesContainer.ExecutionPlugins.Where(ex => ex.Entity_ID == cell.ID).ToList();
                        foreach (ExecutionPlugin exPlugin in executionPlugins)
                        {
                            exPlugin.Configurations = new TableSource<Configuration>(entitiesContainer.Configurations.Where(conf => conf.ExecutionPlugin_ID == exPlugin.ID).ToList());
                        }
                        cell.ExecutionPlugins = new TableSource<ExecutionPlugin>(executionPlugins);
                    }
                    CellContainers.Add(newContainer);
                    addCellContainerDescriptor(newContainer, true);
                    // Tracker entries are added parent first: container, then each cell, its
                    // contents, its plugins and their configurations.
                    AfectedCellContainerTracker.Add(new EntityAction<CellContainer>(EntityEditingStatus.Created, newContainer, SaveVersion));
                    foreach (Cell cell in newContainer.Cells)
                    {
                        AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Created, cell, SaveVersion));
                        foreach (Content content in cell.Contents)
                        {
                            AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Created, content, SaveVersion));
                        }
                        foreach (ExecutionPlugin execPlugin in cell.ExecutionPlugins)
                        {
                            AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, execPlugin, SaveVersion));
                            foreach (Configuration config in execPlugin.Configurations)
                            {
                                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, config, SaveVersion));
                            }
                        }
                    }
                    // Dropping index 0 makes the next First return the next stored container.
                    // Example: positions [A out of grid, B, C] give B the first container and C
                    // the second.
                    entitiesContainer.CellContainers.RemoveAt(0); //the first stored container was used
                }
            }
        }
        /// <summary>
        /// Checks every grid cell the span covers, row by row, and returns the first status that is
        /// not Avaiable. Example: Row 2, Column 3, RowSpan 2, ColumnSpan 1 checks (2,3), then
        /// (3,3). A span of zero checks nothing and returns Avaiable.
        /// </summary>
        private AvaiabilityStatus isGridPositionAvaiable(GridPosition gridPosition)
        {
            int initialRow = gridPosition.Row;
            int initialColumn = gridPosition.Column;
            int numberOfRows = gridPosition.RowSpan;
            int numberOfColumns = gridPosition.ColumnSpan;
            for (int r = 0; r < numberOfRows; r++)
            {
                for (int c = 0; c < numberOfColumns; c++)
                {
                    AvaiabilityStatus status = isCellAvaiable(initialRow + r, initialColumn + c);
                    if (status != AvaiabilityStatus.Avaiable)
                    {
                        return status;
                    }
                }
            }
            return AvaiabilityStatus.Avaiable;
        }
        /// <summary>
        /// Returns OutOfGrid when row reaches rowsCount or column reaches columnsCount; negative
        /// values are not tested. Inside the grid, the cell counts as occupied only when the first
        /// grid cell whose range covers it is bound to an IGridElement whose container is still in
        /// CellContainers.
        /// </summary>
        private AvaiabilityStatus isCellAvaiable(int row, int column)
        {
            if (row < rowsCount && column < columnsCount)
            {
                CustomGridCell containingGridCell = CustomGrid.CurrentCustomGrid.CustomGridCellList.Where(x =>
                x.Column <= column && x.EndingColumn >= column && x.Row <= row && x.EndingRow >= row)
                    .FirstOrDefault();
                if (containingGridCell != null && containingGridCell.BindingContext != null
                    && containingGridCell.BindingContext is IGridElement)
                {
                    // Any IGridElement binding context is cast to CellContainerDescriptor, so an
                    // IGridElement of another type throws InvalidCastException here.
                    CellContainer containingCellContainer = ((CellContainerDescriptor)containingGridCell.BindingContext)
                        .AssociatedCellContainer;
                    if (CellContainers.Contains(containingCellContainer))
                    {
                        return AvaiabilityStatus.OccupiedByCell;
                    }
                    return AvaiabilityStatus.Avaiable;
                }
                return AvaiabilityStatus.Avaiable;
            }
            return AvaiabilityStatus.OutOfGrid;
        }
        private async Task pasteCellContainerCommand(object arg)
        {
            PreSaveUndoRedo();
            // arg is cast with as, so anything other than a CustomGrid leaves grid null, and
            // reading SelectedCells then throws.
            CustomGrid grid = arg as CustomGrid;
            await PasteCopiedCellsToPositions(grid.SelectedCells.ToList());
            SaveUndoRedo(false);
        }
        /// <summary>
        /// The editor panel is enabled only in Single selection mode with a selected cell
        /// descriptor. The property is assigned only when its value actually changes.
        /// </summary>
        private void refreshIsEditorPanelEnabled()
        {
            bool isEnabled = false;
            if (CurrentSelectionMode == SelectionMode.Single)
            {
                if (SelectedCellDescriptor != null)
                {
                    isEnabled = true;
                }
            }
            if (IsEditorPanelEnabled != isEnabled)
            {
                IsEditorPanelEnabled = isEnabled;
            }
        }
        /// <summary>
        /// The folder panel needs Single mode and more than one loaded cell descriptor. A null
        /// descriptor or list makes the lifted comparison false, which leaves the panel disabled.
        /// </summary>
        private void refreshIsCellFolderPanelEnabled()
        {
            bool isEnabled = false;
            if (CurrentSelectionMode == SelectionMode.Single)
            {
                if (SelectedCellContainerDescriptor?.LoadedCellDescriptors?.Count > 1)
                {
                    isEnabled = true;
                }
            }
            if (IsCellFolderPanelEnabled != isEnabled)
            {
                IsCellFolderPanelEnabled = isEnabled;
            }
        }
        /// <summary>
        /// With exactly one selected cell, its displayed control view model becomes the
        /// configuration manager and that model's CurrentValue becomes the design provider. With
        /// several, the current manager is kept and the provider becomes a CellDesignProvider. With
        /// none or a null list, the manager becomes null and the provider is kept.
        /// </summary>
        private void refreshCurrentControlConfigurationManager()
        {
            object newControlConfigurationManager = null;
            object newCellDesignManager = CurrentCellDesignProvider;
            if (LocalSelectedCellDescriptors?.Count == 1)
            {
                object displayedIControlViewModel = LocalSelectedCellDescriptors.FirstOrDefault()?.DisplayedIControlViewModel;
                if (displayedIControlViewModel != null)
                {
                    newControlConfigurationManager = displayedIControlViewModel;
                    // CurrentValue is read through dynamic and resolved at runtime, so a view
                    // model without that member throws RuntimeBinderException.
                    newCellDesignManager = ((dynamic)displayedIControlViewModel).CurrentValue;
                }
            }
            else if (LocalSelectedCellDescriptors?.Count > 1)
            {
                newControlConfigurationManager = CurrentControlConfigurationManager;
                if (!(CurrentCellDesignProvider is CellDesignProvider))
                {
                    newCellDesignManager = new CellDesignProvider();
                }
            }
            if (CurrentControlConfigurationManager != newControlConfigurationManager)
            {
                CurrentControlConfigurationManager = newControlConfigurationManager;
            }
            if (CurrentCellDesignProvider != newCellDesignManager)
            {
                CurrentCellDesignProvider = newCellDesignManager;
            }
        }
        /// <summary>
        /// Keeps selectedTextImages as the selected descriptors whose displayed content type
        /// contains "TextImage". The list is created on first use, and duplicates are skipped by
        /// Equals. Removals run after additions, so a descriptor given in both arguments ends up
        /// removed.
        /// </summary>
        private void ManageSelectedTextImages(IEnumerable<CellDescriptor> elementsToAdd, IEnumerable<CellDescriptor> elementsToRemove)
        {
            if (elementsToAdd != null && elementsToAdd.Any())
            {
                foreach (CellDescriptor newDescriptor in elementsToAdd)
                {
                    if (newDescriptor.DisplayedContent.ContentType.Contains("TextImage"))
                    {
                        if (selectedTextImages == null)
                        {
                            selectedTextImages = new List<CellDescriptor>();
                        }
                        if (selectedTextImages?.Any(element => element.Equals(newDescriptor)) == false)
                        {
                            selectedTextImages.Add(newDescriptor);
                        }
                    }
                }
            }
            if (elementsToRemove != null && elementsToRemove.Any())
            {
                foreach (CellDescriptor elementToRemove in elementsToRemove)
                {
                    selectedTextImages?.Remove(elementToRemove);
                }
            }
        }
        /// <summary>
        /// Builds a default container for the working grid at the given span, records it and its
        /// cells as Created, adds it and its descriptor, and makes it the selected container. The
        /// default contentType is the TextImage control's type name.
        /// </summary>
        private CellContainer createAndStoreCellContainer(GridPosition gridPosition, bool isFolder, string contentType = "Matrix.View.Controls.IControls.TextImage.TextImage")
        {
            CellContainer cellContainer = cellContainerService.GenerateDefault(isFolder, WorkingGrid.ID);
            cellContainer.Column = gridPosition.Column;
            cellContainer.Row = gridPosition.Row;
            cellContainer.ColumnSpan = gridPosition.ColumnSpan;
            cellContainer.RowSpan = gridPosition.RowSpan;
            AfectedCellContainerTracker.Add(new EntityAction<CellContainer>(EntityEditingStatus.Created, cellContainer, SaveVersion));
            // Each generated cell must have at least one content, because First throws otherwise.
            cellContainer.Cells.ForEach(c =>
            {
                // The new cell shows the control chosen for it.
                c.Contents.First().ContentType = contentType;
                AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Created, c, SaveVersion));
            });

            CellContainers.Add(cellContainer);
            CellContainerDescriptor newCellContainerDescriptor = addCellContainerDescriptor(cellContainer, true);
            SelectedCellContainer = cellContainer;

            // Passes the displayed cell to the plugins manager; the returned list of execution
            // plugins to remove is discarded.
            App.Container.Resolve<PluginsManager>().ManageCellPluginsAndGetExecutionPluginsToRemove(newCellContainerDescriptor.DisplayedCellDescriptor.AssociatedCell, true);

            return cellContainer;
        }

        /// <summary>
        /// Each entry of mainList found in elementsToFind at index k is replaced by
        /// elementsToSwapIn[k] when that index exists. IndexOf uses Equals and takes the first
        /// match. Example: main [a,b,c], find [b,c], swap [x] gives [a,x,c], because c's index 1
        /// has no counterpart.
        /// </summary>
        private static void SwapElements<T>(List<EntityAction<T>> mainList, List<EntityAction<T>> elementsToFind, List<EntityAction<T>> elementsToSwapIn)
        {
            
            for (int i = 0; i < mainList.Count; i++)
            {
                int indexOfReplacemenet = elementsToFind.IndexOf(mainList[i]);
                if(indexOfReplacemenet != -1 && indexOfReplacemenet < elementsToSwapIn.Count)
                {
                    mainList[i] = elementsToSwapIn[indexOfReplacemenet];
                }
            }

        }

        /// <summary>
        /// Selects the snapshot index that matches T. Any other type leaves lastIndex at 0, which
        /// keeps only the first entry.
        /// </summary>
        private List<EntityAction<T>> GetTrackerToSave<T>(List<EntityAction<T>> tracker)
        {
            int lastIndex = 0;
            if (typeof(T) == typeof(CellContainer))
            {
                lastIndex = this.CurrentStateSnapshot.CellContainerIndex;
            }
            if(typeof(T) == typeof(Cell))
            {
                lastIndex = this.CurrentStateSnapshot.CellIndex;
            }
            if (typeof(T) == typeof(Content))
            {
                lastIndex = this.CurrentStateSnapshot.ContentIndex;
            }
            if (typeof(T) == typeof(Configuration))
            {
                lastIndex = this.CurrentStateSnapshot.ConfigurationIndex;
            }
            if (typeof(T) == typeof(ExecutionPlugin))
            {
                lastIndex = this.CurrentStateSnapshot.ExecutionPluginIndex;
            }
            // Works on a copy, so the live tracker is left untouched.
            List<EntityAction<T>> trackerToSave = new List<EntityAction<T>>(tracker);
            if (lastIndex != -1)
            {
                // Keeps entries 0 to lastIndex. Example: Count 5 and lastIndex 2 call
                // RemoveRange(3, 2), which leaves 3 entries. lastIndex must be below
                // tracker.Count, or the negative count throws ArgumentOutOfRangeException.
                trackerToSave.RemoveRange(lastIndex + 1, tracker.Count - lastIndex - 1);
            }
            else
            {
                // An index of -1 means nothing is kept, so the result is empty.
                trackerToSave.Clear();
            }
            return trackerToSave;
        }

        #endregion
    }
}
