/*
 * Writes the grid editor's pending edits to storage, resets the editor, and exposes the bindable
 * grid properties. persistAfectedEntities reads five change trackers, each a list of EntityAction
 * entries holding a Status and Data. It turns them into insert, edit or delete calls on the unit
 * of work and then increments SaveVersion. HandleDisappearing and Dispose share clearCurrentState,
 * clearTrackers and resetFlags. Dispose also detaches the event handlers it names and drops the
 * descriptor and selection collections. Most property setters use SetProperty with a callback that
 * copies the new value onto WorkingGrid, and replacing WorkingGrid moves the Grid_PropertyChanged
 * subscription to the new grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.Services;
using SelectionMode = Matrix.View.Controls.SelectionMode;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        #region privateMethods
        /// <summary>
        /// Saves tracked changes in a fixed order: configurations, execution plugins, contents,
        /// cells, then cell containers. Each kind follows the same rule. A Created entry is
        /// inserted unless a Deleted entry with the same ID exists. A Modified entry is edited
        /// unless a Created or Deleted entry shares its ID. A Deleted entry is removed unless a
        /// Created entry shares its ID. For example, ID 7 tracked as Created and also as Deleted
        /// produces no write at all. If any awaited call throws, SaveVersion and debugFirstTime
        /// stay unchanged.
        /// </summary>
        private async Task persistAfectedEntities()
        {
            // The full results, not the distinct sequences, feed the Any checks below, so entries
            // with different statuses on the same ID can cancel each other.
            var configurationsToSave = GetTrackerToSave(AfectedConfigurationsTracker);
            var exPluginsToSave = GetTrackerToSave(AfectedExecutionPluginsTracker);
            var contentToSave = GetTrackerToSave(AfectedContentsTracker);
            var cellsToSave = GetTrackerToSave(AfectedCellsTracker);
            var containersToSave = GetTrackerToSave(AfectedCellContainerTracker);


            // Distinct is deferred, so each sequence is evaluated only when its foreach starts,
            // and duplicates are removed according to the equality of the entry type.
            var distinctConfigurations = configurationsToSave.Distinct();
            var distinctEx = exPluginsToSave.Distinct();
            var distinctCo = contentToSave.Distinct();
            var distinctCe = cellsToSave.Distinct();
            var distinctCC = containersToSave.Distinct();



            // debugFirstTime is set to false at the end of every completed save, so this branch is
            // taken on each save after the first.
            if (!debugFirstTime)
            {
                exPluginsToSave.Reverse();
            }


            foreach (var configuration in distinctConfigurations)
            {
                // The Plugin reference is cleared on every configuration entry before its status
                // is checked, including entries that end up with no write.
                configuration.Data.Plugin = null;
                if (configuration.Status == EntityEditingStatus.Created
                && !configurationsToSave.Any(ex => ex.Data.ID == configuration.Data.ID && ex.Status == EntityEditingStatus.Deleted))
                {
                    await unitOfWork.ConfigurationRepository.InsertAsync(configuration.Data);
                }
                if (configuration.Status == EntityEditingStatus.Modified
                    && !configurationsToSave.Any(ex => ex.Data.ID == configuration.Data.ID && (ex.Status == EntityEditingStatus.Deleted || ex.Status == EntityEditingStatus.Created)))
                {

                    await unitOfWork.ConfigurationRepository.EditAsync(configuration.Data);
                }
                if (configuration.Status == EntityEditingStatus.Deleted
                && !configurationsToSave.Any(ex => ex.Data.ID == configuration.Data.ID && ex.Status == EntityEditingStatus.Created))
                {
                    await unitOfWork.ConfigurationRepository.DeleteAsync(configuration.Data);
                }
            }

            foreach (var executionPlugin in distinctEx)
            {

                // Cell and Grid are detached from every plugin entry before the status checks,
                // whatever its status.
                executionPlugin.Data.Cell = null;
                executionPlugin.Data.Grid = null;


                if (executionPlugin.Status == EntityEditingStatus.Created
                    && !exPluginsToSave.Any(ex => ex.Data.ID == executionPlugin.Data.ID && ex.Status == EntityEditingStatus.Deleted))
                {
                    await unitOfWork.ExecutionPluginRepository.InsertAsync(executionPlugin.Data);
                }
                if (executionPlugin.Status == EntityEditingStatus.Modified
                    && !exPluginsToSave.Any(ex => ex.Data.ID == executionPlugin.Data.ID && (ex.Status == EntityEditingStatus.Deleted || ex.Status == EntityEditingStatus.Created)))
                {

                    await unitOfWork.ExecutionPluginRepository.EditAsync(executionPlugin.Data);
                }
                if (executionPlugin.Status == EntityEditingStatus.Deleted
                && !exPluginsToSave.Any(ex => ex.Data.ID == executionPlugin.Data.ID && ex.Status == EntityEditingStatus.Created))
                {
                    // Before a plugin is deleted, every configuration the service returns for its
                    // ID is deleted first. This is separate from the configuration loop above,
                    // which has already finished.
                    foreach (var conf in await configurationService.GetConfigurationsByExecutionPluginIdAsync(executionPlugin.Data.ID))
                    {
                        await unitOfWork.ConfigurationRepository.DeleteAsync(conf);
                    }

                    await unitOfWork.ExecutionPluginRepository.DeleteAsync(executionPlugin.Data);
                }
            }
            foreach (var content in distinctCo)
            {
                // The Cell reference is detached from every content entry before its status is
                // checked.
                content.Data.Cell = null;
                if (content.Status == EntityEditingStatus.Created
                    && !contentToSave.Any(ex => ex.Data.ID == content.Data.ID && ex.Status == EntityEditingStatus.Deleted))
                {
                    await unitOfWork.ContentRepository.InsertAsync(content.Data);
                }
                if (content.Status == EntityEditingStatus.Modified
                    && !contentToSave.Any(ex => ex.Data.ID == content.Data.ID && (ex.Status == EntityEditingStatus.Deleted || ex.Status == EntityEditingStatus.Created)))
                {
                    await unitOfWork.ContentRepository.EditAsync(content.Data);
                }
                if (content.Status == EntityEditingStatus.Deleted
                && !contentToSave.Any(ex => ex.Data.ID == content.Data.ID && ex.Status == EntityEditingStatus.Created))
                {
                    await unitOfWork.ContentRepository.DeleteAsync(content.Data);
                }
            }
            foreach (var cell in distinctCe)
            {
                // The CellContainer reference is detached from every cell entry before its status
                // is checked.
                cell.Data.CellContainer = null;
                if (cell.Status == EntityEditingStatus.Created
                && !cellsToSave.Any(ex => ex.Data.ID == cell.Data.ID && ex.Status == EntityEditingStatus.Deleted))
                {
                    await unitOfWork.CellRepository.InsertAsync(cell.Data);
                }
                if (cell.Status == EntityEditingStatus.Modified
                    && !cellsToSave.Any(ex => ex.Data.ID == cell.Data.ID && (ex.Status == EntityEditingStatus.Deleted || ex.Status == EntityEditingStatus.Created)))
                {
                    await unitOfWork.CellRepository.EditAsync(cell.Data);
                }
                if (cell.Status == EntityEditingStatus.Deleted
                && !cellsToSave.Any(ex => ex.Data.ID == cell.Data.ID && ex.Status == EntityEditingStatus.Created))
                {
                    await unitOfWork.CellRepository.DeleteAsync(cell.Data);
                }
            }
            // Containers are written last, and unlike the other kinds, no reference on them is
            // cleared first.
            foreach (var container in distinctCC)
            {

                if (container.Status == EntityEditingStatus.Created
                   && !containersToSave.Any(ex => ex.Data.ID == container.Data.ID && ex.Status == EntityEditingStatus.Deleted))
                {
                    await unitOfWork.CellContainerRepository.InsertAsync(container.Data);
                }
                if (container.Status == EntityEditingStatus.Modified
                    && !containersToSave.Any(ex => ex.Data.ID == container.Data.ID && (ex.Status == EntityEditingStatus.Deleted || ex.Status == EntityEditingStatus.Created)))
                {
                    await unitOfWork.CellContainerRepository.EditAsync(container.Data);
                }
                if (container.Status == EntityEditingStatus.Deleted
                && !containersToSave.Any(ex => ex.Data.ID == container.Data.ID && ex.Status == EntityEditingStatus.Created))
                {
                    await unitOfWork.CellContainerRepository.DeleteAsync(container.Data);
                }
            }
            // SaveVersion rises by one only when every write above has completed.
            SaveVersion++;
            debugFirstTime = false;
        }

        /// <summary>
        /// Resets the editor when the view goes away: it deletes leftover images, clears the
        /// current state, empties the trackers, drops the undo history and resets the flags. Unlike
        /// Dispose, it detaches no event handler and keeps the descriptor and selection
        /// collections.
        /// </summary>
        public async Task HandleDisappearing()
        {
            await clearCurrentState();
            clearTrackers();
            undoRedoManager?.ClearHistory();
            resetFlags();
        }

        /// <summary>
        /// Full teardown. clearCurrentState runs first, while selections and descriptors still
        /// exist. Then descriptors are disposed, handlers are detached from the selection
        /// collections, plugin management and the custom grid, and the shared reset steps run
        /// before the base class's Dispose.
        /// </summary>
        public override async Task Dispose()
        {
            await clearCurrentState();
            foreach (var descriptor in CellContainerDescriptors)
            {

                descriptor.Dispose();
            }
            CellContainerDescriptors = null;

            CellDescriptors = null;

            // Assigning null removes every WorkingGridChanged subscriber at once, so later
            // WorkingGrid changes notify no one.
            this.WorkingGridChanged = null;

            // Only a CellDesignProvider has its PropertyChanged handler removed and the property
            // nulled; a provider of another type is left in place.
            if (CurrentCellDesignProvider is CellDesignProvider)
            {
                (CurrentCellDesignProvider as CellDesignProvider).PropertyChanged -= CellDesignProvider_PropertyChanged;
                CurrentCellDesignProvider = null;
            }
            if (SelectedGridPositions != null)
            {

                SelectedGridPositions.CollectionChanged -= SelectedGridPositions_CollectionChanged;
                SelectedGridPositions = null;
            }
            if (SelectedEmptyGridPositions != null)
            {

                SelectedEmptyGridPositions.CollectionChanged -= SelectedEmptyGridPositions_CollectionChanged;
                SelectedEmptyGridPositions = null;
            }
            if (SelectedCellContainerDescriptors != null)
            {

                // Clear runs while the handler is still attached, so
                // SelectedCellContainerDescriptors_CollectionChanged receives this final change
                // before it is removed.
                SelectedCellContainerDescriptors.Clear();
                SelectedCellContainerDescriptors.CollectionChanged -= SelectedCellContainerDescriptors_CollectionChanged;
                SelectedCellContainerDescriptors = null;
            }
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell -= ExecutionPluginCreatedForSelectedCell;
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedGrid -= ExecutionPluginCreatedForSelectedGrid;
            CustomGrid.GridElementsChanged -= CustomGrid_GridElementsChanged;
            CustomGrid.CurrentCustomGrid.itemDeletingByReplacing -= CurrentCustomGrid_itemDeletingByReplacing;
            CustomGrid.CurrentCustomGrid.RowsColumnsChanged -= CurrentCustomGrid_RowsColumnsChanged;
            CustomGrid.CurrentCustomGrid.PreSaveUndoRedoEvent -= CurrentCustomGrid_PreSaveUndoRedoEvent;
            CustomGrid.CurrentCustomGrid.SaveUndoRedoEvent -= CurrentCustomGrid_SaveUndoRedoEvent;

            clearTrackers();
            undoRedoManager?.ClearHistory();
            resetFlags();
            await base.Dispose();
        }

        /// <summary>
        /// deleteUselessImages runs before the current-state service drops its references. The five
        /// current items are then set to null one at a time, from cell container down to
        /// configuration.
        /// </summary>
        private async Task clearCurrentState()
        {
            await deleteUselessImages();

            await currentStateService.SetCurrentCellContainer(null);
            await currentStateService.SetCurrentCell(null);
            await currentStateService.SetCurrentContent(null);
            await currentStateService.SetCurrentExecutionPlugin(null);
            await currentStateService.SetCurrentConfiguration(null);
        }

        /// <summary>
        /// Each tracker is cleared through a null-conditional call, so a tracker that was never
        /// assigned is skipped rather than throwing; assigned lists stay allocated and are left
        /// empty.
        /// </summary>
        private void clearTrackers()
        {
            AfectedCellContainerTracker?.Clear();
            AfectedCellsTracker?.Clear();
            AfectedContentsTracker?.Clear();
            AfectedConfigurationsTracker?.Clear();
            AfectedExecutionPluginsTracker?.Clear();
            AfectedCellDescriptorTracker?.Clear();
            AfectedCellContainerDescriptorTracker?.Clear();
            AfectedColumnsRowsTracker?.Clear();
            AfectedGridPropertiesTracker?.Clear();
        }

        /// <summary>
        /// Leaves nothing pending after a reset: no selected container descriptor, no
        /// unsaved-changes flag and no snapshot. CanUndo and CanRedo are set false to match the
        /// cleared history.
        /// </summary>
        private void resetFlags()
        {
            SelectedCellContainerDescriptor = null;
            UnsavedChangesPresent = false;
            ToSaveOnDisposeSnapshot = null;
            CanUndo = false;
            CanRedo = false;
        }

        #endregion
        /// <summary>
        /// Change trackers. Each entry pairs an entity with an EntityEditingStatus, and one ID may
        /// appear several times with different statuses, which persistAfectedEntities resolves. The
        /// save routine reads only these five; clearTrackers empties all nine.
        /// </summary>
        public List<EntityAction<CellContainer>> AfectedCellContainerTracker { get; set; }
        public List<EntityAction<Cell>> AfectedCellsTracker { get; set; }
        public List<EntityAction<Content>> AfectedContentsTracker { get; set; }
        public List<EntityAction<Configuration>> AfectedConfigurationsTracker { get; set; }
        public List<EntityAction<ExecutionPlugin>> AfectedExecutionPluginsTracker { get; set; }

        /// <summary>
        /// Descriptor, row/column and grid-property trackers; in this file they are only cleared,
        /// never read.
        /// </summary>
        public List<EntityAction<CellDescriptor>> AfectedCellDescriptorTracker { get; set; }
        public List<EntityAction<CellContainerDescriptor>> AfectedCellContainerDescriptorTracker { get; set; }
        public List<EntityAction<ColumnsRowsChange>> AfectedColumnsRowsTracker { get; set; }
        public List<EntityAction<string>> AfectedGridPropertiesTracker { get; set; }


        #region fields
        private ObservableCollection<CellContainer> containersToCopy;

        private ObservableCollection<CellStyle> userCellStyles;
        private ObservableCollection<ExecutionPlugin> gridExecutionPlugins;

        private ObservableCollection<Cell> cells;
        private ObservableCollection<CellContainer> cellContainers;
        /// <summary>
        /// Defaults: 3 x 3, left position, zoom "100". These are copied to
        /// WorkingGrid only when a setter runs.
        /// </summary>
        private int rowsCount = 3;
        private int columnsCount = 3;

        private CellStyle selectedCellStyle;
        private GridPosition selectedGridPosition = GridPosition.Left;
        /// <summary>
        /// Zoom is held as text rather than a number and is copied to the grid unchanged.
        /// </summary>
        private string selectedGridZoomPercentage = "100";
        private StructureSet selectedStructureSet;
        private Grid workingGrid;
        private CellContainer selectedCellContainer;
        #endregion
        #region properties
        public ObservableCollection<CellContainer> ContainersToCopy
        {
            get
            {
                return containersToCopy;
            }
            set
            {
                SetProperty(ref containersToCopy, value);
            }
        }
        public ObservableCollection<CellStyle> UserCellStyles
        {
            get
            {
                return userCellStyles;
            }
            set
            {
                SetProperty(ref userCellStyles, value);
            }
        }
        public CellStyle SelectedCellStyle
        {
            get
            {
                return selectedCellStyle;
            }
            set
            {
                SetProperty(ref selectedCellStyle, value);

            }
        }

        public ObservableCollection<ExecutionPlugin> GridExecutionPlugins
        {
            get
            {
                return gridExecutionPlugins;
            }
            set
            {
                SetProperty(ref gridExecutionPlugins, value);
            }
        }
        public ObservableCollection<Cell> Cells
        {
            get
            {
                return cells;
            }
            set
            {
                SetProperty(ref cells, value);
            }
        }
        public ObservableCollection<CellContainer> CellContainers
        {
            get
            {
                return cellContainers;
            }
            set
            {
                SetProperty(ref cellContainers, value);
            }
        }

        /// <summary>
        /// The callback writes the new count to WorkingGrid.Rows only when a working grid exists;
        /// otherwise only the field changes.
        /// </summary>
        public int RowsCount
        {
            get
            {
                return rowsCount;

            }

            set
            {
                SetProperty(ref rowsCount, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null)
                    {
                        this.WorkingGrid.Rows = value;
                    }
                });
            }

        }
        /// <summary>
        /// The callback writes the new count to WorkingGrid.Columns only when a working grid
        /// exists; otherwise only the field changes.
        /// </summary>
        public int ColumnsCount
        {
            get
            {
                return columnsCount;

            }

            set
            {
                SetProperty(ref columnsCount, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null)
                    {
                        this.WorkingGrid.Columns = value;
                    }
                });
            }

        }
        /// <summary>
        /// The grid stores spacing as text, the enum member's name produced by ToString, not as the
        /// enum value itself.
        /// </summary>
        public GridSpacingEnum SelectedCellSpacing
        {
            get
            {
                return selectedCellSpacing;

            }

            set
            {
                SetProperty(ref selectedCellSpacing, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null)
                    {
                        this.WorkingGrid.SpacingType = value.ToString();
                    }
                });
            }

        }

        /// <summary>
        /// The callback copies the type to WorkingGrid only when a working grid exists; otherwise
        /// only the field changes.
        /// </summary>
        public GridType SelectedGridType
        {
            get
            {
                return selectedGridType;

            }

            set
            {
                SetProperty(ref selectedGridType, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null)
                    {
                        this.WorkingGrid.GridType = value;
                    }
                });
            }

        }
        /// <summary>
        /// The callback copies the position to WorkingGrid only when a working grid exists;
        /// otherwise only the field changes.
        /// </summary>
        public GridPosition SelectedGridPosition
        {
            get
            {
                return selectedGridPosition;

            }

            set
            {
                SetProperty(ref selectedGridPosition, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null)
                    {
                        this.WorkingGrid.GridPosition = value;

                    }
                });
            }

        }
        /// <summary>
        /// A null value still updates the field, but the grid keeps its previous zoom because the
        /// callback skips the copy.
        /// </summary>
        public string SelectedGridZoomPercentage
        {
            get
            {
                return selectedGridZoomPercentage;
            }
            set
            {
                SetProperty(ref selectedGridZoomPercentage, value, onChanged: () =>
                {
                    if (this.WorkingGrid != null && value != null)
                    {
                        this.WorkingGrid.GridZoomPercentage = value;
                    }
                });
            }
        }

        /// <summary>
        /// Every mode change refreshes three pieces of state in order: the editor panel, the
        /// add-container flag (called with null) and the cell folder panel.
        /// </summary>
        public SelectionMode CurrentSelectionMode
        {
            get
            {
                return currentSelectionMode;
            }
            set
            {
                SetProperty(ref currentSelectionMode, value, onChanged: () =>
                {
                    refreshIsEditorPanelEnabled();
                    refreshCanAddCellContainersFlag(null);
                    refreshIsCellFolderPanelEnabled();
                });
            }
        }
        public StructureSet SelectedStructureSet
        {
            get
            {
                return selectedStructureSet;
            }
            set
            {
                SetProperty(ref selectedStructureSet, value, onChanged: () =>
                {
                });
            }
        }

        /// <summary>
        /// Moves the Grid_PropertyChanged subscription from the old grid to the new one and raises
        /// WorkingGridChanged in between. WorkingGridChanged subscribers therefore run after the
        /// old grid stops reporting but before the new grid starts.
        /// </summary>
        public Grid WorkingGrid
        {
            get
            {
                return workingGrid;
            }
            set
            {
                // The old grid is captured before SetProperty because by the time the callback
                // runs the field already holds the new value.
                var oldValue = workingGrid;
                SetProperty(ref workingGrid, value, onChanged: () =>
                {
                    if (oldValue != null)
                    {
                        oldValue.CustomPropertyChanged -= Grid_PropertyChanged;
                    }
                    this.WorkingGridChanged?.Invoke(this, new PropertyValueChangedEventArgs<object>(oldValue, value));
                    if (value != null)
                    {
                        this.workingGrid.CustomPropertyChanged += Grid_PropertyChanged;
                    }
                });
            }
        }

        /// <summary>
        /// Keeps the selected cell in step with the selected container. A null container also
        /// clears SelectedCell and stops there.
        /// </summary>
        public CellContainer SelectedCellContainer
        {
            get
            {
                return selectedCellContainer;
            }
            set
            {
                SetProperty(ref selectedCellContainer, value, onChanged: () =>
                {
                    // This call is not awaited, so the rest of the callback runs without waiting
                    // for the current-state service.
                    currentStateService.SetCurrentCellContainer(value);
                    if (value is null)
                    {
                        SelectedCell = null;
                        return;
                    }
                    // Picks the cell whose ID matches DisplayedCellID. For example, with cells 4
                    // and 9 and DisplayedCellID 9, cell 9 is chosen. If nothing matches,
                    // FirstOrDefault yields null and updateSelectedCell receives null.
                    var cell = value.Cells.FirstOrDefault(cell => cell.ID == value.DisplayedCellID);
                    updateSelectedCell(cell);
                });
            }
        }
        #endregion
    }
}
