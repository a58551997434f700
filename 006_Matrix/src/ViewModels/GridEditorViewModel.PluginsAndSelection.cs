/*
 * Handles the cell write-text plugin shortcut, attaches newly created execution plugins, and keeps
 * the grid editor's selection state in step. The toggle either asks the plugin management view
 * model to build a plugin for SelectedCell or removes the matching ones. Plugins created by events
 * are attached to a cell or to the grid in the same way. Every plugin change is recorded in the
 * trackers under SaveVersion, between PreSaveUndoRedo and SaveUndoRedo(false). The
 * collection-changed handlers copy the selected containers into LocalSelectedCellDescriptors, move
 * ContentPropertyChanged subscriptions as the selection changes, and recompute text-image
 * selection and the shown cell style.
 */
using Autofac;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Utility;
using Newtonsoft.Json;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        #region Plugins Shortcut Methods

        /// <summary>
        /// Toggles the write-text plugin on SelectedCell; arg is not read.
        /// HasCellWriteCellTextPlugin picks the direction: when true a new plugin is created,
        /// otherwise every plugin named "Writing_WriteCellText" on the cell is removed.
        /// </summary>
        private async void AddOrRemoveWriteCellTextPlugin(object arg)
        {
            // Paired with SaveUndoRedo(false) at the end of the method; every tracker entry added
            // below falls between the two calls.
            PreSaveUndoRedo();

            if (HasCellWriteCellTextPlugin == true)
            {


                // The category item names the text plugin type and its configuration view model by
                // full type-name strings; it is handed to the plugin manager as its selected
                // category.
                var currentPluginWorkItem = new PluginWorkItem
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };
                // The execution item picks the concrete action within that category; its Name is
                // the same string that IsCellContainingSpecificPlugin later matches to find and
                // remove the plugin.
                var currentExecutionPluginWorkItem = new PluginWorkItem
                {
                    Header = "Writing",
                    Name = "Writing_WriteCellText",
                    ImagePath = "Writing.WriteBig.png",
                    ImagePath2 = "Writing.WriteBigN.png",
                    ItemColor = "DarkOrange",
                    Description = "Writing_WriteCellText_Description",
                    ActionType = "PushText",
                };
                // Resolved from the application container on each call rather than kept in a
                // field.
                var pluginManagementVM = App.Container.Resolve<PluginManagementViewModel>();

                var cellId = SelectedCell.ID;
                var exPlugin1 = SelectedCell.ExecutionPlugins;
                // Because the method is async void, callers do not wait for it, and the tracking
                // and SaveUndoRedo below run only after this await finishes.
                var exPlugin = await CreateExecutionPluginToSelectedCell(currentPluginWorkItem, currentExecutionPluginWorkItem, pluginManagementVM);
                // Only the first configuration is tracked; it is recorded as Created next to the
                // plugin, so both share the same SaveVersion.
                var conf = exPlugin.Configurations.FirstOrDefault();
                AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, exPlugin, SaveVersion));
                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, conf, SaveVersion));
                // Wrapping the same list in a new TableSource gives the property a new reference;
                // adding to the list alone would leave the property value unchanged.
                SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(SelectedCell.ExecutionPlugins);
            }
            else
            {
                // Matching reads each plugin's first configuration, so more than one plugin can
                // match, and all of them are removed.
                var actingList = IsCellContainingSpecificPlugin(SelectedCell, "Writing_WriteCellText");
                if (actingList.Count > 0)
                {
                    // Walks the matches from last to first; each is removed from the cell's own
                    // collection while actingList stays intact.
                    for (int i = actingList.Count - 1; i >= 0; i--)
                    {
                        var exPlugin = actingList[i];
                        AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted, exPlugin, SaveVersion));
                        // First() holds here because matching already read each matched plugin's
                        // first configuration.
                        AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, exPlugin.Configurations.First(), SaveVersion));

                        SelectedCell.ExecutionPlugins.Remove(exPlugin);
                        // The property is rewrapped after each removal, so two matches cause two
                        // reassignments.
                        SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(SelectedCell.ExecutionPlugins);
                    }
                }
            }
            // Runs on both paths, including when no plugin matched and nothing was tracked.
            SaveUndoRedo(false);
            return;
        }

        /// <summary>
        /// Sets up the plugin management view model as if the user had picked this category and
        /// action for SelectedCell. The selections are set after SetPluginCategories and before
        /// SetNewExecutionPlugin, which receives the same view model as its argument and builds the
        /// plugin.
        /// </summary>
        private async Task<ExecutionPlugin> CreateExecutionPluginToSelectedCell(PluginWorkItem currentPluginWorkItem, PluginWorkItem currentExecutionPluginWorkItem, PluginManagementViewModel pluginManagementVM)
        {
            pluginManagementVM.SetPluginCategories();
            pluginManagementVM.SelectedEntity = SelectedCell;
            pluginManagementVM.SelectedCategory = currentPluginWorkItem;
            pluginManagementVM.SelectedPlugin = currentExecutionPluginWorkItem;
            var exPlugin = await pluginManagementVM.SetNewExecutionPlugin(pluginManagementVM);
            return exPlugin;
        }

        /// <summary>
        /// Returns the matching plugins rather than a boolean; callers test Count. Each plugin's
        /// first configuration Value is parsed from JSON into ConfigBase and compared by
        /// PluginWorkItemData.Name. A null parse result skips that plugin, and a cell with no
        /// plugins yields an empty list.
        /// </summary>
        private List<ExecutionPlugin> IsCellContainingSpecificPlugin(Cell cell, string pluginName)
        {
            List<ExecutionPlugin> executionPlugins = new List<ExecutionPlugin>();
            foreach (var exPlugin in cell.ExecutionPlugins)
            {
                var exPluginConfig = JsonConvert.DeserializeObject<ConfigBase>(exPlugin.Configurations.FirstOrDefault().Value);
                if (exPluginConfig != null)
                {
                    if (exPluginConfig.PluginWorkItemData.Name == pluginName)
                        executionPlugins.Add(exPlugin);
                }
            }
            return executionPlugins;
        }

        /// <summary>
        /// Sets each shortcut flag to true when at least one plugin with the matching name exists.
        /// For example, a cell with two write plugins and no read plugin ends with the write flag
        /// true and the read flag false.
        /// </summary>
        private void SetCellPluginShortcutsBoolean(Cell value)
        {

            if (IsCellContainingSpecificPlugin(value, "ReadCellText").Count > 0)
                HasCellReadCellTextPlugin = true;
            else
                HasCellReadCellTextPlugin = false;

            if (IsCellContainingSpecificPlugin(value, "Writing_WriteCellText").Count > 0)
                HasCellWriteCellTextPlugin = true;
            else
                HasCellWriteCellTextPlugin = false;
        }

        #endregion

        #region Plugin Methods

        /// <summary>
        /// Adds the ExecutionPlugin to the ExecutionPlugins collection of the cell it belongs to.
        /// </summary>
        /// <param name="sender">The instance emitting the event.</param>
        /// <param name="exPlugin">The new ExecutionPlugin to be added.</param>
        private void ExecutionPluginCreatedForSelectedCell(object sender, ExecutionPlugin exPlugin)
        {
            // The plugin and its first configuration are recorded as Created before the plugin is
            // attached to a cell.
            PreSaveUndoRedo();

            AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, exPlugin, SaveVersion));
            AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, exPlugin.Configurations.FirstOrDefault(), SaveVersion));

            // The target cell is found by the plugin's Entity_ID within SelectedCellContainer, so
            // it may be a cell other than SelectedCell in the same container.
            var cell = SelectedCellContainer.Cells.FirstOrDefault(element => element.ID == exPlugin.Entity_ID);
            // For the selected cell the property is rewrapped to give it a new reference; for any
            // other cell the plugin is only added to that cell's list.
            if (cell.ID == SelectedCell.ID)
            {
                SelectedCell.ExecutionPlugins.Add(exPlugin);
                SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(SelectedCell.ExecutionPlugins);
            }
            else
            {
                cell.ExecutionPlugins.Add(exPlugin);
            }
            // Recomputes the shortcut flags from the target cell, which may differ from
            // SelectedCell.
            SetCellPluginShortcutsBoolean(cell);
            // When the cell's PluginTags differ from the last remembered value, the cell and
            // SelectedCellDescriptor are recorded as Modified with the old and new tags. The
            // remembered value is then updated so the next creation compares against it. Both
            // branches end with SaveUndoRedo(false).
            if (previousPluginTags_selectedCell != cell.PluginTags)
            {
                AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Modified, cell, SaveVersion));
                AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, SelectedCellDescriptor, previousPluginTags_selectedCell, cell.PluginTags, SaveVersion, nameof(Cell.PluginTags)));
                previousPluginTags_selectedCell = cell.PluginTags;
                SaveUndoRedo(false);
            }
            else
            {
                SaveUndoRedo(false);
            }
        }

        /// <summary>
        /// Grid-level counterpart: the plugin goes into GridExecutionPlugins, which is then
        /// replaced with a new ObservableCollection copy so the property reference changes.
        /// </summary>
        private void ExecutionPluginCreatedForSelectedGrid(object sender, ExecutionPlugin exPlugin)
        {
            PreSaveUndoRedo();

            AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, exPlugin, SaveVersion));
            AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, exPlugin.Configurations.FirstOrDefault(), SaveVersion));

            GridExecutionPlugins.Add(exPlugin);
            GridExecutionPlugins = new ObservableCollection<ExecutionPlugin>(GridExecutionPlugins);

            SaveUndoRedo(false);
        }

        #endregion

        #region Collection Method Implementors

        private void SelectedGridPositions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the selected positions re-evaluates whether paste is possible.
            refreshCanPasteFlag();
        }

        private void SelectedEmptyGridPositions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Re-evaluates whether cell containers can be added at the current empty positions.
            refreshCanAddCellContainersFlag(SelectedEmptyGridPositions);
        }

        /// <summary>
        /// Keeps ContentPropertyChanged subscriptions and the selected text images in step with the
        /// descriptor selection, then recomputes IsTextImageSelected and the shown style. An event
        /// with neither new nor old items clears the selected text images.
        /// </summary>
        private void LocalSelectedCellDescriptors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            refreshCurrentControlConfigurationManager();

            if (e.NewItems == null && e.OldItems == null)
            {
                selectedTextImages?.Clear();
            }
            else
            {
                // Removed descriptors lose their handler first. If exactly one descriptor is left
                // and nothing was added, as when two selected become one, that remaining
                // descriptor is subscribed again.
                if (e.OldItems != null)
                {
                    // old subscription removal
                    foreach (var cc in e.OldItems)
                    {
                        if (cc is CellDescriptor oldCellDescriptor)
                            oldCellDescriptor.ContentPropertyChanged -= ContentPropertyChanged;
                    }

                    if (LocalSelectedCellDescriptors?.Count == 1)
                    {
                        if (e.NewItems == null || e.NewItems.Count == 0)
                        {
                            // new subscription
                            foreach (var cell in LocalSelectedCellDescriptors)
                            {
                                if (cell != null)
                                    cell.ContentPropertyChanged += ContentPropertyChanged;
                            }
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    // With exactly one selected, the added descriptors are subscribed. With more
                    // than one, every selected descriptor that is not among the added items is
                    // unsubscribed, and the added items are not subscribed in that branch.
                    if (LocalSelectedCellDescriptors?.Count == 1)
                    {
                        // new subscription
                        foreach (var cd in e.NewItems)
                        {
                            if (cd is CellDescriptor selectedCellDescriptor)
                                selectedCellDescriptor.ContentPropertyChanged += ContentPropertyChanged;
                        }
                    }
                    else if (LocalSelectedCellDescriptors?.Count > 1)
                    {
                        // old unsub
                        var oldCellDescriptors = LocalSelectedCellDescriptors.Except(e.NewItems.Cast<CellDescriptor>().ToList());
                        if (oldCellDescriptors != null)
                        {
                            foreach (var cell in oldCellDescriptors)
                            {
                                cell.ContentPropertyChanged -= ContentPropertyChanged;
                            }
                        }
                    }
                }

                // Passes the added and removed descriptors as lists, or null when the event
                // carries none.
                ManageSelectedTextImages(e.NewItems?.Cast<CellDescriptor>().ToList(), e.OldItems?.Cast<CellDescriptor>().ToList());
            }
            // A null selectedTextImages gives false, because a null count compared with 0 is
            // false.
            IsTextImageSelected = selectedTextImages?.Count > 0;
            setSelectedCellStyle();
        }

        /// <summary>
        /// With one descriptor, uses its cell's style; with several, uses the first one's style
        /// only when all of them share it. Otherwise, including an empty selection or a blank style
        /// id, it falls back to the first style whose IsErasable is false. For example, styles A,
        /// A, B count 2 matches out of 3 and reach the fallback.
        /// </summary>
        private void setSelectedCellStyle()
        {
            if (LocalSelectedCellDescriptors?.Count == 1)
            {
                var cellStyleId = LocalSelectedCellDescriptors[0]?.AssociatedCell?.Cell_StyleId;
                if (!String.IsNullOrWhiteSpace(cellStyleId))
                {
                    // If the id is not found among UserCellStyles, SelectedCellStyle becomes null,
                    // and the return skips the fallback.
                    SelectedCellStyle = UserCellStyles?.FirstOrDefault(element => element.ID == cellStyleId);
                    return;
                }
            }
            else if (LocalSelectedCellDescriptors?.Count > 1)
            {

                var firstCellStyleId = LocalSelectedCellDescriptors?[0].AssociatedCell?.Cell_StyleId;
                if (!String.IsNullOrWhiteSpace(firstCellStyleId))
                {
                    var sameStyleCellDescriptors = LocalSelectedCellDescriptors?.Where(element => element.AssociatedCell?.Cell_StyleId == firstCellStyleId).Count();
                    if (sameStyleCellDescriptors == LocalSelectedCellDescriptors.Count)
                    {
                        SelectedCellStyle = UserCellStyles?.FirstOrDefault(element => element.ID == firstCellStyleId);
                        return;
                    }
                }

            }

            SelectedCellStyle = UserCellStyles?.FirstOrDefault(element => element.IsErasable == false);
        }

        /// <summary>
        /// Mirrors the container selection into LocalSelectedCellDescriptors through each
        /// container's DisplayedCellDescriptor. An event with neither new nor old items
        /// unsubscribes every selected descriptor and clears the list.
        /// </summary>
        private void SelectedCellContainerDescriptors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            refreshIsItemSelectedFlag(SelectedCellContainerDescriptors);
            refreshIsCellFolderPanelEnabled();

            if (e.NewItems == null && e.OldItems == null)
            {
                foreach (var cellDes in LocalSelectedCellDescriptors ?? Enumerable.Empty<CellDescriptor>())
                    cellDes.ContentPropertyChanged -= ContentPropertyChanged;
                LocalSelectedCellDescriptors?.Clear();
            }
            else
            {
                if (e.OldItems != null)
                {
                    foreach (var cd in e.OldItems)
                    {
                        if (cd is CellContainerDescriptor selectedCellContainerDescriptor)
                        {
                            var cellDescriptor = selectedCellContainerDescriptor.DisplayedCellDescriptor;
                            if (cellDescriptor != null)
                                LocalSelectedCellDescriptors?.Remove(cellDescriptor);
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (var cd in e.NewItems)
                    {
                        if (cd is CellContainerDescriptor selectedCellContainerDescriptor)
                        {
                            var cellDescriptor = selectedCellContainerDescriptor.DisplayedCellDescriptor;
                            if (cellDescriptor != null)
                            {
                                // The list is created when the first descriptor is added.
                                if (LocalSelectedCellDescriptors == null)
                                    LocalSelectedCellDescriptors = new ObservableCollection<CellDescriptor>();

                                // Keeps at most one descriptor per container. A descriptor already
                                // selected for the same container is replaced at its index;
                                // otherwise the new one is appended.
                                var oldCellDescriptor = LocalSelectedCellDescriptors.FirstOrDefault(element => element.AssociatedCell.CellContainer_ID == selectedCellContainerDescriptor.AssociatedCellContainer.ID);
                                if (oldCellDescriptor != null)
                                {
                                    int index = LocalSelectedCellDescriptors.IndexOf(oldCellDescriptor);
                                    LocalSelectedCellDescriptors[index] = cellDescriptor;
                                }
                                else
                                {
                                    LocalSelectedCellDescriptors.Add(cellDescriptor);
                                }
                            }
                        }
                    }
                }
            }

            // With a single container selected, its loaded descriptors go to setCellDescriptors
            // only when there are two or more; otherwise null is passed. SelectedCellDescriptor is
            // then set to the container's displayed descriptor, but only when they differ.
            if (SelectedCellContainerDescriptors?.Count == 1)
            {
                var cellContainerDes = SelectedCellContainerDescriptors.FirstOrDefault() as CellContainerDescriptor;
                if (cellContainerDes != null)
                {
                    if (cellContainerDes.LoadedCellDescriptors?.Count > 1)
                        setCellDescriptors(cellContainerDes.LoadedCellDescriptors);
                    else
                        setCellDescriptors((IEnumerable<CellDescriptor>)null);

                    if (cellContainerDes.DisplayedCellDescriptor != SelectedCellDescriptor)
                        SelectedCellDescriptor = cellContainerDes.DisplayedCellDescriptor;
                }
            }
        }
        #endregion
    }
}
