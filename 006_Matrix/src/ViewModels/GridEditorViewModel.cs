/*
 * Partial view model behind the grid editor. It keeps the editor's services, commands and
 * selection state, and turns each edit into EntityAction entries in per-kind trackers, each entry
 * tagged with the current SaveVersion. Edit handlers follow one pattern: call PreSaveUndoRedo, add
 * tracker entries, then call SaveUndoRedo(false). Grid property events pass through
 * Grid_PropertyChanged to OnGridPropertyChanged, which records nothing while undoRedoManager
 * disallows saving. Grid element changes are split so deletions go to deleteContainer in one batch
 * and every other change is logged. The trackers are created in InitParameters, so it must run
 * before any handler adds to them.
 */
using Autofac;
using FFImageLoading.Forms;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Editor;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

using sfTheme = Syncfusion.XForms.ComboBox;
using Grid = Matrix.Shared.Models.Grid;
using Cell = Matrix.Shared.Models.Cell;
using Matrix.Services;

namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Injected dependencies, assigned once in the constructor and readonly afterwards, so
        /// every command in this class works against the same service instances.
        /// </summary>
        private readonly INavigationService navigationService;
        private readonly IGridService gridService;
        private readonly IStructureSetService structureSetService;
        private readonly IContentService contentService;
        private readonly ICellService cellService;
        private readonly ICellContainerService cellContainerService;
        private readonly IExecutionPluginService executionPluginService;
        private readonly IConfigurationService configurationService;
        private readonly ICurrentStateService currentStateService;
        private readonly IFileService fileService;
        private readonly IUnitOfWork unitOfWork;
        private readonly IStyleService styleService;

        /// <summary>
        /// OnGridPropertyChanged calls isSavingEnabled on this without a null check, so it must be
        /// assigned before the grid raises any tracked property change.
        /// </summary>
        UndoRedoManager undoRedoManager;
        GridEditorView gridEditorViewInstance;
        bool updateDescriptors;
        Grid followJumpGrid;
        StateSnapshot CurrentStateSnapshot;
        StateSnapshot ToSaveOnDisposeSnapshot;

        private GridSpacingEnum selectedCellSpacing;
        private GridType selectedGridType;
        private Cell selectedCell;
        private bool _multipleSelectionEnabled;
        private ExecutionPlugin selectedCellExecutionPlugin;
        private ObservableCollection<Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition> selectedGridPositions;
        private ObservableCollection<Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition> selectedEmptyGridPositions;

        private ObservableCollection<CellContainerDescriptor> cellContainerDescriptors;

        private ExecutionPlugin selectedGridExecutionPlugin;

        /// <summary>
        /// New editors start in single-cell selection; SwitchSelectionTypeCommand is the entry
        /// point that changes the mode.
        /// </summary>
        private Matrix.View.Controls.SelectionMode currentSelectionMode = Matrix.View.Controls.SelectionMode.Single;

        private CellContainerDescriptor selectedCellContainerDescriptor;
        private ObservableCollection<object> selectedCellContainerDescriptors;
        private ObservableCollection<CellDescriptor> cellDescriptors;
        private ObservableCollection<CellDescriptor> localSelectedCellDescriptors;
        private CellDescriptor selectedCellDescriptor;
        /// <summary>
        /// Both text-plugin flags start false, so before the selected cell's plugins are inspected
        /// the editor treats it as having neither the read nor the write shortcut.
        /// </summary>
        private bool hasCellReadCellTextPlugin = false;
        private bool hasCellWriteCellTextPlugin = false;
        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it need no null
        /// guard before the first cell is selected.
        /// </summary>
        private string previousPluginTags_selectedCell = "";
        private bool isSpecialIControlDisplayed;
        private object currentControlConfigurationManager;
        private object currentCellDesignProvider;

        private bool isItemSelected;
        private bool isTextImageSelected;

        private bool isEditorPanelEnabled;
        private bool canAddCellContainers;
        private bool canPaste;

        private bool unsavedChangesPresent;
        private bool canUndo;
        private bool canRedo;
        private bool isCellFolderPanelEnabled;

        private List<CellDescriptor> selectedTextImages { get; set; }

        public byte[] PreviewImage { get; set; }
        private List<string> sourceImagesPathSaved { get; set; }
        private List<string> sourceImagesPathToRemove { get; set; }
        private bool isApllyingCellStyle { get; set; } = false;

        private string gridBackgroundImagePathSaved { get; set; }
        public List<string> GridBackgroundImagePathToRemove { get; set; }


        /// <summary>
        /// Created inline, so the suggestion list is never null, even before any image search runs.
        /// </summary>
        private ObservableCollection<TextImageSuggestion> imageSuggestions = new ObservableCollection<TextImageSuggestion>();

        #endregion

        #region Bindable commands

        public ICommand HomeCommand { get; private set; }
        public ICommand BackToGridsCommand { get; private set; }
        public ICommand PlayCurrentGrid { get; private set; }
        public ICommand AddDefaultCellContainerCommand { get; private set; }
        public ICommand AddCellContainerCommand { get; private set; }
        public ICommand AddCellFolderCommand { get; set; }
        public ICommand AddCellCommand { get; set; }
        public ICommand ConfigureSelectedContentCommand { get; set; }
        public ICommand SwitchSelectionTypeCommand { get; set; }
        public ICommand CopyCellContainerCommand { get; set; }
        public ICommand PasteCellContainerCommand { get; set; }
        public ICommand DeleteCellContainerCommand { get; set; }
        public ICommand DeleteCellCommand { get; set; }
        public ICommand AddRowsCommand { get; private set; }
        public ICommand AddColumnsCommand { get; private set; }
        public ICommand RemoveRowsCommand { get; private set; }
        public ICommand RemoveColumnsCommand { get; private set; }
        public ICommand DuplicateCommand { get; private set; }
        public ICommand CellSpacingCommand { get; private set; }
        public ICommand SaveAndScreenCommand { get; private set; }
        public ICommand UpdateSelectedCellCommand { get; private set; }
        public ICommand GoToPluginManagementViewCommand { get; private set; }
        public ICommand DeleteExecutionPluginCommand { get; private set; }
        public ICommand ShowExecutionPluginConfigInfoCommand { get; private set; }
        public ICommand FollowJumpCommand { get; private set; }
        public ICommand OpenBackgroundImagePopupCommand { get; private set; }
        public ICommand SetCellImageCommand { get; private set; }
        public ICommand RemoveCellImageCommand { get; private set; }
        public ICommand AddCellStyleCommand { get; private set; }
        public ICommand EditCellStyleCommand { get; private set; }
        public ICommand DeleteCellStyleCommand { get; private set; }
        public ICommand ApplyCellStyleToSelectedCellsCommand { get; private set; }
        public ICommand AddOrRemoveReadCellTextPluginCommand { get; private set; }
        public ICommand AddOrRemoveWriteCellTextPluginCommand { get; private set; }
        public ICommand UndoCommand { get; private set; }
        public ICommand RedoCommand { get; private set; }

        #endregion

        #region Custom Events

        // Define the event using EventHandler
        public event EventHandler<PropertyValueChangedEventArgs<object>> WorkingGridChanged;

        #endregion

        /// <summary>
        /// Only stores the services and builds the commands. No grid data is loaded and no trackers
        /// exist until InitParameters runs. SetCommands runs last, so every command property is set
        /// before the view can bind to it.
        /// </summary>
        public GridEditorViewModel(INavigationService navigationService, IGridService gridService, IStructureSetService structureSetService,
            IContentService contentService, ICellService cellService, ICellContainerService cellContainerService, IExecutionPluginService executionPluginService,
            IConfigurationService configurationService, ICurrentStateService currentStateService, IFileService fileService, IUnitOfWork unitOfWork, IGenericRepository<User> userRepository, IStyleService styleService)
            : base(navigationService, currentStateService, userRepository)
        {
            this.navigationService = navigationService;
            this.gridService = gridService;
            this.structureSetService = structureSetService;
            this.contentService = contentService;
            this.cellService = cellService;
            this.cellContainerService = cellContainerService;
            this.executionPluginService = executionPluginService;
            this.configurationService = configurationService;
            this.currentStateService = currentStateService;
            this.fileService = fileService;
            this.unitOfWork = unitOfWork;
            this.styleService = styleService;
            SetCommands();
        }

        #region Methods

        /// <summary>
        /// Existing descriptor, container, cell and copy collections are kept when they are
        /// non-null, so their items survive a re-init. GridExecutionPlugins and every tracker are
        /// always replaced, so any edits recorded but not saved are dropped. The undo, redo and
        /// unsaved flags are reset to match the empty trackers.
        /// </summary>
        private void InitParameters()
        {
            if (CellContainerDescriptors == null)
                CellContainerDescriptors = new();

            if (CellContainers == null)
                CellContainers = new();

            if (Cells == null)
                Cells = new();

            GridExecutionPlugins = new();

            // Keeping an existing copy list means containers copied before re-initialisation can
            // still be pasted afterwards.
            if (ContainersToCopy == null)
            {
                ContainersToCopy = new();
            }

            // Fresh trackers start a clean change log. This is why UnsavedChangesPresent can
            // safely be set to false just below.
            AfectedCellContainerTracker = new();
            AfectedCellsTracker = new();
            AfectedConfigurationsTracker = new();
            AfectedContentsTracker = new();
            AfectedExecutionPluginsTracker = new();
            AfectedCellDescriptorTracker = new();
            AfectedCellContainerDescriptorTracker = new();
            AfectedColumnsRowsTracker = new();
            AfectedGridPropertiesTracker = new();
            UnsavedChangesPresent = false;
            CanUndo = false;
            CanRedo = false;
        }

        /// <summary>
        /// Commands built on Matrix.Shared.ViewModels.Command await their async handlers.
        /// Xamarin.Forms.Command with an async lambda starts the work and returns from Execute
        /// before it finishes. Parameterless lambdas, as for selection switching, undo and redo,
        /// ignore any CommandParameter the view passes.
        /// </summary>
        private void SetCommands()
        {
            SaveAndScreenCommand = new Matrix.Shared.ViewModels.Command (async (sender) => await saveCommand(sender));
            
            AddDefaultCellContainerCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await addDefaultCellContainer(arg));

            AddCellContainerCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await addCellContainerCommand(arg));

            AddCellFolderCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await addCellFolderCommand(arg));

            AddCellCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await addCell(arg));

            ConfigureSelectedContentCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await configureSelectedContent(arg));

            SwitchSelectionTypeCommand = new Xamarin.Forms.Command(() => switchSelectionTypeCommand());

            // The copy command is routed through AddOrRemoveContainerElement, which receives the
            // bound argument unchanged.
            CopyCellContainerCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await AddOrRemoveContainerElement(arg));

            PasteCellContainerCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await pasteCellContainerCommand(arg));

            DeleteCellContainerCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await deleteCommand(arg));

            DeleteCellCommand = new Matrix.Shared.ViewModels.Command(async (arg) => await deleteCell(arg));

            HomeCommand = new Xamarin.Forms.Command(async (sender) => await goToHomeAsync(sender));

            BackToGridsCommand = new Xamarin.Forms.Command(async (sender) => await goBackToGridsAsync(sender));

            PlayCurrentGrid = new Xamarin.Forms.Command(async (sender) => await goToPlayerPlayStructureAsync(sender));

            UpdateSelectedCellCommand = new Xamarin.Forms.Command((newValue) => updateSelectedCell(newValue));

            GoToPluginManagementViewCommand = new Xamarin.Forms.Command((entity) => goToPluginManagementView(entity));

            DeleteExecutionPluginCommand = new Xamarin.Forms.Command((entity) => deleteExecutionPluginCommand(entity));

            ShowExecutionPluginConfigInfoCommand = new Xamarin.Forms.Command((arg) => SelectedCellExecutionPluginWorkItem_Tapped(arg));

            FollowJumpCommand = new Xamarin.Forms.Command((arg) => FollowJump(arg));

            OpenBackgroundImagePopupCommand = new Xamarin.Forms.Command((entity) => openBackgroundImagePopupCommand(entity));

            SetCellImageCommand = new Xamarin.Forms.Command((arg) => setCellImage(arg));

            RemoveCellImageCommand = new Xamarin.Forms.Command((arg) => removeCellImage(arg));

            AddCellStyleCommand = new Xamarin.Forms.Command((arg) => addCellStyle(arg));

            EditCellStyleCommand = new Xamarin.Forms.Command((arg) => editCellStyle(arg));

            DeleteCellStyleCommand = new Xamarin.Forms.Command((arg) => DeleteCellStyle(arg));

            ApplyCellStyleToSelectedCellsCommand = new Xamarin.Forms.Command((arg) => applyCellStyleToSelectedCells(arg));

            AddOrRemoveReadCellTextPluginCommand = new Xamarin.Forms.Command((arg) => AddOrRemoveReadCellTextPlugin(arg));

            AddOrRemoveWriteCellTextPluginCommand = new Xamarin.Forms.Command((arg) => AddOrRemoveWriteCellTextPlugin(arg));
            // Undo and redo take no argument; they act on whatever history undoRedoManager holds.
            UndoCommand = new Xamarin.Forms.Command(() => undoCommand());
            RedoCommand = new Xamarin.Forms.Command(() => redoCommand());
        }

        /// <summary>
        /// Only six grid properties are turned into undo entries; changes to any other property
        /// fall into the default branch and are not tracked. The old value comes from the event
        /// args and the new value is read back from the grid. For example, changing
        /// GridZoomPercentage from 100 to 150 forwards (100, 150, "GridZoomPercentage").
        /// </summary>
        private void Grid_PropertyChanged(object sender, CustomPropertyChangedEventArgs e)
        {
            Grid grid = sender as Grid;

            // A sender that is not a Grid is ignored, so nothing is recorded for it.
            if (grid == null)
                return;

            switch (e.PropertyName)
            {
                case nameof(grid.EntityBackgroundImage):
                    OnGridPropertyChanged(e.OldValue, grid.EntityBackgroundImage, nameof(grid.EntityBackgroundImage));
                    break;
                case nameof(grid.EntityBackgroundColor):
                    OnGridPropertyChanged(e.OldValue, grid.EntityBackgroundColor, nameof(grid.EntityBackgroundColor));
                    break;
                case nameof(grid.GridType):
                    OnGridPropertyChanged(e.OldValue, grid.GridType, nameof(grid.GridType));
                    break;
                case nameof(grid.SpacingType):
                    OnGridPropertyChanged(e.OldValue, grid.SpacingType, nameof(grid.SpacingType));
                    break;
                case nameof(grid.GridPosition):
                    OnGridPropertyChanged(e.OldValue, grid.GridPosition, nameof(grid.GridPosition));
                    break;
                case nameof(grid.GridZoomPercentage):
                    OnGridPropertyChanged(e.OldValue, grid.GridZoomPercentage, nameof(grid.GridZoomPercentage));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When undoRedoManager reports that saving is disabled, the change is discarded before
        /// PreSaveUndoRedo, so no partial step is opened. Otherwise the change becomes a single
        /// tracked step.
        /// </summary>
        private void OnGridPropertyChanged(object oldValue, object newValue, string paramName)
        {
            if (!undoRedoManager.isSavingEnabled())
                return;

            PreSaveUndoRedo();

            // The entry is keyed by property name, not by entity. A SpacingType change from A to B
            // is stored as Modified, "SpacingType", A, B, under the current SaveVersion, so undo
            // can restore A by name.
            AfectedGridPropertiesTracker.Add(new EntityAction<string>(EntityEditingStatus.Modified, paramName, oldValue, newValue, SaveVersion));
            SaveUndoRedo(false);
        }


        /// <summary>
        /// Deletions are handled first and as one batch. Only when at least one element has Deleted
        /// status is deleteContainer called, with all deleted elements in a single list. The
        /// remaining entries are then logged with their PrevData and NewData copied from the event.
        /// </summary>
        private void CustomGrid_GridElementsChanged(object sender, List<EntityAction<IGridElement>> e)
        {
            List<IGridElement> gridElements = e.Where(item => item.Status == EntityEditingStatus.Deleted).Select(item => item.Data).ToList();

            if (gridElements.Any())
                deleteContainer(gridElements);

            // Created and modified elements both pass this filter. Elements that are neither a
            // CellContainer nor a CellContainerDescriptor match no branch and are dropped.
            foreach (var item in e.Where(item => item.Status != EntityEditingStatus.Deleted))
            {
                // The type tests choose which trackers get the entry.
                if (item.Data is CellContainer container)
                {
                    AfectedCellContainerTracker.Add(new EntityAction<CellContainer>(item.Status, container, item.PrevData, item.NewData, SaveVersion));
                }
                else if (item.Data is CellContainerDescriptor descriptor)
                {
                    // A descriptor change is logged twice: once against its
                    // AssociatedCellContainer and once against the descriptor itself. Both entries
                    // carry the same previous and new data, so undo can restore either side.
                    AfectedCellContainerTracker.Add(new EntityAction<CellContainer>(item.Status, descriptor.AssociatedCellContainer, item.PrevData, item.NewData, SaveVersion));
                    AfectedCellContainerDescriptorTracker.Add(new EntityAction<CellContainerDescriptor> (item.Status, descriptor, item.PrevData, item.NewData, SaveVersion));
                    // The descriptor, and through it the container that Save stores, takes the grid's new position.
                    LoadState_ModifyCellContainerDescriptor(AfectedCellContainerDescriptorTracker.Last(), false);
                }
            }
        }
        /// <summary>
        /// Runs as async void between PreSaveUndoRedo and SaveUndoRedo, so the whole toggle becomes
        /// one undo step. When HasCellReadCellTextPlugin is true, every plugin is removed, a
        /// TextToSpeech plugin is created, and the originals are put back after it. When it is
        /// false, only the plugins that IsCellContainingSpecificPlugin finds for "ReadCellText" are
        /// removed.
        /// </summary>
        private async void AddOrRemoveReadCellTextPlugin(object arg)
        {
            PreSaveUndoRedo();

            if (HasCellReadCellTextPlugin)
            {
                #region projectName - TextToSpeech

                PluginWorkItem pluginWorkItemToGetExecutionPlugin = new PluginWorkItem
                {
                    Name = "TextToSpeech",
                    PluginNamespace = "Matrix.Shared.Plugins.Speak.SpeakPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Speak.SpeakViewModel"
                };

                #endregion

                #region projectName - Reading

                PluginWorkItem pluginWorkItemForMenuActions = new PluginWorkItem
                {
                    Header = "Reading",
                    Name = "ReadCellText",
                    ImagePath = "Reading.ReadCellText_white.png",
                    ImagePath2 = "Reading.ReadCellText_darkBlue.png",
                    ItemColor = "DarkOrange",
                    Description = "ReadCellTextDescription"
                };
                #endregion

                PluginManagementViewModel pluginManagementViewModel = App.Container.Resolve<PluginManagementViewModel>();
                // Reading ID into the discard dereferences SelectedCell, so a null selection
                // throws here, after PreSaveUndoRedo but before any plugin or tracker is touched.
                _ = SelectedCell.ID;

                TableSource<ExecutionPlugin> cellExecutionPlugins = SelectedCell.ExecutionPlugins;

                // ToList takes a snapshot before the loop below empties the cell. The re-add step
                // later iterates this copy, not the live collection.
                List<ExecutionPlugin> cloneExplugin = cellExecutionPlugins.ToList();

                List<Configuration> configurationsToDelete = new List<Configuration>();

                // Walks the list backwards so each Remove does not shift indices still to be
                // visited. For plugins [A, B], B is removed first, then A, and Deleted entries are
                // logged in that order.
                for (int i = cellExecutionPlugins.Count - 1; i >= 0; i--)
                {
                    ExecutionPlugin cep = cellExecutionPlugins[i];
                    // Only the first configuration of each plugin is collected and tracked. A
                    // plugin with no configurations adds a null entry to both lists.
                    Configuration cepConfiguration = cep.Configurations.FirstOrDefault();

                    configurationsToDelete.Add(cepConfiguration);

                    AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, cepConfiguration, SaveVersion));
                    AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted, cep, SaveVersion));

                    SelectedCell.ExecutionPlugins.Remove(cep);
                }

                // Any plugin this creation call places on the cell comes before the originals,
                // because they are re-added only after the call returns.
                ExecutionPlugin newExecutionPlugin = await CreateExecutionPluginToSelectedCell(pluginWorkItemToGetExecutionPlugin, pluginWorkItemForMenuActions, pluginManagementViewModel);

                // The new plugin's first configuration is tracked as Created alongside it,
                // mirroring the one-configuration-per-plugin pattern used in the removal loop.
                Configuration newConfiguration = newExecutionPlugin.Configurations.FirstOrDefault();

                AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, newExecutionPlugin, SaveVersion));
                AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, newConfiguration, SaveVersion));

                // Re-adds the snapshot in its original order and logs each plugin as Created. With
                // [A, B], the tracker for this SaveVersion then holds Deleted B, Deleted A,
                // Created N, Created A, Created B.
                foreach (var explugin in cloneExplugin)
                {
                    AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Created, explugin, SaveVersion));
                    SelectedCell.ExecutionPlugins.Add(explugin);
                }

                // The configurations removed above are logged again as Created, pairing each
                // earlier Deleted entry within the same SaveVersion.
                foreach (var config in configurationsToDelete)
                {
                    AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Created, config, SaveVersion));
                }

                // Replaces the ExecutionPlugins instance with a new TableSource holding the same
                // items. Code that compares the property by reference sees a change that the Add
                // and Remove calls alone would not cause.
                SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(SelectedCell.ExecutionPlugins);
            }
            else
            {

                // Returns the cell's plugins that match "ReadCellText". An empty result skips the
                // removal block, leaving the cell and trackers unchanged apart from the undo
                // bracket.
                List<ExecutionPlugin> executionPlugins = IsCellContainingSpecificPlugin(SelectedCell, "ReadCellText");

                if (executionPlugins.Count > 0)
                {
                    for (int i = executionPlugins.Count - 1; i >= 0; i--)
                    {
                        ExecutionPlugin explugin = executionPlugins[i];

                        AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted, explugin, SaveVersion));
                        // First() requires every matched plugin to have at least one
                        // configuration; a plugin without one throws InvalidOperationException
                        // here.
                        AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted, explugin.Configurations.First(), SaveVersion));

                        SelectedCell.ExecutionPlugins.Remove(explugin);
                        // The wrapper is rebuilt after each single removal, so each step leaves a
                        // fresh instance holding the remaining plugins.
                        SelectedCell.ExecutionPlugins = new TableSource<ExecutionPlugin>(SelectedCell.ExecutionPlugins);
                    }
                }
            }

            // The shortcut flags are recomputed from the cell's current plugins before
            // SaveUndoRedo closes the step, so the recorded state and the flags agree.
            SetCellPluginShortcutsBoolean(SelectedCell);
            SaveUndoRedo(false);
        }
        #endregion
    }
}
