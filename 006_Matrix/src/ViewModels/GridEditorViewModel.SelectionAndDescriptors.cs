/*
 * Holds the grid editor's selection state and the descriptor wrappers around cells and cell
 * containers, and keeps them in step with currentStateService. Selecting a cell descriptor sets
 * SelectedCell, which hands the cell to the state service, re-sorts its execution plugins and
 * records its ID as the container's displayed cell. Clearing the container descriptor clears the
 * cell descriptor in turn. Properties that hold observable collections move their
 * CollectionChanged handler from the old collection to the new one when reassigned. Helpers build,
 * add and remove descriptors, log container creations and descriptor deletions to tracker lists
 * tagged with SaveVersion, delete image files that are no longer needed, and reorder cell
 * Z-indexes between undo/redo saves.
 */
using Autofac;
using FFImageLoading.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Newtonsoft.Json;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Services;
using SharpCompress.Common;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static PCLStorage.PortableEnvironment;
using Cell = Matrix.Shared.Models.Cell;
using Matrix.Services;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;
namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        public Cell SelectedCell
        {
            get
            {
                return selectedCell;
            }
            set
            {
                // The callback hands the cell to the state service even when it is null, so
                // clearing the selection also clears the service's current cell.
                SetProperty(ref selectedCell, value, nameof(SelectedCell), () =>
                {
                    currentStateService.SetCurrentCell(value);
                    if(value != null)
                    {
                        // The plugin list is replaced by a TableSource sorted by CreationDate,
                        // oldest first, so the plugins appear in the order they were created.
                        SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(value.ExecutionPlugins.OrderBy(x=>x.CreationDate));
                        SelectedCellContainer.DisplayedCellID = value.ID;
                        // This line and the two before it run only for a non-null cell, so
                        // clearing the selection leaves the container's displayed cell ID and the
                        // shortcut flags as they were.
                        SetCellPluginShortcutsBoolean(value);
                    }
                });
            }
        }

        public bool MultipleSelectionEnabled
        {
            get
            {
                return _multipleSelectionEnabled;
            }
            set
            {
                // Unlike most setters here, this one raises the notification on every assignment,
                // even when the value has not changed.
                _multipleSelectionEnabled = value;
                OnPropertyChanged("MultipleSelectionEnabled");
            }
        }

        public ExecutionPlugin SelectedCellExecutionPlugin
        {
            get
            {
                return selectedCellExecutionPlugin;
            }
            set
            {
                // The state service is updated and awaited before the configuration check runs,
                // and the boolean that check returns becomes FollowJumpGrid.
                SetProperty(ref selectedCellExecutionPlugin, value, nameof(SelectedCellExecutionPlugin), async () =>
                   {
                       await currentStateService.SetCurrentExecutionPlugin(value);
                       var result = await SelectedCellConfigurationChanged(value);
                       FollowJumpGrid = result;
                   });

            }
        }
        public ObservableCollection<GridPosition> SelectedGridPositions
        {
            get
            {
                return selectedGridPositions;
            }
            set
            {
                // The old collection is captured before SetProperty overwrites the field, so the
                // handler can be detached from it afterwards; otherwise a replaced collection
                // would keep calling SelectedGridPositions_CollectionChanged.
                var oldValue = selectedGridPositions;
                SetProperty(ref selectedGridPositions, value, nameof(SelectedGridPositions), () =>
                {
                    if (value != null)
                    {
                        value.CollectionChanged += SelectedGridPositions_CollectionChanged;
                    }
                    if (oldValue != null)
                    {
                        oldValue.CollectionChanged -= SelectedGridPositions_CollectionChanged;
                    }
                });
            }
        }
        public ObservableCollection<GridPosition> SelectedEmptyGridPositions
        {
            get
            {
                return selectedEmptyGridPositions;
            }
            set
            {
                // Uses the same capture, attach and detach order as SelectedGridPositions, with
                // its own handler.
                var oldValue = selectedEmptyGridPositions;
                SetProperty(ref selectedEmptyGridPositions, value, nameof(SelectedEmptyGridPositions), () =>
                {
                    if (value != null)
                    {
                        value.CollectionChanged += SelectedEmptyGridPositions_CollectionChanged;
                    }
                    if (oldValue != null)
                    {
                        oldValue.CollectionChanged -= SelectedEmptyGridPositions_CollectionChanged;
                    }
                });
            }
        }
        public ObservableCollection<CellContainerDescriptor> CellContainerDescriptors
        {
            get
            {
                return cellContainerDescriptors;
            }
            set
            {
                // No callback is passed, so only the field and the change notification are
                // affected and no handler is wired to the new collection.
                SetProperty(ref cellContainerDescriptors, value, nameof(CellContainerDescriptors), null);
            }
        }

        public ExecutionPlugin SelectedGridExecutionPlugin
        {
            get
            {
                return selectedGridExecutionPlugin;
            }
            set
            {
                SetProperty(ref selectedGridExecutionPlugin, value, nameof(SelectedGridExecutionPlugin), () =>
                {
                    // The call is not awaited here, unlike in the SelectedCellExecutionPlugin
                    // setter, so the setter can return before the state service has finished.
                    currentStateService.SetCurrentExecutionPlugin(value);
                });
            }
        }


        public CellContainerDescriptor SelectedCellContainerDescriptor
        {
            get
            {
                return selectedCellContainerDescriptor;
            }
            set
            {
                SetProperty(ref selectedCellContainerDescriptor, value, nameof(SelectedCellContainerDescriptor), () =>
                {
                    // A null descriptor gives a null SelectedCellContainer, and the line below
                    // also clears SelectedCellDescriptor, whose setter then clears SelectedCell.
                    SelectedCellContainer = value?.AssociatedCellContainer;
                    if (value == null)
                    {
                        SelectedCellDescriptor = null;
                    }
                });
            }
        }

        public ObservableCollection<object> SelectedCellContainerDescriptors
        {
            get { return selectedCellContainerDescriptors; }
            set
            {
                // The old collection is captured so that
                // SelectedCellContainerDescriptors_CollectionChanged can be detached from it once
                // the new one is in place.
                var oldValue = selectedCellContainerDescriptors;
                SetProperty(ref selectedCellContainerDescriptors, value, nameof(SelectedCellContainerDescriptors), () =>
                {
                    if (value != null)
                    {
                        value.CollectionChanged += SelectedCellContainerDescriptors_CollectionChanged;
                    }

                    if (oldValue != null)
                    {
                        oldValue.CollectionChanged -= SelectedCellContainerDescriptors_CollectionChanged;
                    }
                });
            }
        }

        public ObservableCollection<CellDescriptor> CellDescriptors
        {
            get
            {
                return cellDescriptors;
            }
            set
            {
               SetProperty(ref cellDescriptors, value, nameof(CellDescriptors), null);
            }
        }

        public ObservableCollection<CellDescriptor> LocalSelectedCellDescriptors
        {
            get { return localSelectedCellDescriptors; }
            set
            {
                var oldValue = localSelectedCellDescriptors;
                // This setter checks equality itself instead of calling SetProperty, so it raises
                // no property change notification.
                if (Equals(value, oldValue))
                {
                    return;
                }

                localSelectedCellDescriptors = value;
                if (oldValue != null)
                {
                    // Each item in the outgoing collection loses its ContentPropertyChanged
                    // subscription. Items already in the new collection get no subscription here;
                    // only the collection handler is attached to it.
                    foreach (var item in oldValue)
                    {
                        item.ContentPropertyChanged -= ContentPropertyChanged;
                    }
                    oldValue.CollectionChanged -= LocalSelectedCellDescriptors_CollectionChanged;
                }

                if (value != null)
                {
                    value.CollectionChanged += LocalSelectedCellDescriptors_CollectionChanged;
                }
            }
        }

        public CellDescriptor SelectedCellDescriptor
        {
            get
            {
                return selectedCellDescriptor;
            }
            set
            {
                SetProperty(ref selectedCellDescriptor, value, nameof(SelectedCellDescriptor), () =>
                {
                    if(value != null)
                    {
                        // The local list is changed only when exactly one container descriptor is
                        // selected. With several containers selected, picking a cell changes only
                        // SelectedCell.
                        if (SelectedCellContainerDescriptors?.Count == 1)
                        {
                            // Finds the entry that belongs to the same container. For example, if
                            // the list holds cell 7 of container 3 and cell 9 of container 3 is
                            // picked, that entry is replaced in place; picking cell 7 again
                            // changes nothing because the IDs match.
                            var objectBeingReplaced = LocalSelectedCellDescriptors?.FirstOrDefault(element => element.AssociatedCell.CellContainer_ID == value.AssociatedCell.CellContainer_ID);
                            if (objectBeingReplaced != null && objectBeingReplaced.AssociatedCell.ID != value.AssociatedCell.ID)
                            {
                                // The outgoing descriptor is unsubscribed before it leaves the
                                // list, so it no longer raises ContentPropertyChanged into this
                                // view model.
                                objectBeingReplaced.ContentPropertyChanged -= ContentPropertyChanged;
                                var index = LocalSelectedCellDescriptors.IndexOf(objectBeingReplaced);
                                LocalSelectedCellDescriptors[index] = value;
                                // Keeps the selected container's displayed descriptor in step with
                                // the new choice. The field selectedCellDescriptor already holds
                                // value at this point.
                                if (value != SelectedCellContainerDescriptor.DisplayedCellDescriptor)
                                {
                                    SelectedCellContainerDescriptor.SetDisplayedCellDescriptor(selectedCellDescriptor);
                                }
                            }
                        }
                    }
                    // Runs for every value, including null, so SelectedCell always follows the
                    // descriptor selection.
                    SelectedCell = value?.AssociatedCell;
                });
            }
        }

        public bool HasCellReadCellTextPlugin
        {
            get
            {
                return hasCellReadCellTextPlugin;
            }
            set
            {
                SetProperty(ref hasCellReadCellTextPlugin, value, nameof(HasCellReadCellTextPlugin), null);
            }
        }

        public bool HasCellWriteCellTextPlugin
        {
            get
            {
                return hasCellWriteCellTextPlugin;
            }
            set
            {
                SetProperty(ref hasCellWriteCellTextPlugin, value, nameof(HasCellWriteCellTextPlugin), null);
            }
        }
        public bool IsSpecialIControlDisplayed
        {
            get { return isSpecialIControlDisplayed; }
            set
            {
                // Plain field assignment with no notification. setCellContainerDescriptors uses
                // this as a flag that, once set to true, stays true.
                isSpecialIControlDisplayed = value;
            }
        }

        public Object CurrentControlConfigurationManager
        {
            get { return currentControlConfigurationManager; }
            set
            {
                SetProperty(ref currentControlConfigurationManager, value, nameof(CurrentControlConfigurationManager), null);
            }
        }

        public Object CurrentCellDesignProvider
        {
            get { return currentCellDesignProvider; }
            set
            {
                var oldValue = currentCellDesignProvider;
                // Only a CellDesignProvider gets the PropertyChanged subscription. Any other
                // object is stored without one, and the subscription is removed from the old value
                // if it was a provider.
                SetProperty(ref currentCellDesignProvider, value, nameof(CurrentCellDesignProvider), () =>
                {
                    if (value is CellDesignProvider cellDesignProvider)
                    {
                        cellDesignProvider.PropertyChanged += CellDesignProvider_PropertyChanged;
                    }
                    if (oldValue is CellDesignProvider oldCellDesignProvider)
                    {
                        oldCellDesignProvider.PropertyChanged -= CellDesignProvider_PropertyChanged;
                    }
                });
            }
        }

        public bool IsItemSelected
        {
            get
            {
                return isItemSelected;
            }
            set
            {
                SetProperty(ref isItemSelected, value, nameof(IsItemSelected), null);
            }
        }
        public bool IsTextImageSelected
        {
            get { return isTextImageSelected; }
            set
            {
                SetProperty(ref isTextImageSelected, value, nameof(IsTextImageSelected), null);
            }
        }

        public bool IsEditorPanelEnabled
        {
            get { return isEditorPanelEnabled; }
            set
            {
                SetProperty(ref isEditorPanelEnabled, value, nameof(IsEditorPanelEnabled), null);
            }
        }

        public bool CanAddCellContainers
        {
            get { return canAddCellContainers; }
            set
            {
                SetProperty(ref canAddCellContainers, value, nameof(CanAddCellContainers), null);
            }
        }

        public bool CanPaste
        {
            get
            {
                return canPaste;
            }
            set
            {
                SetProperty(ref canPaste, value, nameof(CanPaste), null);
            }
        }

        public bool UnsavedChangesPresent
        {
            get { return unsavedChangesPresent; }
            set
            {
                SetProperty(ref unsavedChangesPresent, value, nameof(UnsavedChangesPresent), null);

            }
        }

        public bool CanUndo
        {
            get
            {
                return canUndo;
            }
            set
            {
                SetProperty(ref canUndo, value, nameof(CanUndo), null);

            }
        }

        public bool CanRedo
        {
            get
            {
                return canRedo;
            }
            set
            {
                SetProperty(ref canRedo, value, nameof(CanRedo), null);

            }
        }

        public bool IsCellFolderPanelEnabled
        {
            get
            {
                return isCellFolderPanelEnabled;
            }
            set
            {
                SetProperty(ref isCellFolderPanelEnabled, value, nameof(IsCellFolderPanelEnabled), null);
            }
        }

        public ObservableCollection<TextImageSuggestion> ImageSuggestions
        {
            get
            {
                return imageSuggestions;
            }
            set
            {
                // Compares references, so assigning the same collection instance raises nothing.
                if (imageSuggestions != value)
                {
                    imageSuggestions = value;
                    OnPropertyChanged(nameof(ImageSuggestions));
                }
            }
        }
        /// <summary>
        /// Replaces ImageSuggestions with a new collection on every call. Blank text, or text that
        /// is just the no-break space, yields an empty list without calling the symbol search.
        /// Being async void, the method cannot be awaited by callers.
        /// </summary>
        public async void UpdateImageSuggestions(string text)
        {
            var newSuggestions = new ObservableCollection<TextImageSuggestion>();

            if (!string.IsNullOrWhiteSpace(text) && text !="\u00A0") // special space
            {
                // Generate image suggestions based on the typed text
                var list = await App.Container.Resolve<ISymbolsService>().SearchImagesAsync(text);
                // Each search result becomes one suggestion that pairs its description, as the
                // word, with its image path.
                foreach (var imageData in list)
                {
                    newSuggestions.Add(new TextImageSuggestion
                    {
                        Word = imageData.Description,
                        ImagePath = imageData.ImagePath
                    });
                }
            }

            // Update the ImageSuggestions property with the new suggestions
            ImageSuggestions = newSuggestions;
        }

        /// <summary>
        /// Splits a tab-separated list of paths, so "a.png\tb.png" gives two entries. Null or blank
        /// input returns null rather than an empty list, so callers have to check for null.
        /// </summary>
        private List<string> GetAllImagePath(string imagePaths)
        {
            if (!string.IsNullOrWhiteSpace(imagePaths))
            {
                return imagePaths.Split('\t').ToList();
            }
            return null;
        }

        #region Grid Visualization

        /// <summary>
        /// Builds one descriptor per cell and shows each cell's first content. Returns null, not an
        /// empty list, for null or empty input, and also returns null if any step throws, for
        /// example when a cell's Contents is empty so that index 0 fails.
        /// </summary>
        private IEnumerable<CellDescriptor> GetCellDescriptors(IEnumerable<Cell> cells)
        {
            try
            {
                List<CellDescriptor> cellDescriptors = null;
                if (cells == null)
                {
                    return cellDescriptors;
                }

                foreach (var cell in cells)
                {
                    if (cellDescriptors == null)
                    {
                        cellDescriptors = new List<CellDescriptor>();
                    }

                    CellDescriptor cellDescriptor = new CellDescriptor(cell);
                    // When Contents is null this yields null, and a null content is passed on to
                    // SetDisplayedContent.
                    Content content = cell.Contents?[0];

                    cellDescriptor.SetDisplayedContent(content);
                    cellDescriptors.Add(cellDescriptor);
                }

                return cellDescriptors;
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Returns the old image path only when that image should be discarded: the old JSON
        /// mentions SourceImagePath, the image is not a symbol, and the new JSON either has no
        /// SourceImagePath or a different one. In every other case it returns an empty string. The
        /// checks match raw text before deserializing.
        /// </summary>
        private string getSourceImagePathIfChanged(string oldValue, string newValue)
        {
            var returnValue = string.Empty;
            if (!oldValue.Contains("SourceImagePath")) { return returnValue;}

            var currentTextImageData = JsonConvert.DeserializeObject<TextImageConf>(oldValue);
            if (newValue.Contains("SourceImagePath"))
            {
                var updatedTextImageData = JsonConvert.DeserializeObject<TextImageConf>(newValue);
                if (!string.Equals(currentTextImageData.SourceImagePath, updatedTextImageData.SourceImagePath)
                    && !currentTextImageData.IsSymbolImage)
                {
                    returnValue = currentTextImageData.SourceImagePath;
                }
            }
            else
            {
                if (!currentTextImageData.IsSymbolImage)
                {
                    returnValue = currentTextImageData.SourceImagePath;
                }
            }
            return returnValue;
        }
        private List<string> getAllCurrentContentSourceImagesPath()
        {
            var sourceImagePathList = new List<string>();

            // Goes through every container's loaded descriptors and keeps the source paths of
            // non-symbol text-image contents. ContentType is matched by substring, and every
            // loaded descriptor is expected to have displayed content.
            foreach (var cellContainerDescriptor in CellContainerDescriptors)
            {
                if (cellContainerDescriptor.LoadedCellDescriptors != null)
                {
                    foreach (var cell in cellContainerDescriptor.LoadedCellDescriptors)
                    {
                        var content = cell.DisplayedContent;
                        if (content.ContentType.Contains("TextImage"))
                        {
                            var textImageConf = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
                            if (!string.IsNullOrEmpty(textImageConf.SourceImagePath) && !textImageConf.IsSymbolImage)
                            {
                                sourceImagePathList.Add(textImageConf.SourceImagePath);
                            }
                        }
                    }
                }

            }
            return sourceImagePathList;
        }
        private string getCurrentGridBackgroundImagePath()
        {
            return workingGrid.EntityBackgroundImage;
        }
        /// <summary>
        /// Deletes images that are not being used on the current grid so that it isnt wasting memory.
        /// </summary>
        /// <returns></returns>
        public async Task deleteUselessImages()
        {
            // The paths shown now are added to the removal candidates, and each candidate not in
            // sourceImagesPathSaved is deleted. An image that is displayed but has not been saved
            // is therefore deleted as well. This block runs only when the candidate list exists.
            var allCurrentContentSourceImagesPath = getAllCurrentContentSourceImagesPath();
            if (sourceImagesPathToRemove != null)
            {
                sourceImagesPathToRemove.AddRange(allCurrentContentSourceImagesPath);
                foreach (var sourceImagePath in sourceImagesPathToRemove)
                {
                    if (!sourceImagesPathSaved.Contains(sourceImagePath))
                    {
                        try
                        {
                            // Paths are relative to AppViewModel.Folder. A failed delete is
                            // ignored so that the remaining files are still processed.
                            File.Delete(Path.Combine(AppViewModel.Folder, sourceImagePath));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }


            var currentGridBackgroundImagePath = getCurrentGridBackgroundImagePath();
            if (GridBackgroundImagePathToRemove != null)
            {
                // Works the same way for the background: the current background path joins the
                // candidates, and every candidate other than the saved background path is deleted.
                GridBackgroundImagePathToRemove.Add(currentGridBackgroundImagePath);
                foreach (var gridBackgroundImagePath in GridBackgroundImagePathToRemove)
                {
                    if (gridBackgroundImagePathSaved != gridBackgroundImagePath)
                    {
                        try
                        {
                            File.Delete(Path.Combine(AppViewModel.Folder, gridBackgroundImagePath));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // The lists are emptied, not set to null, so the next call starts from an empty
            // candidate set.
            sourceImagesPathToRemove?.Clear();
            GridBackgroundImagePathToRemove?.Clear();
        }


        /// <summary>
        /// A null sequence leaves CellDescriptors untouched. An empty sequence makes
        /// GetCellDescriptors return null, which the overload below treats as a request to clear.
        /// </summary>
        private void setCellDescriptors(IEnumerable<Cell> cells)
        {
            try
            {
                if (cells == null)
                {
                    return;
                }

                IEnumerable<CellDescriptor> cellDescriptors = GetCellDescriptors(cells);

                setCellDescriptors(cellDescriptors);
            }
            catch (Exception)
            {
            }
        }

        private void setCellDescriptors(IEnumerable<CellDescriptor> cellDescriptors)
        {
            try
            {
                // A non-empty input assigns a new collection instance, which raises the change
                // notification. Empty or null input clears the existing collection in place and
                // keeps the same instance.
                if (cellDescriptors != null && cellDescriptors.Any())
                {
                    CellDescriptors = new ObservableCollection<CellDescriptor>(cellDescriptors);
                }
                else
                {
                    CellDescriptors?.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the descriptor both to its container and to the flat CellDescriptors list, then
        /// selects it, which sets SelectedCell through the selection chain. Unlike container
        /// creation, adding a cell descriptor is not logged to a tracker.
        /// </summary>
        private CellDescriptor addCellDescriptor(Cell associatedCell, CellContainerDescriptor parentCellContainerDescriptor)
        {
            try
            {
                if (associatedCell == null || parentCellContainerDescriptor == null)
                {
                    return null;
                }

                CellDescriptors ??= new ObservableCollection<CellDescriptor>();

                CellDescriptor cellDescriptor = new CellDescriptor(associatedCell);
                parentCellContainerDescriptor.AddCellDescriptor(cellDescriptor);
                CellDescriptors.Add(cellDescriptor);

                SelectedCellDescriptor = cellDescriptor;
                return cellDescriptor;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds one descriptor per container. A null sequence returns early and keeps the
        /// previous collection; an empty sequence assigns a new empty collection.
        /// </summary>
        private void setCellContainerDescriptors(IEnumerable<CellContainer> cellContainers)
        {
            try
            {
                if (cellContainers == null)
                {
                    return;
                }

                ObservableCollection<CellContainerDescriptor> cellContainerDescriptors = null;
                foreach (var cellContainer in cellContainers)
                {
                    if (cellContainerDescriptors == null)
                    {
                        cellContainerDescriptors = new ObservableCollection<CellContainerDescriptor>();
                    }

                    CellContainerDescriptor cellContainerDescriptor = new CellContainerDescriptor(cellContainer);
                    cellContainerDescriptors.Add(cellContainerDescriptor);
                    // IsSpecialIControlDisplayed is never reset here, so a true value from an
                    // earlier call remains, and containers are no longer checked once any of them
                    // was special.
                    if (!IsSpecialIControlDisplayed)
                    {
                        IsSpecialIControlDisplayed = CheckForSpecialContentType(cellContainer);
                    }
                }

                if (cellContainerDescriptors != null && cellContainerDescriptors.Any())
                {
                    CellContainerDescriptors = new ObservableCollection<CellContainerDescriptor>(cellContainerDescriptors);
                }
                else
                {
                    CellContainerDescriptors = new ObservableCollection<CellContainerDescriptor>();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ORs the result across all cells, so a single special content makes the whole container
        /// special. Each cell is expected to have at least one entry in Contents.
        /// </summary>
        private bool CheckForSpecialContentType(CellContainer cellContainer)
        {
            bool result = false;
            if (cellContainer.Cells != null)
            {
                foreach (var cell in cellContainer.Cells)
                {
                    var contentType = cell.Contents[0]?.ContentType;
                    result |= CheckForSpecialContentType(contentType);
                }
            }
            return result;
        }

        private bool CheckForSpecialContentType(Cell cell)
        {
            bool result = false;
            if (cell != null)
            {
                var contentType = cell.Contents[0]?.ContentType;
                result = CheckForSpecialContentType(contentType);
            }
            return result;
        }

        /// <summary>
        /// A content type counts as special when it is missing from the NonSpecialIControlsList
        /// application resource. For example, if that list holds only "Text", then "Text" gives
        /// false and any other type gives true. The resource must exist, or the cast result is null
        /// and the call throws.
        /// </summary>
        private bool CheckForSpecialContentType(string contentType)
        {
            bool result = false;
            if (!((Application.Current.Resources["NonSpecialIControlsList"] as IEnumerable<Object>).Any(element => element.Equals(contentType))))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Logs a Created entry with SaveVersion for each container added. Passing setAsSelected as
        /// false lets bulk adds leave the current selection unchanged.
        /// </summary>
        private CellContainerDescriptor addCellContainerDescriptor(CellContainer cellContainer, bool setAsSelected = true)
        {
            CellContainerDescriptor cellContainerDescriptor = null;
            try
            {
                if (cellContainer == null)
                {
                    return cellContainerDescriptor;
                }

                CellContainerDescriptors ??= new ObservableCollection<CellContainerDescriptor>();

                cellContainerDescriptor = new CellContainerDescriptor(cellContainer);
                CellContainerDescriptors.Add(cellContainerDescriptor);
                AfectedCellContainerDescriptorTracker.Add(new EntityAction<CellContainerDescriptor>(EntityEditingStatus.Created, cellContainerDescriptor, SaveVersion));
                if (setAsSelected)
                {
                    SelectedCellContainerDescriptor = cellContainerDescriptor;
                }
            }
            catch (Exception)
            {
            }
            return cellContainerDescriptor;
        }

        private void addCellContainerDescriptors(IEnumerable<CellContainer> cellContainers)
        {
            try
            {
                if (cellContainers == null)
                {
                    return;
                }

                foreach (var cellContainer in cellContainers)
                {
                    addCellContainerDescriptor(cellContainer, false);
                }

            }
            catch (Exception)
            {
            }
        }

        private void removeCellDescriptor(Cell cell)
        {
            // Lookup is by cell ID. The cell must not be null, because this method has no null
            // check or try block.
            var cellDescriptor = CellDescriptors?.FirstOrDefault(element => element.AssociatedCell?.ID == cell.ID);
            if (cellDescriptor == null)
            {
                return;
            }

            // Tracked before the removal, as for container descriptors.
            AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Deleted, cellDescriptor, SaveVersion));
            CellDescriptors.Remove(cellDescriptor);
            // The descriptor is also removed from the container whose ID matches the cell's
            // CellContainer_ID, if such a container descriptor exists.
            CellContainerDescriptors?.FirstOrDefault(element => element.AssociatedCellContainer?.ID == cell.CellContainer_ID)?.RemoveCellDescriptor(cellDescriptor);
        }

        private void removeCellContainerDescriptor(CellContainer cellContainer)
        {
            try
            {
                if (cellContainer == null)
                {
                    return;
                }

                var cellContainerDescriptor = CellContainerDescriptors?.FirstOrDefault(element => element.AssociatedCellContainer.ID == cellContainer.ID);

                if (cellContainerDescriptor != null)
                {
                    // Logs a Deleted entry only when a matching descriptor was found, so removing
                    // a container with no descriptor leaves the tracker unchanged.
                    AfectedCellContainerDescriptorTracker.Add(new EntityAction<CellContainerDescriptor>(EntityEditingStatus.Deleted, cellContainerDescriptor, SaveVersion));
                    CellContainerDescriptors.Remove(cellContainerDescriptor);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip that skips null and default values and
        /// ignores reference loops. If anything fails, the original instance is returned, so
        /// callers cannot tell whether they received a copy.
        /// </summary>
        private T cloneBySerialization<T>(T inputData)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(inputData,
                                                new JsonSerializerSettings
                                                {
                                                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                                                    MissingMemberHandling = MissingMemberHandling.Ignore,
                                                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                                                    NullValueHandling = NullValueHandling.Ignore,
                                                    DefaultValueHandling = DefaultValueHandling.Ignore,
                                                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
                                                }));
            }
            catch (Exception)
            {
            }

            return inputData;
        }
        #endregion Grid Visualization


        #region Cell Z-Index

        /// <summary>
        /// Moves a cell to a new Z-index and shifts the cells between the old and new positions by
        /// one. This assumes Z-indexes equal positions in the sorted list, that is 0 to n-1. For
        /// example, with Z-indexes 0,1,2,3, moving the cell at 1 to 3 changes the cells at 2 and 3
        /// to 1 and 2, and the moving cell gets 3.
        /// </summary>
        internal void MoveCellZIndex(CellDescriptor movingCell, int newIndex)
        {
            var originalIndex = movingCell.AssociatedCell.ZIndex;

            if (originalIndex == newIndex)
            {
                return;
            }

            if (CellDescriptors?.Any(element => element.Equals(movingCell)) == true)
            {
                var orderedCells = CellDescriptors.OrderBy(c => c.AssociatedCell.ZIndex).ToList();

                // PreSaveUndoRedo before the changes and SaveUndoRedo after them bracket the whole
                // reorder as one undoable step.
                PreSaveUndoRedo();
                UpdateZIndexesAndTrackChanges(orderedCells, originalIndex, newIndex);

                // Update the moving cell's Z-index and track the change
                movingCell.AssociatedCell.ZIndex = newIndex;
                TrackCellChanges(movingCell, originalIndex, newIndex);

                // Re-sorts the list so that its order matches the new Z-indexes, and refreshes the
                // container's loaded descriptors so they reflect the change.
                CellDescriptors = CellDescriptors.OrderBy(c => c.AssociatedCell.ZIndex).ToObservableCollection();
                SelectedCellContainerDescriptor?.RefreshLoadedCellDescriptors();
                SaveUndoRedo(false);
                // Selecting the moved cell again runs the selection chain against the re-sorted
                // list.
                SelectedCellDescriptor = movingCell;
            }
        }

        private void UpdateZIndexesAndTrackChanges(IEnumerable<CellDescriptor> cells, int originalIndex, int dropIndex)
        {
            // The offset is +1 when moving up and -1 when moving down, and each cell in the range
            // has the offset subtracted. For example, moving from 3 to 1 walks i = 2, then 1, and
            // raises those cells to 3 and 2.
            int offset = dropIndex > originalIndex ? 1 : -1;
            for (var i = originalIndex + offset; offset > 0 ? i <= dropIndex : i >= dropIndex; i += offset)
            {
                // ElementAt uses the Z-index value as a list position, which is only correct while
                // the indexes run from 0 with no gaps.
                var cell = cells.ElementAt(i);
                var oldValue = cell.AssociatedCell.ZIndex;
                cell.AssociatedCell.ZIndex -= offset;
                var newValue = cell.AssociatedCell.ZIndex;
                TrackCellChanges(cell, oldValue, newValue);
            }
        }
        #endregion Cell Z-Index
    }
}
