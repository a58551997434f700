using Autofac;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Matrix.Services;
using Matrix.Shared;
using Matrix.Shared.Enums;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Matrix.View.Popup.GridEditorView;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace Matrix.ViewModels
{
    /// <summary>
    /// <c>GridEditorViewModel</c> class - Handles all the logic for managing the editor control.
    /// </summary>
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        /// <summary>
        /// This method executes after changing a property in the Cell Design / Text Design Panel for the selected cells.
        /// </summary>
        private void CellDesignProvider_PropertyChanged(object sender, CustomPropertyChangedEventArgs e)
        {
            // Runs only when a selection list exists. A property the selected cells' current value
            // type lacks is skipped per cell, so a mixed selection changes only the cells that
            // have it.
            if (LocalSelectedCellDescriptors != null)
            {
                try
                {
                    // Collects every cell's old and new serialized content first, so that all
                    // cells changed by one panel edit land in a single undo/redo version.
                    List<(CellDescriptor CellDescriptor, Content DescriptorDisplayedContent, string OldContentValue, string NewContentValue)?> changes = new List<(CellDescriptor CellDescriptor, Content DescriptorDisplayedContent, string OldContentValue, string NewContentValue)?>();
                    foreach (CellDescriptor cellDescriptor in LocalSelectedCellDescriptors)
                    {
                        dynamic desc = cellDescriptor.DisplayedIControlViewModel;
                        if (desc != null)
                        {
                            dynamic value = desc.CurrentValue;
                            dynamic propertyInfo = value?.GetType().GetProperty(e.PropertyName);
                            if (propertyInfo != null)
                            {
                                // The serialized content is read before and after the set, so
                                // DisplayedContent.Value is expected to reflect the current
                                // value's properties when read; the two strings become the undo
                                // and redo data.
                                string prevContentValueSerialized = cellDescriptor.DisplayedContent.Value;

                                // Set the new value.
                                propertyInfo.SetValue(value, e.NewValue);

                                string newContentValueSerialized = cellDescriptor.DisplayedContent.Value;
                                changes?.Add((CellDescriptor: cellDescriptor, DescriptorDisplayedContent: cellDescriptor.DisplayedContent, OldContentValue: prevContentValueSerialized, NewContentValue: newContentValueSerialized));
                            }
                        }
                    }

                    // PreSaveUndoRedo is called once, after all cells are updated, and
                    // SaveUndoRedo once after all entries are tracked, so the whole batch shares
                    // the same SaveVersion.
                    PreSaveUndoRedo();
                    // Save the change in the undo/redo mechanism.
                    foreach (var change in changes)
                    {
                        // Entries are only ever added with a value, so this check never skips one
                        // in the shown code.
                        if (change.HasValue)
                        {
                            // Each change is tracked twice: the content entity for persistence and
                            // the cell descriptor with old/new values for undo/redo. Both are
                            // stamped with the current SaveVersion.
                            AfectedContentsTracker.Add(new EntityAction<Matrix.Shared.Models.Content>(EntityEditingStatus.Modified, change.Value.DescriptorDisplayedContent, SaveVersion));
                            AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, change.Value.CellDescriptor, change.Value.OldContentValue, change.Value.NewContentValue, SaveVersion));
                        }
                    }

                    SaveUndoRedo();
                }
                catch (Exception ex)
                {
                    // Failures are only logged. Cells updated before the exception keep their new
                    // values but no undo entry is saved for them.
                    string ss = "Exception catched on GridEditorViewModel.CellDesignPropertiesManager_PropertyChanged(...): " + ex.Message;
                    Debug.Print(ss);
                }
            }
        }

        /// <summary>
        /// This method executes after the "Value" property is updated for a selected cell descriptor.
        /// </summary>
        private void ContentPropertyChanged(object sender, PropertyValueChangedEventArgs eventArgs)
        {
            // While a cell style is being applied, value changes are not recorded here one by one.
            if (isApllyingCellStyle)
            {
                return;
            }

            // Every failure below is swallowed; an exception after PreSaveUndoRedo leaves
            // SaveUndoRedo uncalled for that change.
            try
            {
                // If the value before changing the "Value" property is null, it means that it's the intial load, therefore we don't need to handle this event.
                if (eventArgs.OldValue == null)
                {
                    return;
                }

                // Handle the scenario only if the user has enabled the undo/redo mechanism - Intial load or undo/redo.
                if (!undoRedoManager.isSavingEnabled() && updateDescriptors == false)
                {
                    // Changes made while saving is disabled (for example while undo/redo replays a
                    // version) are ignored unless updateDescriptors is set.
                    return;
                }

                // Check if the AfectedCellDescriptorTracker has already this info, if we don't not perform double call issues.
                if (AfectedCellDescriptorTracker.Count > 0 && AfectedCellDescriptorTracker[AfectedCellDescriptorTracker.Count - 1].Data == sender && AfectedCellDescriptorTracker[AfectedCellDescriptorTracker.Count - 1].PrevData == eventArgs.OldValue && AfectedCellDescriptorTracker[AfectedCellDescriptorTracker.Count - 1].NewData == eventArgs.NewValue)
                {
                    // Skips an event identical to the last tracked entry (same descriptor, same
                    // old and new value). Only the last entry is compared, and == on object values
                    // compares references unless they are boxed-equal strings interned the same
                    // way.
                    return;
                }

                PreSaveUndoRedo();
                // Save the change in the undo/redo mechanism.
                AfectedContentsTracker.Add(new EntityAction<Matrix.Shared.Models.Content>(EntityEditingStatus.Modified, (sender as CellDescriptor).DisplayedContent, SaveVersion));
                AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, (sender as CellDescriptor), eventArgs.OldValue, eventArgs.NewValue, SaveVersion));

                // Handle the scenario when the old value contains an image.
                string oldValue = eventArgs.OldValue.ToString();
                // NewValue is not null-checked; a null new value throws here after the trackers
                // were already filled.
                string newValue = eventArgs.NewValue.ToString();

                // When the old value referred to an image that the new value no longer uses, that
                // source path is queued for removal rather than deleted now, so undo can still
                // restore it.
                string imagePath = getSourceImagePathIfChanged(oldValue, newValue);

                if (!string.IsNullOrEmpty(imagePath))
                {
                    sourceImagesPathToRemove.Add(imagePath);
                }

                SaveUndoRedo();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Based on the type of the displayed editor for the emitted cell, display for editing.
        /// </summary>
        private async Task configureSelectedContent(object arg)
        {
            try
            {
                var displayedControlVM = SelectedCellDescriptor?.DisplayedIControlViewModel;
                if (displayedControlVM == null)
                {
                    return;
                }

                // The displayed control view model must implement IEditorViewProvider; controls
                // with no editor view path open no popup.
                string popupView = (displayedControlVM as IEditorViewProvider).EditorViewFilePath;
                if (string.IsNullOrWhiteSpace(popupView))
                    return;

                await navigationService.ShowRGPopupAsync(popupView, displayedControlVM);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exposes the base initialization without running this class's override.
        /// </summary>
        public async Task CallBaseInitializeAsync(object parameter)
        {
            await base.InitializeAsync(parameter);
        }

        /// <summary>
        /// Called when the Editor Tab is loaded.
        /// </summary>
        public override async Task InitializeAsync(object parameter)
        {
            try
            {
                // The view instance is stored only when the parameter is a GridEditorView; any
                // other parameter keeps the previous instance.
                if (parameter is GridEditorView gridEditorView)
                {
                    gridEditorViewInstance = gridEditorView;
                }

                InitParameters();

                // Nothing is displayed yet.
                IsSpecialIControlDisplayed = false;
                IsTextImageSelected = false;

                // Reset the undo/redo manager.
                undoRedoManager = new UndoRedoManager();

                // Inital load for structure set.
                SelectedStructureSet = currentStateService.CurrentStructureSet;

                // Reset the save version.
                SaveVersion = 0;

                // The grid, its plugins and the user's styles are loaded concurrently. CurrentGrid
                // is dereferenced here, so the null check further down never guards this read.
                string currentGridId = currentStateService.CurrentGrid.ID;
                var gridTask = this.gridService.GetByIdWithChildrenAsync(currentGridId);
                var plugTask = this.executionPluginService.GetListByEntityId(currentGridId);
                var styleTask = this.styleService.GetAllByUserId(currentStateService.CurrentUser.ID);

                // The style load is awaited on its own below, where a failure falls back to an
                // empty list.
                await Task.WhenAll(gridTask, plugTask).ConfigureAwait(false);

                var grid = await gridTask.ConfigureAwait(false);
                // The editor works on a clone so edits do not touch the grid instance held
                // elsewhere until saved.
                WorkingGrid = (Matrix.Shared.Models.Grid)grid.Clone();

                // Materialized once so the index i lines up with configsForEachPlugin, which
                // Task.WhenAll returns in the same order as the input.
                var rawPlugins = (await plugTask.ConfigureAwait(false)).ToList();

                // preload all configurations concurrently
                var configsForEachPlugin = await
                    Task.WhenAll(
                        rawPlugins.Select(p => this.configurationService.GetConfigurationsByExecutionPluginIdAsync(p.ID))
                ).ConfigureAwait(false);

                for (int i = 0; i < rawPlugins.Count; i++)
                {
                    rawPlugins[i].Configurations = new TableSource<Matrix.Shared.Models.Configuration>(configsForEachPlugin[i]);
                }

                // Plugins are shown oldest first. The grid's plugin table is rebuilt from this
                // ordered collection.
                this.GridExecutionPlugins = new ObservableCollection<Matrix.Shared.Models.ExecutionPlugin>(rawPlugins.OrderBy(x => x.CreationDate));
                WorkingGrid.ExecutionPlugins = new TableSource<Matrix.Shared.Models.ExecutionPlugin>(this.GridExecutionPlugins);

                IEnumerable<CellStyle> styles;
                try
                {
                    styles = await styleTask.ConfigureAwait(false);
                }
                catch
                {
                    // A failed style load falls back to an empty list instead of aborting
                    // initialization.
                    styles = Enumerable.Empty<CellStyle>();
                }
                UserCellStyles = new ObservableCollection<CellStyle>(styles);

                RowsCount = WorkingGrid.Rows;
                ColumnsCount = WorkingGrid.Columns;
                // SpacingType must be a GridSpacingEnum name (or number); anything else throws and
                // the rest of initialization is skipped silently.
                SelectedCellSpacing = (GridSpacingEnum)Enum.Parse(typeof(GridSpacingEnum), WorkingGrid.SpacingType);
                SelectedGridType = WorkingGrid.GridType;
                SelectedGridPosition = WorkingGrid.GridPosition;
                SelectedGridZoomPercentage = WorkingGrid.GridZoomPercentage;
                CellContainers = new ObservableCollection<CellContainer>(WorkingGrid.CellContainers);
                setCellContainerDescriptors(CellContainers);

                if (currentStateService.CurrentGrid != null)
                {
                    // Clears every current selection in the shared state, from container down to
                    // configuration, so nothing from a previous editor session stays selected.
                    await currentStateService.SetCurrentCellContainer(null).ConfigureAwait(false);
                    await currentStateService.SetCurrentCell(null).ConfigureAwait(false);
                    await currentStateService.SetCurrentContent(null).ConfigureAwait(false);
                    await currentStateService.SetCurrentExecutionPlugin(null).ConfigureAwait(false);
                    await currentStateService.SetCurrentConfiguration(null).ConfigureAwait(false);
                }

                // Update UI state and commands.
                IsEditorPanelEnabled = false;
                UnsavedChangesPresent = false;
                CanUndo = false;
                CanRedo = false;

                // Save the initial state.
                SaveUndoRedo(isRootSave: true);

                // Updates flags.
                refreshIsEditorPanelEnabled();
                refreshIsItemSelectedFlag(null);
                refreshCanAddCellContainersFlag(SelectedEmptyGridPositions);
                refreshCanPasteFlag();
                refreshIsCellFolderPanelEnabled();
                refreshCurrentControlConfigurationManager();

                // Set the initial images that are pointed by the loaded content cell container descriptors.
                sourceImagesPathSaved = getAllCurrentContentSourceImagesPath();
                gridBackgroundImagePathSaved = getCurrentGridBackgroundImagePath();

                // Empty the list of images path to be removed.
                sourceImagesPathToRemove = new List<string>();
                GridBackgroundImagePathToRemove = new List<string>();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hook events.
        /// </summary>
        public void HookEvents()
        {
            // Each call adds the handlers again; calling this twice makes every event run its
            // handler twice.
            CustomGrid.CurrentCustomGrid.itemDeletingByReplacing += CurrentCustomGrid_itemDeletingByReplacing;
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell += ExecutionPluginCreatedForSelectedCell;
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedGrid += ExecutionPluginCreatedForSelectedGrid;
            CustomGrid.GridElementsChanged += CustomGrid_GridElementsChanged;
            CustomGrid.CurrentCustomGrid.PreSaveUndoRedoEvent += CurrentCustomGrid_PreSaveUndoRedoEvent;
            CustomGrid.CurrentCustomGrid.SaveUndoRedoEvent += CurrentCustomGrid_SaveUndoRedoEvent;
            CustomGrid.CurrentCustomGrid.RowsColumnsChanged += CurrentCustomGrid_RowsColumnsChanged;
        }

        /// <summary>
        /// After the structure of the grid is changed, save the changes in the undo/redo mechanism.
        /// </summary>
        private void CurrentCustomGrid_SaveUndoRedoEvent(object sender, object e)
        {
            SaveUndoRedo();
        }

        /// <summary>
        /// Before the structure of the grid is changed, store the current version in the undo/redo mechanism.
        /// </summary>
        private void CurrentCustomGrid_PreSaveUndoRedoEvent(object sender, object e)
        {
            PreSaveUndoRedo();
        }

        /// <summary>
        /// Executes after changing the rows and columns of the grid.
        /// </summary>
        private void CurrentCustomGrid_RowsColumnsChanged(object sender, object e)
        {
            // The event payload must be a ColumnsRowsChange; it is tracked with its own status
            // under the current SaveVersion.
            var dataSent = (ColumnsRowsChange)e;
            AfectedColumnsRowsTracker.Add(new EntityAction<ColumnsRowsChange>(dataSent.status, dataSent, SaveVersion));
        }

        /// <summary>
        /// Executes when an item is deleted by replacing it.
        /// </summary>
        private void CurrentCustomGrid_itemDeletingByReplacing(object sender, object e)
        {
        }

        /// <summary>
        /// Switch to "Single Selection" mode.
        /// </summary>
        private void SwitchToSingleSelectionMode()
        {
            try
            {
                // The grid handles the switch before the new mode is set, so it still sees the
                // previous mode.
                CustomGrid.CurrentCustomGrid.HandleSelectionModeSwitch();
                MultipleSelectionEnabled = false;
                CustomGrid.CurrentCustomGrid.RequiredSelectionMode = Matrix.View.Controls.SelectionMode.Single;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switch to "Multiple Selection" mode.
        /// </summary>
        private void SwitchToMultipleSelectionMode()
        {
            try
            {
                CustomGrid.CurrentCustomGrid.HandleSelectionModeSwitch();
                MultipleSelectionEnabled = true;
                CustomGrid.CurrentCustomGrid.RequiredSelectionMode = Matrix.View.Controls.SelectionMode.Multiple;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switch between "Single Selection" mode and "Multiple Selection" mode.
        /// </summary>
        private void switchSelectionTypeCommand()
        {
            try
            {
                // Any mode other than Single switches to Single.
                if (CustomGrid.CurrentCustomGrid.RequiredSelectionMode == Matrix.View.Controls.SelectionMode.Single)
                {
                    SwitchToMultipleSelectionMode();
                }
                else
                {
                    SwitchToSingleSelectionMode();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update the flag.
        /// </summary>
        private void refreshCanAddCellContainersFlag(object arg)
        {
            bool isPositionSelected = false;

            // Accepts any sequence of objects; null or a non-sequence leaves the flag false.
            var selectedGridPositions = arg as IEnumerable<object>;
            if (selectedGridPositions != null)
            {
                isPositionSelected = selectedGridPositions.Any();
            }

            CanAddCellContainers = isPositionSelected;
        }

        /// <summary>
        /// Update the flag.
        /// </summary>
        private void refreshCanPasteFlag()
        {
            try
            {
                // Paste needs both something copied and at least one target position; a null list
                // counts as empty.
                CanPaste = ContainersToCopy?.Count > 0 && SelectedGridPositions?.Count > 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update the flag
        /// </summary>
        private void refreshIsItemSelectedFlag(object arg)
        {
            bool itemSelected = false;
            try
            {
                var selectedItems = arg as IEnumerable<object>;
                if (selectedItems != null)
                {
                    itemSelected = selectedItems.Any();
                }
            }
            catch (Exception)
            {
            }

            IsItemSelected = itemSelected;
        }

        /// <summary>
        /// Set the image of the selected cell and show it.
        /// </summary>
        private async void setCellImage(object arg)
        {
            try
            {
                // The "ContentImage" key tells the image popup which owner receives the chosen
                // image.
                await navigationService.ShowRGPopupAsync(new ChooseImagePopup("ContentImage"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Remove the image from the selected cell and show it.
        /// </summary>
        private void removeCellImage(object arg)
        {
            try
            {
                ImageManagementViewModel imvm = App.Container.Resolve<ImageManagementViewModel>();
                // The owner must be set before the default image is applied, so the reset targets
                // the cell content image.
                imvm.SetImageOwnerCommand.Execute("ContentImage");
                imvm.SetDefaultImageCommand.Execute(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Add a new cell style model.
        /// </summary>
        private async void addCellStyle(object arg)
        {
            try
            {
                CellStyle initialCellStyle = null;
                // The selected cell's serialized content seeds the new style. Content that is not
                // valid CellStyle JSON throws and is only logged.
                string content = SelectedCellDescriptor?.DisplayedContent?.Value;
                if (!string.IsNullOrWhiteSpace(content))
                {
                    initialCellStyle = JsonConvert.DeserializeObject<CellStyle>(content);
                }

                // Show the Edit Cell Style popup.
                CellStyle resultCellStyle = await navigationService.ShowPopupAsync<EditCellStylePopup>(new EditCellStylePopup(initialCellStyle)) as CellStyle;

                if (resultCellStyle != null)
                {
                    // A style always gets a fresh GUID, even when seeded from a cell, so it never
                    // shares an ID with another style.
                    resultCellStyle.ID = System.Guid.NewGuid().ToString();
                    if (UserCellStyles == null)
                    {
                        // A new list starts with one blank CellStyle before the added one.
                        UserCellStyles = new ObservableCollection<CellStyle> { new CellStyle() };
                    }
                    // The style is added to the list before it is stored; if storing fails the
                    // list keeps it even though it was not persisted.
                    UserCellStyles.Add(resultCellStyle);

                    await this.styleService.InsertAsync(resultCellStyle);
                    await unitOfWork.CompleteAsync();
                }
            }
            catch (Exception ex)
            {
                string ss = "Exception catched on GridEditorViewModel.addCellStyle(...): " + ex.Message;
                Debug.Print(ss);
            }
        }

        /// <summary>
        /// Edit the selected cell style model.
        /// </summary>
        private async void editCellStyle(object arg)
        {
            try
            {
                CellStyle cellTemplateToEdit = arg as CellStyle;

                if (cellTemplateToEdit != null)
                {
                    // Show the Edit Cell Style popup.
                    CellStyle resultCellStyle = await navigationService.ShowPopupAsync<EditCellStylePopup>(new EditCellStylePopup(cellTemplateToEdit)) as CellStyle;

                    if (resultCellStyle != null)
                    {
                        if (UserCellStyles == null)
                        {
                            UserCellStyles = new ObservableCollection<CellStyle> { new CellStyle() };
                        }
                        // IndexOf returns -1 when the style is not in the list; Insert then throws
                        // and the catch swallows it, after the Remove already ran.
                        int index = UserCellStyles.IndexOf(cellTemplateToEdit);
                        UserCellStyles.Remove(cellTemplateToEdit);
                        // The replacement keeps the list position, the style's ID, so cells that
                        // use the style keep it, and whether it may be deleted; the stored style
                        // is replaced as well.
                        resultCellStyle.ID = cellTemplateToEdit.ID;
                        resultCellStyle.IsErasable = cellTemplateToEdit.IsErasable;
                        UserCellStyles.Insert(index, resultCellStyle);
                        await this.styleService.DeleteAsync(cellTemplateToEdit.ID);
                        await this.styleService.InsertAsync(resultCellStyle);
                        await unitOfWork.CompleteAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
