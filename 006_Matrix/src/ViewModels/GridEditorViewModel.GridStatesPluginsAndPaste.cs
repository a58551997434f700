/*
 * Part of the grid editor view model. It replays recorded grid-property and configuration edits
 * when moving between undo snapshots, collects the live and tracked cells, containers and
 * descriptors, and opens the plugin management and background image popups. It also follows a jump
 * plugin to its target grid and deletes execution plugins while recording each step for undo. For
 * pasting, copied containers are filtered, given positions relative to the first one, cloned into
 * an in-memory set, imported, and then added to the working grid. Edits that change data are
 * bracketed by PreSaveUndoRedo and SaveUndoRedo, so every tracker entry added in between shares
 * one SaveVersion.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.PcControl;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Newtonsoft.Json;
using SkiaSharp;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using Grid = Matrix.Shared.Models.Grid;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;
using Point = SkiaSharp.SKPoint;
using Matrix.Services;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        /// <summary>
        /// Grid that FollowJump navigates to; while it is null FollowJump returns at once, and
        /// FollowJump sets it back to null after a completed navigation.
        /// </summary>
        public Grid FollowJumpGrid { get => followJumpGrid; set => SetProperty(ref followJumpGrid, value); }

        /// <summary>
        /// Applies one recorded grid-property change; source.Data holds the property name, and
        /// usePrev picks PrevData for undo or NewData for redo. Names that match no branch are
        /// ignored.
        /// </summary>
        private void LoadState_ModifyGridProperties(EntityAction<string> source, bool usePrev)
        {
            string entityProperty = source.Data;
            object value = usePrev ? source.PrevData : source.NewData;
            if (entityProperty == "EntityBackgroundColor" || entityProperty == "EntityBackgroundImage")
            {
                // Background color and image are written by reflection straight onto workingGrid;
                // if the grid type has no public property with that name, the value is dropped
                // without error.
                PropertyInfo propertyInfo = workingGrid.GetType().GetProperty(entityProperty);
                if (propertyInfo != null)
                    propertyInfo.SetValue(workingGrid, value);
            }
            else if (entityProperty == "GridType")
            {
                // The other properties go through the Selected* setters instead, so whatever logic
                // those setters run happens on replay too.
                SelectedGridType = (GridType)value;
            }
            
            else if (entityProperty == "SpacingType")
            {
                // Spacing is stored as the enum member's name and parsed back using the runtime
                // type of the current SelectedCellSpacing; a name that is not a member of that
                // enum makes Enum.Parse throw.
                SelectedCellSpacing = (GridSpacingEnum)Enum.Parse(SelectedCellSpacing.GetType(), (string)value);
            }
            else if (entityProperty == "GridPosition")
            {
                SelectedGridPosition = (Matrix.Shared.Enums.GridPosition)value;
            }
            else if (entityProperty == "GridZoomPercentage")
            {
                // Zoom is kept as a string in the tracker, not as a number.
                SelectedGridZoomPercentage = (string)value;
            }
        }

        /// <summary>
        /// Moves grid properties from the current snapshot to the target by comparing their tracker
        /// indexes. A higher current index means undo: entries are walked from current down to
        /// target+1, newest first, and previous values are restored. Otherwise it is redo: entries
        /// go from current+1 up to target, oldest first, and new values are applied. Example:
        /// current 5 and target 2 undoes 5, 4, 3; current 2 and target 5 redoes 3, 4, 5. Equal
        /// indexes take the redo branch, whose loop does not run.
        /// </summary>
        private void LoadStateGridProperties(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            int currentStateIndex = currentState.GridPropertiesIndex;
            int stateToLoadIndex = stateToLoad.GridPropertiesIndex;
            bool isUndo = currentStateIndex > stateToLoadIndex;
            if (isUndo)
            {
                for (int i = currentStateIndex; i > stateToLoadIndex; i--)
                {
                    // Only Modified entries carry property values; Created, Deleted and None are
                    // skipped.
                    switch (AfectedGridPropertiesTracker[i].Status)
                    {
                        case EntityEditingStatus.Modified:
                            LoadState_ModifyGridProperties(AfectedGridPropertiesTracker[i], isUndo);
                            break;
                        case EntityEditingStatus.Created:
                        case EntityEditingStatus.Deleted:
                        case EntityEditingStatus.None:
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Ascending order matters, because a later change to the same property must
                // overwrite an earlier one.
                for (int i = currentStateIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedGridPropertiesTracker[i].Status)
                    {
                        case EntityEditingStatus.Modified:
                            LoadState_ModifyGridProperties(AfectedGridPropertiesTracker[i], isUndo);
                            break;
                        case EntityEditingStatus.Created:
                        case EntityEditingStatus.Deleted:
                        case EntityEditingStatus.None:
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Same index walk as LoadStateGridProperties, applied to AfectedConfigurationsTracker,
        /// with ConfigurationIndex marking each snapshot's position.
        /// </summary>
        private void LoadStateConfiguration(StateSnapshot stateToLoad, StateSnapshot currentState)
        {
            int currentStateIndex = currentState.ConfigurationIndex;
            int stateToLoadIndex = stateToLoad.ConfigurationIndex;
            bool isUndo = currentStateIndex > stateToLoadIndex;

            if (isUndo)
            {
                for (int i = currentStateIndex; i > stateToLoadIndex; i--)
                {
                    switch (AfectedConfigurationsTracker[i].Status)
                    {
                        case EntityEditingStatus.Modified:
                            LoadState_ModifyConfiguration(AfectedConfigurationsTracker[i], isUndo);
                            break;
                        case EntityEditingStatus.Created:
                        case EntityEditingStatus.Deleted:
                        case EntityEditingStatus.None:
                        default:
                            break;
                    }
                }
            }
            else
            {
                for (int i = currentStateIndex + 1; i <= stateToLoadIndex; i++)
                {
                    switch (AfectedConfigurationsTracker[i].Status)
                    {
                        case EntityEditingStatus.Modified:
                            LoadState_ModifyConfiguration(AfectedConfigurationsTracker[i], isUndo);
                            break;
                        case EntityEditingStatus.Created:
                        case EntityEditingStatus.Deleted:
                        case EntityEditingStatus.None:
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// source.Data is the Configuration object itself, so replay changes its Value in place and
        /// does not replace it.
        /// </summary>
        private void LoadState_ModifyConfiguration(EntityAction<Configuration> source, bool usePrev)
        {
            Configuration targetEntity = source.Data;
            // When both PrevData and NewData are null, the value is left untouched, but the
            // selected cell plugin is still cleared below.
            if (source.PrevData != null || source.NewData != null)
            {
                object value = usePrev ? source.PrevData : source.NewData;
                targetEntity.Value = (string)value;
            }

            SelectedCellExecutionPlugin = null;
        }

        /// <summary>
        /// Returns the current descriptors plus every descriptor named in the tracker. This
        /// includes ones no longer in CellContainerDescriptors. List.Contains removes duplicates by
        /// equality, which costs a linear scan for each tracker entry.
        /// </summary>
        private List<CellContainerDescriptor> LoadState_GetAllCellContDescriptors()
        {
            List<CellContainerDescriptor> descriptors = new List<CellContainerDescriptor>(CellContainerDescriptors);
            foreach(EntityAction<CellContainerDescriptor> action in AfectedCellContainerDescriptorTracker)
            {
                if (!descriptors.Contains(action.Data))
                    descriptors.Add(action.Data);
            }

            return descriptors;
        }
        /// <summary>
        /// Same union for containers: the live CellContainers plus each container in
        /// AfectedCellContainerTracker that is not already present.
        /// </summary>
        private List<CellContainer> LoadState_GetAllCellContainers()
        {
            List<CellContainer> containers = new List<CellContainer>(CellContainers);
            foreach (EntityAction<CellContainer> action in AfectedCellContainerTracker)
            {
                if (!containers.Contains(action.Data))
                    containers.Add(action.Data);
            }

            return containers;
        }
        /// <summary>
        /// Cells come from two places: the cells of every live container, then any tracked cell
        /// that is not already in the list.
        /// </summary>
        private List<Cell> LoadState_GetAllCells()
        {
            List<Cell> cells = new List<Cell>();
            foreach(CellContainer container in CellContainers)
            {
                cells.AddRange(container.Cells);
            }
            foreach (EntityAction<Cell> action in AfectedCellsTracker)
            {
                if (!cells.Contains(action.Data))
                    cells.Add(action.Data);
            }

            return cells;
        }
        /// <summary>
        /// Opens the plugin management popup for a grid or a cell.
        /// </summary>
        private void goToPluginManagementView(object selectedEntity)
        {
            try
            {
                Cell cell = selectedEntity as Cell;
                // Only when the entity is the selected cell: its container link is refreshed and
                // its current PluginTags are stored in previousPluginTags_selectedCell before the
                // popup opens, which keeps the tags from before the edit.
                if (cell != null && cell == SelectedCell)
                {
                    SelectedCell.CellContainer = SelectedCellContainer;
                    previousPluginTags_selectedCell = SelectedCell.PluginTags;
                }

                // The popup task is not awaited, so this method returns before the popup closes.
                navigationService.ShowRGPopupAsync(new PluginManagementView(selectedEntity));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns the grid a jump plugin jumps to, or null when the plugin is not a jump to a grid
        /// or the grid is gone.
        /// </summary>
        private async Task<Grid> SelectedCellConfigurationChanged(ExecutionPlugin exPlugin)
        {
            // Only the first configuration's Value is read; a missing plugin, a missing
            // configuration or an empty value all give null here and end the lookup.
            var value = exPlugin?.Configurations?.FirstOrDefault()?.Value;
            if (string.IsNullOrEmpty(value) || exPlugin.Plugin?.Name != typeof(Shared.Plugins.Jump.JumpPlugin).FullName)
                return null;

            // The configuration JSON must deserialize to a JumpConfiguration whose JumpType is
            // ToGrid and whose TargetIdsList has a "Grid" key; that key's value is the id passed
            // to the repository.
            var config = JsonConvert.DeserializeObject<Shared.Plugins.Jump.JumpConfiguration>(value);
            if (config?.JumpInfo?.JumpType != Shared.Plugins.Jump.JumpType.ToGrid || config.JumpInfo.TargetIdsList == null
                || !config.JumpInfo.TargetIdsList.TryGetValue("Grid", out var gridID))
                return null;

            return await App.Container.Resolve<IGenericRepository<Grid>>().GetByIdAsync(gridID);
        }
        /// <summary>
        /// Resolves the jump target's owner chain, from grid to Structure through Structure_ID and
        /// then to StructureSet through ParentStructureSetId. It returns without any message if a
        /// link is missing. Only then does it switch the editor to the target grid.
        /// </summary>
        private async Task FollowJump(object arg)
        {
            if (FollowJumpGrid == null)
                return;

            IGenericRepository<Structure> structureRepository = App.Container.Resolve<IGenericRepository<Structure>>();
            IGenericRepository<StructureSet> structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();

            Structure containerStructure = await structureRepository.GetByIdAsync(FollowJumpGrid.Structure_ID);
            if (containerStructure == null)
                return;

            StructureSet containerStructureSet = await structureSetRepository.GetByIdAsync(containerStructure.ParentStructureSetId);
            if (containerStructureSet == null)
                return;

            // A grid in another user's structure set is refused: an alert is built from the
            // translated "Error", "GridNotBelong" and "Ok" strings, and the current user's name is
            // formatted into the message.
            if (containerStructureSet.User_ID != currentStateService.CurrentUser.ID) {
                TranslateConverter translateConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
                string error = translateConverter.Convert("Error", null, null, null).ToString(); ;
                string message = translateConverter.Convert("GridNotBelong", null, null, null).ToString(); ;
                string ok = translateConverter.Convert("Ok", null, null, null).ToString(); ;
                await MainPage.DisplayAlert(error, string.Format(message, currentStateService.CurrentUser.Name), ok);
                return;
            }

            // Unsaved edits on the current grid are handled before the current structure and grid
            // change.
            await ManageUnsavedDataRequest(gridEditorViewInstance);

            // The order matters: structure set and structure are set first, then the grid, then
            // the view is torn down with HandleDisappearing and rebuilt for the new current grid.
            await currentStateService.SetCurrentStructureSetAndStructure(containerStructureSet, containerStructure);
            await this.currentStateService.SetCurrentGrid(FollowJumpGrid);

            await HandleDisappearing();
            await gridEditorViewInstance.InitializeAndSetGrid(this, navigationService);
            FollowJumpGrid.Name = null;
            FollowJumpGrid.PreviewImage = null;
            FollowJumpGrid = null;
        }

        /// <summary>
        /// Records a configuration edit coming from a configuration view model as one undo step. A
        /// tuple with a null Configuration is ignored.
        /// </summary>
        private void ConfigurationVM_ConfModified(object sender, (Configuration conf, string oldValue, string newValue) configuration)
        {
            if (configuration.conf != null)
            {
                PreSaveUndoRedo();
                // When a text plugin configuration belongs to a cell, the cell is also tracked as
                // Modified under the same SaveVersion as the configuration entry below.
                if (sender is TextPluginConfigurationViewModel) {// Is dynamic Text plugin
                    if ((sender as TextPluginConfigurationViewModel).CallingEntity is Cell dynamicCell) {
                        AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Modified, dynamicCell, SaveVersion));
                        if ((sender as TextPluginConfigurationViewModel).CurrentValue.PluginWorkItemData.Name == "DynamicVerb") {                          
                            undoRedoManager.RemoveLatestSnapshot(); // only one snapshot for the SaveVersion
                        }
                    }

                }
                // Old and new values are stored with the configuration so
                // LoadState_ModifyConfiguration can later apply either one.
                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(
                            EntityEditingStatus.Modified,
                            configuration.conf,
                            configuration.oldValue,
                            configuration.newValue,
                            SaveVersion
                            ));
                SaveUndoRedo();
            }
        }

        /// <summary>
        /// Grid is checked first, then Cell; any other parent does nothing. In each branch the
        /// deletion sits between PreSaveUndoRedo and SaveUndoRedo, so it becomes one undo step, and
        /// the matching selected plugin is cleared.
        /// </summary>
        private void deleteExecutionPluginCommand(object parent)
        {
            try
            {
                Grid grid = parent as Grid;
                if (grid != null)
                {
                    PreSaveUndoRedo();
                    deleteExecutionPlugin(SelectedGridExecutionPlugin, grid);
                    SelectedGridExecutionPlugin = null;
                    SaveUndoRedo();
                    return;
                }

                Cell editedCell = parent as Cell;
                if (editedCell != null)
                {
                    PreSaveUndoRedo();
                    deleteExecutionPlugin(SelectedCellExecutionPlugin, editedCell);
                    SelectedCellExecutionPlugin = null;
                    SaveUndoRedo();
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Records the deletion and then removes the plugin from its grid or cell. The tracked
        /// position holds the plugin's index and the collection count, both taken before removal.
        /// For example, the second of three plugins gives position (1, 3), stored as both previous
        /// and new. IndexOf yields -1 if the plugin is not in the collection.
        /// </summary>
        private void deleteExecutionPlugin(ExecutionPlugin executionPlugin, object parent)
        {
            ExecutionPluginPosition position;
            if (parent is Grid parentGrid)
            {
                // Only the plugin's first configuration is tracked as deleted.
                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, executionPlugin.Configurations.FirstOrDefault(), SaveVersion));
                position = new ExecutionPluginPosition(GridExecutionPlugins.IndexOf(executionPlugin), GridExecutionPlugins.Count);
                AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(
                            EntityEditingStatus.Deleted,
                            executionPlugin,
                            position,
                            position,
                            SaveVersion
                            ));
                GridExecutionPlugins.Remove(executionPlugin);
                // The property is set to a new collection built from the remaining items, not to
                // the edited instance.
                GridExecutionPlugins = new ObservableCollection<ExecutionPlugin>(GridExecutionPlugins);
            }
            else if (parent is Cell parentCell)
            {
                Configuration configuration = executionPlugin.Configurations.FirstOrDefault();
                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, executionPlugin.Configurations.FirstOrDefault(), SaveVersion));
                position = new ExecutionPluginPosition(parentCell.ExecutionPlugins.IndexOf(executionPlugin), parentCell.ExecutionPlugins.Count);
                AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(
                            EntityEditingStatus.Deleted,
                            executionPlugin,
                            position,
                            position,
                            SaveVersion
                            ));

                // The plugin's own tags are read from the shared ConfigBase part of the
                // configuration JSON. Cell tags change only when those tags are non-empty and
                // present in the cell's PluginTags.
                string tagsToDelete = JsonConvert.DeserializeObject<ConfigBase>(configuration.Value).PluginWorkItemData.Tags;
                if (!string.IsNullOrEmpty(tagsToDelete) && parentCell.PluginTags.Contains(tagsToDelete))
                {
                    string pluginTagsPrev = parentCell.PluginTags;
                    parentCell = PluginManagementViewModel.RemoveCellPluginTags(parentCell, tagsToDelete);


                    // A configuration that deserializes as a PC-control configuration also removes
                    // the tag for its click type, written in the form
                    // -DeviceControl_SimulateClick_<type>-.
                    if (JsonHelper.TryDeserialize(configuration.Value, out PcControlConfiguration pcControlConfig))
                    {
                        string clickTypetags = $"-DeviceControl_SimulateClick_{pcControlConfig.SelectedClickType}-";
                        if (!string.IsNullOrEmpty(clickTypetags) && parentCell.PluginTags.Contains(clickTypetags))
                            parentCell = PluginManagementViewModel.RemoveCellPluginTags(parentCell, clickTypetags);
                    }

                    if (JsonHelper.TryDeserialize(configuration.Value, out TextConfiguration textConfig))
                    {
                        // Dynamic-verb tag built from the infinitive; for example, InfinitiveVerb
                        // "run" gives "-DynamicVerb_run-", and it is removed if present.
                        string infiniteVerbtags = "-DynamicVerb_" + textConfig.InfinitiveVerb + "-";
                        if (!string.IsNullOrEmpty(infiniteVerbtags) && parentCell.PluginTags.Contains(infiniteVerbtags))
                            parentCell = PluginManagementViewModel.RemoveCellPluginTags(parentCell, infiniteVerbtags);
                    }


                    // The cell change and the descriptor's PluginTags change, old and new strings,
                    // are both recorded under the current SaveVersion so undo can restore the
                    // tags.
                    AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Modified, parentCell, SaveVersion));
                    AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, SelectedCellDescriptor, pluginTagsPrev, parentCell.PluginTags, SaveVersion, "PluginTags"));//Update tags of descriptors
                }


                parentCell.ExecutionPlugins.Remove(executionPlugin);
                // The cell gets a fresh TableSource of its remaining plugins, then
                // SetCellPluginShortcutsBoolean runs on the updated cell.
                parentCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(parentCell.ExecutionPlugins);
                SetCellPluginShortcutsBoolean(parentCell);
            }
        }

        private async void openBackgroundImagePopupCommand(object entity)
        {
            try
            {
                // Opens the image chooser with the "GridBackgroundImage" key.
                await navigationService.ShowRGPopupAsync(new ChooseImagePopup("GridBackgroundImage"));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Pastes the copied containers once at each target cell. If filtering leaves nothing to
        /// paste, it returns before any change. The source grid is looked up from the first
        /// remaining container's Grid_ID.
        /// </summary>
        private async Task PasteCopiedCellsToPositions(List<CustomGridCell> selectedTargetPositions)
        {
            IEntityImportService importService = App.Container.Resolve<IEntityImportService>();
            bool isSpecialControlBeingAdded;
            List<CellContainer> excludedContainers = GetExcludedContainers(out isSpecialControlBeingAdded);
            List<CellContainer> containersToCopy = ContainersToCopy.Except(excludedContainers).ToList();
            if (!containersToCopy.Any())
                return;

            string originalGridId = containersToCopy.FirstOrDefault().Grid_ID;
            var originalGrid = await gridService.GetByIdWithoutChildrenAsync(originalGridId);

            // Loops over a copy of the targets, so the loop is not affected if the list changes
            // during the awaits.
            foreach (CustomGridCell selectedPosition in selectedTargetPositions.ToList())
            {
                List<GridPosition> gridPositions = CreateGridPositions(containersToCopy, selectedPosition.CurrentGridPosition);

                InMemoryEntitiesContainer entitiesContainer = await CreateEntitiesContainer(containersToCopy, gridPositions);

                // When the copied cells come from a grid in another structure, the working grid,
                // the current child structure and the structure set are added to the import set,
                // and the import's last flag is set to true. For a paste within the same
                // structure, that flag is false and no parent entities are added.
                if(originalGrid.Structure_ID != workingGrid.Structure_ID)
                {
                    entitiesContainer.Grids.Add(workingGrid);
                    StructureSet currentStructureSet = await structureSetService.LoadAllStructuresByStructureSetAsync(SelectedStructureSet);
                    entitiesContainer.Structures.Add(currentStructureSet.ChildStructure);
                    entitiesContainer.StructureSets.Add(SelectedStructureSet);
                    await importService.ImportCellContainersAsync(entitiesContainer, null,false,true);
                }
                else
                {
                    await importService.ImportCellContainersAsync(entitiesContainer, null, false, false);
                }

                // Positions are passed along with the imported set, in the same order as the
                // containers they were built from.
                AddContainersToGrid(entitiesContainer, gridPositions);
            }
            // Paste state is updated once, after all targets are done: the special-control flag,
            // the paste availability, the selection and the selection borders.
            IsSpecialIControlDisplayed = isSpecialControlBeingAdded;
            refreshCanPasteFlag();
            SelectedCellContainerDescriptor = null;
            CustomGrid.CurrentCustomGrid.ClearSelectionBorders();
        }

        /// <summary>
        /// Decides which copied containers to skip. Empty containers are always skipped. A
        /// container with cells but no special content is always kept. A container with special
        /// content sets isSpecialControlBeingAdded to true, because the assignment inside the
        /// condition is always true, and is skipped only if a special control is already displayed.
        /// Example: with none displayed, a special container is kept and the flag comes back true.
        /// </summary>
        private List<CellContainer> GetExcludedContainers(out bool isSpecialControlBeingAdded)
        {
            var excludedContainers = new List<CellContainer>();
            isSpecialControlBeingAdded = false;
            foreach (CellContainer container in ContainersToCopy)
            {
                if(container.Cells.Any())
                {
                    if (!CheckForSpecialContentType(container))
                        continue;
                    if (!(isSpecialControlBeingAdded = true) || !IsSpecialIControlDisplayed)
                        continue;
                }

                excludedContainers.Add(container);
            }

            return excludedContainers;
        }

        /// <summary>
        /// Places the first container, the pivot, exactly on the target, and shifts every other
        /// container by the same offset. For example, pivot at column 2, row 3, another container
        /// at column 4, row 5, and target column 0, row 1 give an offset of -2, -2, so that
        /// container lands at column 2, row 3. Spans are copied unchanged. The result has the same
        /// order as containersToCopy.
        /// </summary>
        private List<GridPosition> CreateGridPositions(List<CellContainer> containersToCopy, GridPosition targetPosition)
        {
            CellContainer pivot = containersToCopy.First();
            List<GridPosition> gridPositions = new List<GridPosition>
            {
                new GridPosition(targetPosition.Column, targetPosition.Row, pivot.ColumnSpan, pivot.RowSpan, pivot.ZIndex)
            };
            // Positions can fall outside the grid; CreateEntitiesContainer detects and skips
            // those.
            gridPositions.AddRange(containersToCopy.Skip(1).Select(container => new GridPosition(
                container.Column + targetPosition.Column - pivot.Column,
                container.Row + targetPosition.Row - pivot.Row,
                container.ColumnSpan,
                container.RowSpan,
                container.GridPositionIndex)));

            return gridPositions;
        }

        /// <summary>
        /// Builds the set of entities to import from the positions, pairing them with containers by
        /// index. Containers already at a target are deleted first. Targets out of the grid are
        /// skipped, so the set can hold fewer containers than there are positions.
        /// </summary>
        private async Task<InMemoryEntitiesContainer> CreateEntitiesContainer(List<CellContainer> containersToCopy, List<GridPosition> gridPositions)
        {
            InMemoryEntitiesContainer entitiesContainer = new InMemoryEntitiesContainer();
            for (int i = 0; i < gridPositions.Count; i++)
            {
                GridPosition targetPosition = gridPositions[i];
                AvaiabilityStatus cellStatus = isGridPositionAvaiable(targetPosition);
                if (cellStatus == AvaiabilityStatus.OccupiedByCell)
                    await DeleteAllCellContainersInGridPosition(targetPosition);

                // Selection is cleared for each position, even one that is skipped next.
                SelectedCellContainerDescriptor = null;
                SelectedCellContainerDescriptors?.Clear();

                if (cellStatus == AvaiabilityStatus.OutOfGrid)
                    continue;

                // Container, cells, contents, plugins and configurations are each cloned by
                // serialization into their own lists of the import set.
                CellContainer clonedContainer = this.cloneBySerialization(containersToCopy[i]);
                entitiesContainer.CellContainers.Add(clonedContainer);
                entitiesContainer.Cells.AddRange(this.cloneBySerialization(containersToCopy[i].Cells));
                foreach (Cell cell in containersToCopy[i].Cells)
                {
                    entitiesContainer.Contents.AddRange(this.cloneBySerialization(cell.Contents));
                    entitiesContainer.ExecutionPlugins.AddRange(this.cloneBySerialization(cell.ExecutionPlugins));
                    // Only each plugin's first configuration is cloned; a plugin with no
                    // configurations makes First throw.
                    foreach (ExecutionPlugin executionPlugin in cell.ExecutionPlugins)
                        entitiesContainer.Configurations.Add(this.cloneBySerialization(executionPlugin.Configurations).First());
                }
            }

            return entitiesContainer;
        }
    }
}
