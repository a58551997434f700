/*
 * Copies and deletes grid editor entities and resolves jump targets. Deleting a cell removes it
 * from the editor's collections and its container. It also records the removed contents, plugin
 * configurations, plugins, cell and descriptor in the matching tracker lists, each stamped with
 * SaveVersion, between PreSaveUndoRedo and SaveUndoRedo. Selecting containers rebuilds
 * ContainersToCopy and refreshes the paste flag. A cell style is deleted only after a confirmation
 * popup returns true, and the deletion is then committed through the unit of work.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Popup;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {

        /// <summary>
        /// Static, so it is shared by every instance; each EntityAction created in this file
        /// carries its current value.
        /// </summary>
        public static uint SaveVersion = 0;

        private static bool debugFirstTime = true;

        /// <summary>
        /// Holds a plugin's index and the plugin count at the moment it is tracked. For example,
        /// the last of three plugins is recorded as (2, 3).
        /// </summary>
        public class ExecutionPluginPosition
        {
            public int positionInListOfPlugins;
            public int totalNumberOfPlugins;

            public ExecutionPluginPosition(int positionInListOfPlugins, int totalNumberOfPlugins)
            {
                this.positionInListOfPlugins = positionInListOfPlugins;
                this.totalNumberOfPlugins = totalNumberOfPlugins;
            }
        }



        /// <summary>
        /// Logs a Modified action for both the cell and its descriptor with the same z-index pair,
        /// so the two trackers stay in step.
        /// </summary>
        private void TrackCellChanges(CellDescriptor cellDescriptor, int prevZIndex, int newZIndex)
        {
            this.AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Modified, cellDescriptor.AssociatedCell, prevZIndex, newZIndex, SaveVersion));
            this.AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, cellDescriptor, prevZIndex, newZIndex, SaveVersion));
        }


        /// <summary>
        /// Returns null when the plugin has no configuration, its JSON does not parse, the plugin
        /// name matches neither jump kind, or a lookup finds nothing. Only a missing structure set
        /// or structure shows an alert.
        /// </summary>
        private async Task<Grid> SearchForIdJumpInSelectedStructure(ExecutionPlugin? exPlugin)
        {
            Configuration? configuration = exPlugin?.Configurations?.FirstOrDefault();

            if (configuration is null)
                return null;

            if (!JsonHelper.TryDeserialize(configuration.Value, out JumpConfiguration jumpConf))
                return null;

            // Resolved from the application's Autofac container on every call.
            var gridRepository = App.Container.Resolve<IGenericRepository<Grid>>();
            var structureRepository = App.Container.Resolve<IGenericRepository<Structure>>();
            var structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();

            // For a grid jump, the first target id is used directly as the grid id.
            if (jumpConf!.PluginWorkItemData.Name == "JumpToGrid")
                return await gridRepository.GetByIdAsync(jumpConf.JumpInfo.TargetIdsList.Values.FirstOrDefault());

            if (jumpConf!.PluginWorkItemData.Name == "JumpToStructure")
            {
                // For a structure jump, the first target id is a structure set id, and the first
                // structure whose parent is that set is used.
                var structureSetID = jumpConf.JumpInfo.TargetIdsList.Values.FirstOrDefault();

                var structureSet = await structureSetRepository.GetByIdAsync(structureSetID);
                if (structureSet == null)
                {
                    await MainPage.DisplayAlert("Error", "Structure Set not found", "Ok");
                    return null;
                }

                    Structure? structure = (await structureRepository!.SearchAsync(s => s.ParentStructureSetId == structureSetID)).FirstOrDefault();
                if (structure is null)
                {
                    await MainPage.DisplayAlert("Error", "Structure not found", "Ok");
                    return null;
                }
                
                var grids = await gridService.GetListByStructureIdAsync(structure.ID);
                
                if (grids.Any())
                    return grids.FirstOrDefault(gr => gr.IsStartingGrid) ?? grids.First();
            }
               
            return null;
        }


        /// <summary>
        /// Expects obj to be a sequence of CellContainerDescriptor. An exception ends the method
        /// silently and keeps whatever containers were added before it.
        /// </summary>
        public async Task AddOrRemoveContainerElement(object obj)
        {
            try
            {
                // Cleared first so the list holds only the current selection, not earlier ones.
                this.ContainersToCopy!.Clear();

                foreach (CellContainerDescriptor element in (obj as IEnumerable<object>)!)
                {
                    var cont = element.AssociatedCellContainer;
                    if(cont != null)
                        this.ContainersToCopy!.Add(cont);
                }

                // Paste availability is recomputed only after the list is rebuilt.
                refreshCanPasteFlag();

                SwitchToSingleSelectionMode();

            
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Does nothing unless arg is a Cell. Any exception shows an error alert.
        /// </summary>
        public async Task DeleteCellDescriptor(object arg)
        {
            try
            {
                if (arg is Cell cellToDelete)
                {
                    // The undo snapshot is taken before any collection changes, so undo can
                    // restore the cell.
                    PreSaveUndoRedo();
                    this.Cells!.Remove(cellToDelete);

                    foreach (Content ctnt in cellToDelete.Contents)
                    {
                        AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Deleted, ctnt, SaveVersion));
                        // Non-symbol TextImage source images are queued in
                        // sourceImagesPathToRemove.
                        if (ctnt.ContentType.Contains("TextImage"))
                        {
                            if (JsonHelper.TryDeserialize(ctnt.Value, out Shared.ViewModels.TextImageConf txtImage)
                                && !string.IsNullOrEmpty(txtImage.SourceImagePath) && !txtImage.IsSymbolImage)
                            {
                                this.sourceImagesPathToRemove.Add(txtImage.SourceImagePath);
                            }
                        }
                    }
                    // Walks backwards, so each IndexOf position matches i. With plugins A, B and
                    // C, they are recorded as C (2,3), B (1,3), A (0,3).
                    for (var i = cellToDelete.ExecutionPlugins.Count - 1; i >= 0; i--)
                    {
                        var exPlugin = cellToDelete.ExecutionPlugins[i];
                        // Only the first configuration is tracked. A plugin without configurations
                        // adds an action whose entity is null.
                        AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, exPlugin.Configurations.FirstOrDefault(), SaveVersion));
                        ExecutionPluginPosition positions = new ExecutionPluginPosition(cellToDelete.ExecutionPlugins.IndexOf(exPlugin), cellToDelete.ExecutionPlugins.Count);
                        AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted, exPlugin, positions, positions, SaveVersion));
                    }

                    this.AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Deleted, cellToDelete, SaveVersion));

                    var cellDescriptorToDelete = this.CellDescriptors?.FirstOrDefault(element => element.AssociatedCell?.ID == cellToDelete.ID);

                    if (cellDescriptorToDelete is not null)
                    {
                        this.CellDescriptors.Remove(cellDescriptorToDelete);

                        // Uses the selected container when its ID matches the cell's
                        // CellContainer_ID. Otherwise, including when nothing is selected, it
                        // searches all container descriptors.
                        CellContainerDescriptor? container = this.SelectedCellContainerDescriptor;
                        if (this.SelectedCellContainerDescriptor?.AssociatedCellContainer.ID != cellToDelete.CellContainer_ID)
                        {
                            container = this.CellContainerDescriptors.FirstOrDefault(element => element.AssociatedCellContainer?.ID == cellToDelete.CellContainer_ID);
                        }

                        if (container is not null)
                        {
                            if (container.AssociatedCellContainer is not null)
                            {
                                container.AssociatedCellContainer.Cells.Remove(cellToDelete);
                            }
                            container.RemoveCellDescriptor(cellDescriptorToDelete);
                            this.AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Deleted, cellDescriptorToDelete, SaveVersion));
                            // Selection moves to whatever descriptor the container now displays.
                            this.SelectedCellDescriptor = container.DisplayedCellDescriptor;
                        }
                    }

                    SaveUndoRedo();
                }

            }
            catch (Exception)
            {
                await MainPage.DisplayAlert("Error", "The cell could not be deleted", "Ok");
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and every exception is caught here.
        /// </summary>
        public async void DeleteCellStyle(object arg)
        {
            try
            {
                if (arg is CellStyle cellStye)
                {
          

                    var popup = new DeleteEntityPopup();

                    var result = await this.navigationService.ShowPopupAsync(popup);

                    // Only an explicit true result deletes. A null or false popup result leaves
                    // the style untouched.
                    if(result is bool && (bool)result) { 

                        // Removed from the user list before the repository delete, then committed
                        // by CompleteAsync.
                        this.UserCellStyles?.Remove(cellStye);

                        await this.styleService!.DeleteAsync(cellStye.ID);

                        await this.unitOfWork!.CompleteAsync();
                    }

                }
            }
            catch (Exception)
            {
            }
        }
    }

}
