using Autofac;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.IControls;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// The player view model.
    /// </summary>
    public class PlayerViewModel : BaseViewModel
    {
        #region Commands

        /// <summary>
        /// Gets the GoToGrids command, that navigates to the grids page.
        /// </summary>
        /// <value>
        /// The go to grids command.
        /// </value>
        public Command GoToGridsCommand { get; protected set; }

        /// <summary>
        /// Gets the <see cref="goToStructures(object)"/> command, that navigates to the <see cref="View.Editor.StructureSetsView"/>.
        /// </summary>
        /// <value>
        /// The go to structures command.
        /// </value>
        public Command GoToStructuresCommand { get; protected set; }

        /// <summary>
        /// Gets the EditGrid command, that navigates to the editor view of the selected grid.
        /// </summary>
        /// <value>
        /// The edit grid command.
        /// </value>
        public Command EditGridCommand { get; protected set; }

        /// <summary>
        /// Gets the CloseMatrix command, that closes the app.
        /// </summary>
        /// <value>
        /// The close app command.
        /// </value>
        public Command CloseMatrixCommand { get; protected set; }

        /// <summary>
        /// Gets the GoToSettings command, that navigates to the settings page.
        /// </summary>
        /// <value>
        /// The go to settings command.
        /// </value>
        public Command GoToSettingsCommand { get; protected set; }

        /// <summary>
        /// Gets PlaySelectionAudioFeedback command that plays a sound when a grid cell is selected.
        /// </summary>
        /// <value>
        /// The PlaySelectionAudioFeedback command.
        /// </value>
        public Command PlaySelectionAudioFeedbackCommand { get; protected set; }

        /// <summary>
        /// Gets SelectCell command that atomic selects a cell, updates the current cell, current content and executes its plugins.
        /// </summary>
        /// <value>
        /// The SelectCell command.
        /// </value>
        public Command SelectCellCommand { get; protected set; }

        /// <summary>
        /// Gets selection sounds media player used to play sounds associated with user selection actions.<br />
        /// This property is useful for stopping sounds associated with user selection actions.<br />
        /// The property value is null if no selection source sound is played by this media player.
        /// </summary>
        /// <value>
        /// The selection sounds media player.
        /// </value>
        public IMediaPlayer SelectionSoundsMediaPlayer { get; private set; }
        #endregion

        #region Fields and Properties

        /// <summary>
        /// The player service.
        /// </summary>
        public readonly IPlayerService PlayerService;

        /// <summary>
        /// The service for navigation between pages.
        /// </summary>
        public readonly INavigationService NavigationService;

        /// <summary>
        /// The services for <see cref="ICurrentStateService"/>.
        /// </summary>
        private readonly ICurrentStateService currentStateService;

        private readonly IGridService gridService;
        private readonly ICellService cellService;
        private readonly ICellContainerService cellContainerService;
        private readonly IStructureService structureService;
        private readonly IStructureSetService structureSetService;
        private readonly IExecutionPluginService executionPluginService;
        private readonly IConfigurationService configurationService;

        private readonly IGenericRepository<Models.StructureSet> structureSetRepository;
        private readonly IGenericRepository<Models.Grid> gridRepository;
        private readonly IGenericRepository<Models.CellContainer> cellContainerRepository;
        private readonly IGenericRepository<Cell> cellRepository;

        private IPageManager pageManager { get; set; }

        private string _gridID;
        /// <summary>
        /// Gets or sets the <see cref="Models.Grid.ID"/> property of <see cref="SelectedGrid"/>.
        /// </summary>
        /// <value>
        /// The grid identifier.
        /// </value>
        public string GridID
        {
            get => _gridID;
            // The ID arrives URI-escaped, for example from navigation, and is stored unescaped. A
            // null value throws.
            set => _gridID = Uri.UnescapeDataString(value);
        }

        private IEnumerable<object> _activeItems;
        /// <summary>
        /// Gets or sets the selected cell containers which will populate the view.
        /// </summary>
        /// <value>
        /// The selected cell containers.
        /// </value>
        public IEnumerable<object> ActiveItems
        {
            get => _activeItems;
            set => SetProperty(ref _activeItems, value);
        }

        private object _preselectedItem;
        /// <summary>
        /// Gets or sets the preselected item.
        /// </summary>
        /// <value>
        /// The preselected item.
        /// </value>
        public object PreselectedItem
        {
            get => _preselectedItem;
            set => SetProperty(ref _preselectedItem, value);
        }

        private object _selectedItem;
        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item <see cref="Models.CellContainer" /> of <see cref="Models.Cell" />.
        /// </value>
        public object SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private object _lastPressedItem;
        /// <summary>
        /// Gets or sets the last pressed item.
        /// </summary>
        /// <value>
        /// The last pressed item <see cref="Models.CellContainer" /> of <see cref="Models.Cell" />.
        /// </value>
        public object LastPressedItem
        {
            get => _lastPressedItem;
            set => SetProperty(ref _lastPressedItem, value);
        }

        /// <summary>
        /// Gets or sets the last cell that was selected.
        /// </summary>
        /// <value>
        /// The LastCellSelected <see cref="Models.Cell" />.
        /// </value>
        public Cell LastCellSelected { get; set; }

        private CellsScanModeEnum _selectedScanMode;
        /// <summary>
        /// Gets or sets the scan mode of the cells.
        /// </summary>
        /// <value>
        /// The scan mode of the cells.
        /// </value>
        public CellsScanModeEnum SelectedScanMode
        {
            get => _selectedScanMode;
            set => SetProperty(ref _selectedScanMode, value);
        }

        private GridInteractionType _selectedGridInteractionType;
        /// <summary>
        /// Gets or sets the Grid mode interaction.
        /// </summary>
        /// <value>
        /// The Grid mode interaction.
        /// </value>
        public GridInteractionType SelectedGridInteractionType
        {
            get => _selectedGridInteractionType;
            private set => SetProperty(ref _selectedGridInteractionType, value);
        }

        private ObservableCollection<GridInteractionType> _soundFeedbackEnabledGridInteractionTypes;
        /// <summary>
        /// Gets the enum values of the <see cref="GridInteractionType"/> enum for which the selection audio feedback is enabled according to user settings.
        /// </summary>
        /// <value>
        /// The <see cref="GridInteractionType"/> enum values for which the audio feedback is enabled according to user settings.
        /// </value>
        public ObservableCollection<GridInteractionType> SoundFeedbackEnabledGridInteractionTypes
        {
            get => _soundFeedbackEnabledGridInteractionTypes;
            set => SetProperty(ref _soundFeedbackEnabledGridInteractionTypes, value);
        }

        private bool _specialIControlsInputTransparent;
        /// <summary>
        /// Gets or sets the true if the inputs from the special IControls are transparent or false otherwise.
        /// </summary>
        /// <value>
        /// The true if the inputs from the special IControls are transparent or false otherwise.
        /// </value>
        public bool SpecialIControlsInputTransparent
        {
            get => _specialIControlsInputTransparent;
            set => SetProperty(ref _specialIControlsInputTransparent, value);
        }

        /// <summary>
        /// Occurs when toolbar action is requested.
        /// </summary>
        public event EventHandler ToolbarActionRequested;

        /// <summary>
        /// Occurs when a configured sensor key is pressed.
        /// </summary>
        public event EventHandler<AccessibilityButton> SensorPressed;

        private bool _isPauseActive;
        /// <summary>
        /// Determines if the cells preselection and IControls workflow is active.<br />
        /// It is interesting in some Matrix Settings modes to not preselect cells and trigger IControls.
        /// </summary>
        /// <value>The activity state of the cells preselection and IControls workflow.</value>
        /// <remarks><see langword="true"/> The cells preselection and IControls workflow is not active.<br /><see langword="false"/> The cells preselection and IControls workflow is active.</remarks>
        public bool IsPauseActive
        {
            get => _isPauseActive;
            protected set
            {
                bool oldValue = _isPauseActive;
                // The old value is captured before SetProperty, because the callback needs it
                // after the field has changed.
                SetProperty(ref _isPauseActive, value, nameof(IsPauseActive), () => OnIsPauseActiveChanged(oldValue, value));
            }
        }

        /// <summary>
        /// Occurs when <see cref="IsPauseActive"/> is changed.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<bool>> IsPauseActiveChanged;

        /// <summary>
        /// Determines the mode used by this view model when it is
        /// the data context of the player view of the editor.
        /// </summary>
        public MatrixSettingsPlugin.EditorPluginMode EditorPluginMode { get; internal set; }

        private int _selectionCount { get; set; }
        /// <summary>
        /// Gets the timer used to measure the elapsed time after the first cell selection since the selection count reaches 1.
        /// </summary>
        /// <value>
        /// The <see cref="System.Timers.Timer"/> object used to measure the elapsed time after the last cell selection.
        /// </value>
        private System.Timers.Timer _selectionClickTimer { get; set; }

        /// <summary>
        /// Gets the value indicating whether the <see cref="_selectionClickTimer"/> is running.
        /// </summary>
        /// <value><see langword="true"/> if the <see cref="_selectionClickTimer"/> is running; otherwise, <see langword="false"/>.</value>
        private bool _isTimerRunning { get; set; }

        /// <summary>
        /// Gets the current user settings.
        /// </summary>
        public UserSettings currentUserSettings => currentStateService?.CurrentUserSettings;

        /// <summary>
        ///  Gets the keyButton value used to activate the Toolbar.
        /// </summary>
        /// <value>A string value which represents the F4 key, defined as the default toolbar activator key.</value>
        public string ToolbarKeyButton { get; private set; } = "F4";

        #region Events and Raisers
        /// <summary>
        /// Occurs before the displayed cell changes.
        /// </summary>
        public static event EventHandler<string> CellChange;
        /// <summary>
        /// Occurs before the grid changes.
        /// </summary>
        public static event EventHandler<string> GridChange;
        /// <summary>
        /// Occurs before the structure set changes.
        /// </summary>
        public static event EventHandler<string> StructureSetChange;
        /// <summary>
        /// Occurs before the displayed cell of a cell container changes.
        /// </summary>
        public static event EventHandler<string[]> BrowseCellChange;
        /// <summary>
        /// Occurs after the displayed cell changed.
        /// </summary>
        public static event EventHandler<string> CellChanged;
        /// <summary>
        /// Occurs after the grid changed.
        /// </summary>
        public static event EventHandler<string> GridChanged;
        /// <summary>
        /// Occurs when the grid appeared.
        /// </summary>
        public static event EventHandler<string> GridAppeared;
        /// <summary>
        /// Occurs after the structure set changed.
        /// </summary>
        public static event EventHandler<string> StructureSetChanged;
        /// <summary>
        /// Occurs after the displayed cell of a cell container changed.
        /// </summary>
        public static event EventHandler<string[]> BrowseCellChanged;

        #endregion

        #region Property StructureSet
        private StructureSet selectedStructureSet;
        /// <summary>
        /// The selected structure set.
        /// </summary>
        public StructureSet SelectedStructureSet
        {

            get { return selectedStructureSet; }
            set
            {
                SetProperty(ref selectedStructureSet, value, "selectedStructureSet", () =>
                {
                    currentStateService.SetCurrentStructureSet(value);
                });
            }

        }
        #endregion

        #region Property Structure
        private Structure selectedStructure;
        /// <summary>
        /// The selected structure.
        /// </summary>
        public Structure SelectedStructure
        {

            get { return selectedStructure; }
            set
            {
                SetProperty(ref selectedStructure, value, "selectedStructure", () =>
                {
                    currentStateService.SetCurrentStructure(value);
                });
            }

        }
        #endregion

        #region Property Grid
        private Grid selectedGrid;
        /// <summary>
        /// The selected grid.
        /// </summary>
        public Grid SelectedGrid
        {

            get { return selectedGrid; }
            set
            {
                SetProperty(ref selectedGrid, value, "SelectedGrid", () =>
                {
                    currentStateService.SetCurrentGrid(value);
                });
            }

        }
        #endregion

        #region Property SpacingType
        private string spacingType;
        /// <summary>
        /// The grid cell spacing type.
        /// </summary>
        public string SpacingType
        {
            get { return spacingType; }
            set { SetProperty(ref spacingType, value); }
        }
        #endregion

        #region Property CellContainer
        private ObservableCollection<CellContainer> cellContainers;
        /// <summary>
        /// The collection of cell containers in the grid of cells.
        /// </summary>
        public ObservableCollection<CellContainer> CellContainers
        {
            get { return cellContainers; }
            set { SetProperty(ref cellContainers, value); }
        }

        private CellContainer selectedCellContainer;
        /// <summary>
        /// The selected cell container .
        /// </summary>
        public CellContainer SelectedCellContainer
        {

            get { return selectedCellContainer; }
            set
            {
                SetProperty(ref selectedCellContainer, value, "SelectedCellContainer", () =>
                {
                    currentStateService.SetCurrentCellContainer(value);
                });
            }

        }
        #endregion

        #region Property Cell
        private Cell selectedCell;
        /// <summary>
        /// The selected cell.
        /// </summary>
        public Cell SelectedCell
        {

            get { return selectedCell; }
            set
            {
                SetProperty(ref selectedCell, value, "SelectedCell", () =>
                {
                    currentStateService.SetCurrentCell(value);
                });
            }

        }
        #endregion

        #endregion Fields and Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerViewModel"/> class.
        /// </summary>
        /// <param name="gridService">The instance of grid service.</param>
        /// <param name="cellService">The instance of cell service.</param>
        public PlayerViewModel(INavigationService navigationService, ICurrentStateService currentStateService, IGridService gridService, ICellService cellService, ICellContainerService cellContainerService,
            IStructureService structureService, IStructureSetService structureSetService, IExecutionPluginService executionPluginService, IConfigurationService configurationService, IGenericRepository<Models.StructureSet> structureSetRepository,
            IGenericRepository<Models.Grid> gridRepository, IGenericRepository<Models.CellContainer> cellContainerRepository, IGenericRepository<Cell> cellRepository)
        {
            NavigationService = navigationService;
            this.currentStateService = currentStateService;
            this.gridService = gridService;
            this.cellService = cellService;
            this.cellContainerService = cellContainerService;
            this.structureService = structureService;
            this.structureSetService = structureSetService;
            this.executionPluginService = executionPluginService;
            this.configurationService = configurationService;
            this.structureSetRepository = structureSetRepository;
            this.gridRepository = gridRepository;
            this.cellContainerRepository = cellContainerRepository;
            this.cellRepository = cellRepository;
            this.pageManager = DependencyService.Get<IPageManager>();

            SoundFeedbackEnabledGridInteractionTypes = new ObservableCollection<GridInteractionType>();

            GoToGridsCommand = new Command(a => { goToGrids(a); });
            GoToStructuresCommand = new Command(a => { goToStructures(a); });
            EditGridCommand = new Command(a => { editGrid(a); });
            GoToSettingsCommand = new Command(a => { goToSettings(a); });
            CloseMatrixCommand = new Command(a => { closeMatrix(a); });
            PlaySelectionAudioFeedbackCommand = new Command(a => PlaySelectionAudioFeedback());

            // The command is refused while IsBusy is true. SelectCell sets and clears it.
            SelectCellCommand = new Command(async c => await SelectCell(c as Cell), _ => !IsBusy);

            this.PlayerService = AppViewModel.App.PlayerService;
            this.PlayerService.CurrentContentManagers = new ObservableCollection<ContentManager>();
            this.PlayerService.LoadedIControlHelpers ??= new ObservableCollection<Matrix.View.Controls.IControls.IControlHelperBase>();

            // Phone helpers are created only when the user enables phone use. The email helper is
            // always created, and all three are reused across player instances.
            if (PlayerService.CurrentPhoneHelper == null && currentUserSettings.UsePhone)
            {
                PlayerService.CurrentPhoneHelper = new Matrix.View.Controls.IControls.Phone.PhoneHelper();
            }
            if (PlayerService.CurrentPhoneCallsHelper == null && currentUserSettings.UsePhone)
            {
                PlayerService.CurrentPhoneCallsHelper = new Matrix.View.Controls.IControls.Phone.Calls.PhoneCallsHelper();
            }
            if (PlayerService.CurrentEmailsHelper == null)
            {
                PlayerService.CurrentEmailsHelper = new Matrix.View.Controls.IControls.DEmail.EmailsHelper();
            }
        }

        private void UserSettingsViewModel_UserSettingsViewOpen(object sender, EventArgs e)
        {
            // The main page is marked busy and key-up listening stops while the settings view is
            // open, so keys typed there do not drive the player.
            Xamarin.Forms.Application.Current.MainPage.IsBusy = true;
            PlayerService.StopListeningForKeyUp();
        }

        private void UserSettingsViewModel_UserSettingsViewClosed(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.MainPage.IsBusy = false;
            PlayerService.StartListeningForKeyUp();
        }

        private void CurrentStateService_UserSettingsChanged(object sender, PropertyValueChangedEventArgs<UserSettings> e)
        {
            // Handlers move from the old settings object to the new one. Both old and new values
            // are assumed non-null.
            e.OldValue.PropertyChanged -= UserSettings_PropertyChanged;
            e.NewValue.PropertyChanged += UserSettings_PropertyChanged;

            // Removing before adding keeps exactly one subscription even if this runs more than
            // once.
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed += UserSettingsViewModel_UserSettingsViewClosed;

            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewOpen -= UserSettingsViewModel_UserSettingsViewOpen;
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewOpen += UserSettingsViewModel_UserSettingsViewOpen;
        }

        /// <summary>
        /// Initializes the asynchronous data from a specific Grid.
        /// </summary>
        /// <returns> The Task.</returns>
        public override async Task InitializeAsync(object parameter)
        {
            if (parameter != null)
            {
                await InitializeData(parameter.ToString());
            }
            else
            {
                // Without a parameter, the grid already current in the state service is loaded.
                await InitializeData(currentStateService.CurrentGrid.ID);
            }
        }

        #region Methods

        /// <summary>
        /// Initializes the view elements.
        /// </summary>
        protected async Task<Models.Grid> InitializeData(string gridID)
        {

            //Get grid from database
            SelectedGrid = await gridService.GetByIdWithFirstCascadeAsync(gridID);
            // A missing grid shows the jump error and returns null before any view setup.
            if (SelectedGrid == null)
            {
                await DisplayErrorNotExistingTargetIdToJump();
                return null;
            }
            if (SelectedGrid.GridType == GridType.ComputerControl)
            {
                await pageManager.SetComputerControlView(SelectedGrid);
            }
            else if (SelectedGrid.GridType == GridType.Standard)
            {
                // Failures while switching to full screen or resetting click status are ignored,
                // so the grid still loads.
                try
                {
                    pageManager.SetFullScreenView();
                    PlayerService.ResetClickStatus();
                }
                catch (Exception e) { }
            }
            ConsoleLinker.Instance.SetIsComputerControlGrid(SelectedGrid.GridType == GridType.ComputerControl);

            //Get/Load grid's cell containers
            this.CellContainers = SelectedGrid.CellContainers;

            this.SpacingType = SelectedGrid.SpacingType;

            //Get/Load grid's execution plugins
            var executionPlugins = await executionPluginService.GetListByEntityId(gridID);
            foreach (var gridExecutionPlugin in executionPlugins)
            {
                var exPlConfigurations = await configurationService.GetConfigurationsByExecutionPluginIdAsync(gridExecutionPlugin.ID); ;
                gridExecutionPlugin.Configurations = new TableSource<Configuration>(exPlConfigurations);
            }
            //Order execution plugins by creation date
            SelectedGrid.ExecutionPlugins = new TableSource<ExecutionPlugin>(executionPlugins.OrderBy(x => x.CreationDate));

            return SelectedGrid;
        }

        public async Task HandleOnAppearing() 
        {
            //Set Current Grid
            currentStateService.SetCurrentGrid(SelectedGrid);

            // This call is not awaited, so the structure and structure set may be assigned after
            // the rest of this method has run.
            AssignCurrentStructureAndSetFromGrid(SelectedGrid);
            //Set if the app is displaying the player view
            AppViewModel.App.IsPlayer = true;

            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed += UserSettingsViewModel_UserSettingsViewClosed;
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewOpen += UserSettingsViewModel_UserSettingsViewOpen;
            currentStateService.UserSettingsChanged += CurrentStateService_UserSettingsChanged;
            // The settings instance's PropertyChanged is subscribed here, so it must be
            // unsubscribed in HandleGridChanged. Otherwise the old page keeps reacting to settings
            // changes.
            currentUserSettings.PropertyChanged += UserSettings_PropertyChanged;

            JumpPlugin.CellChanging += JumpPlugin_CellChanging;
            JumpPlugin.GridChanging += this.GridChanging;
            JumpPlugin.StructureSetChanging += StructureSetChanging;
            JumpPlugin.BrowseCellChanging += this.BrowseCellChanging;

            // The backing field is set directly here without notifying. The property assignment
            // below raises the change notification.
            _selectedScanMode = currentUserSettings.CurrentScanMode;

            EditorPluginMode = new MatrixSettingsPlugin.EditorPluginMode(false, default);

            SelectedGridInteractionType = currentUserSettings.GridInteractionType;
            InitSpecialIControlsInputTransparent(currentStateService.CurrentUserSettings.GridInteractionType);

            //Initialize SelectedScanMode
            SelectedScanMode = currentStateService.CurrentUserSettings.CurrentScanMode;

            //Initialize SoundFeedbackEnabledGridInteractionTypes
            RefreshSoundFeedbackEnabledGridInteractionTypes(currentStateService.CurrentUserSettings);
        }

        /// <summary>
        /// Changes the structure set when requested by the jump plugin and loads the starting grid of its first structure.
        /// </summary>
        /// <param name="structureSetID">The ID of the target structure set.</param>
        private async void StructureSetChanging(object sender, string structureSetID)
        {
            // The current set is pushed before the target is checked. A failed jump still leaves
            // an entry on the tracker.
            JumpPlugin.JumpToStructureSetTracker.Push(currentStateService.CurrentStructureSet.ID);

            //Get current structure set if its really in our app.
            var structureSet = await structureSetRepository.GetByIdAsync(structureSetID);
            // A structure set belonging to another user is treated like a missing one, so jumps
            // cannot cross users.
            if (structureSet == null || structureSet.User_ID != currentStateService.CurrentUser.ID)
            {
                await DisplayErrorNotExistingTargetIdToJump();
                return;
            }

            SelectedStructureSet = structureSet;
            //Set the structureSet's first structure to be the current structure
            SelectedStructure = (await structureService.GetStructuresByStructureSetIdAsync(structureSetID)).FirstOrDefault();
            if (SelectedStructure is null)
            {
                //This message must never appear, there must be one structure at least.
                await MainPage.DisplayAlert("Error", "Structure not found", "Ok");
                return;
            }
            var gridsInStructure = await gridService.GetListByStructureIdAsync(SelectedStructure.ID);

            //Grids has to exist. They wouldn't exists if the structure has existed
            if (!gridsInStructure.Any())
            {
                return;
            }

            OnStructureSetChange(structureSetID);
            // The handler detaches itself before switching grids. Navigation builds a new player
            // whose own HandleOnAppearing subscribes again, so keeping this one would handle the
            // next set jump twice.
            JumpPlugin.StructureSetChanging -= StructureSetChanging;

            //call Grids changing so the Player now will load the first Grid of this structure
            var dependentGrid = gridsInStructure.FirstOrDefault(gr => gr.IsStartingGrid);
            // The grid flagged as starting grid is preferred. Otherwise the first grid returned
            // for the structure is used.
            if (dependentGrid != null)
            {
                GridChanging(this, dependentGrid.ID);
            }
            else
            {
                GridChanging(this, gridsInStructure.First().ID);
            }

            OnStructureSetChanged(structureSetID);
        }

        /// <summary>
        /// Dispose of all contentManagers displayed in the Player.
        /// </summary>
        protected bool DisposeViewElements(ObservableCollection<ContentManager> displayedElements)
        {
            var isDisposed = false;

            try
            {
                if (displayedElements != null && displayedElements.Any())
                {
                    // A forced collection runs first to free memory before the controls are
                    // disposed.
                    GC.Collect();//Call it before diposing to free memory

                    var currentDispDisplayedIList = displayedElements.Count();


                    // The list is walked from the last index down to zero, so it is not modified
                    // while being indexed forward.
                    while (currentDispDisplayedIList-- > 0)
                    {
                        var currentContentManager = displayedElements[currentDispDisplayedIList];
                        //call explicitly the Iview "Dispose Method"
                        if (currentContentManager != null && currentContentManager.CurrentControl != null)//Not each contentManager has its control
                        {
                            // For these control types the content manager's children are cleared
                            // before Dispose, so the view tree no longer holds the control.
                            if (currentContentManager.CurrentControl is DBrowser || currentContentManager.CurrentControl is View.Controls.IControls.DPrediction.DPrediction || currentContentManager.CurrentControl is View.Controls.IControls.DDocs.DDocs ||
                                currentContentManager.CurrentControl is View.Controls.IControls.DCamera.DCamera || currentContentManager.CurrentControl is View.Controls.IControls.DPdfReader.PdfReader.PdfReader || currentContentManager.CurrentControl is View.Controls.IControls.Photos.Photo.Photo
                                || currentContentManager.CurrentControl is View.Controls.IControls.PhotoSlide.PhotoSlide || currentContentManager.CurrentControl is BrowserSearchArea || currentContentManager.CurrentControl is View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer || currentContentManager.CurrentControl is View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer
                                || currentContentManager.CurrentControl is View.Controls.IControls.DEmail.EmailReader.EmailReader)
                            {
                                //remove any dependency to manipulate it with Garbage Collector.
                                currentContentManager.Children.Clear();
                            }
                            // Controls that implement IBackgroundOperation are not disposed here.
                            // HandlePlayerExit releases them through
                            // DisposeLoadedBackgroundOperationIControls.
                            if (currentContentManager.CurrentControl is IBackgroundOperation == false)//Verify if the iControl is a new instance
                            {
                                currentContentManager.CurrentControl.Dispose();
                            }
                        }

                    }
                }
                // True also when the list is null or empty. False only when disposing threw, and
                // then controls after the failing one stay undisposed.
                isDisposed = true;
            }
            catch (Exception ex)
            {
                isDisposed = false;
            }
            return isDisposed;
        }

        public async void GridChanging(object sender, string gridID)
        {
            // The grid being left is pushed even when the target grid does not exist.
            JumpPlugin.JumpToGridTracker.Push(currentStateService.CurrentGrid.ID);

            Models.Grid grid = await gridRepository.GetByIdAsync(gridID);
            if (grid == null)
            {
                await DisplayErrorNotExistingTargetIdToJump();
                return;
            }

            // Displayed controls are disposed and cleared before navigating, so the new player
            // page starts with an empty content manager list.
            DisposeViewElements(PlayerService.CurrentContentManagers);
            PlayerService.CurrentContentManagers.Clear();

            // Deactivating Eye Tracker Images
            ConsoleLinker.Instance.SendEyeTrackerImgData(false);

            OnGridChange(gridID);

            await NavigationService.NavigateTo<Matrix.View.Player.PlayerPlayStructure>(() =>
           {
               // The factory builds a new player page for the target grid. The grid ID is passed
               // both to the factory and as the navigation parameter.
               return Matrix.View.Player.PlayerPlayStructure.CreateInstance(gridID);
           }, gridID);

            // OnGridChanged also runs HandleGridChanged, which removes this instance's
            // subscriptions after the new page is shown.
            OnGridChanged(gridID);
        }

        private void JumpPlugin_CellChanging(object sender, string cellID)
        {
            OnCellChange(cellID);
            // The jump targets whichever container is currently selected. HandleGridChanged sets
            // it to null, so a cell jump before a new selection throws.
            SelectedCellContainer.DisplayedCellID = cellID;
            OnCellChanged(cellID);
        }

        private async void BrowseCellChanging(object sender, string[] parameters)
        {
            // Parameters are the container ID followed by the cell ID. Shorter arrays throw.
            string cellContainerID = parameters[0];
            string cellID = parameters[1];

            //Check if the cellContainer exists in current grid
            var cellContainer = cellContainers.FirstOrDefault(a => a.ID == cellContainerID);
            if (cellContainer == null)
            {
                await DisplayErrorNotExistingTargetIdToJump();
                return;
            }

            OnBrowseCellChange(cellContainerID, cellID);
            cellContainer.DisplayedCellID = cellID;
            OnBrowseCellChanged(cellContainerID, cellID);

        }

        protected void OnCellChange(string cellID)
        {
            CellChange?.Invoke(this, cellID);
        }

        protected void OnGridChange(string gridID)
        {
            GridChange?.Invoke(this, gridID);
        }

        protected void OnStructureSetChange(string structureSetID)
        {
            StructureSetChange?.Invoke(this, structureSetID);
        }

        protected void OnBrowseCellChanged(string cellContainerID, string cellID)
        {
            var param = new string[] { cellContainerID, cellID };
            BrowseCellChanged?.Invoke(this, param);
        }

        protected void OnCellChanged(string cellID)
        {
            CellChanged?.Invoke(this, cellID);
        }

        protected void OnGridChanged(string gridID)
        {
            GridChanged?.Invoke(this, gridID);

            // Handle tasks associated with the actions performed when the grid is changed
            HandleGridChanged();
        }

        public void OnGridAppeared(string gridID)
        {
            GridAppeared?.Invoke(this, gridID);
        }

        protected void OnStructureSetChanged(string structureSetID)
        {
            StructureSetChanged?.Invoke(this, structureSetID);
        }

        protected void OnBrowseCellChange(string cellContainerID, string cellID)
        {
            var param = new string[] { cellContainerID, cellID };
            BrowseCellChange?.Invoke(this, param);
        }
        /// <summary>
        /// Closes the MatrixApp
        /// </summary>
        /// <param name="parameter"> The command parameter.</param>
        private void closeMatrix(object parameter)
        {
            pageManager.CloseCurrentApp(false);
        }

        /// <summary>
        /// Navigates to the grids view.
        /// </summary>
        /// <param name="parameter"> The command parameter.</param>
        private async void goToGrids(object parameter)
        {
            AppViewModel.App.IsPlayer = false;
            await NavigationService.NavigateTo<Matrix.View.Editor.GridsView>(() => new View.Editor.GridsView(), null);
            pageManager.SetFullScreenView();
        }

        /// <summary>
        /// This method is used to Navigate to the structure sets view.
        /// </summary>
        /// <param name="parameter">The command parameter<see cref="object"/>.</param>
        private async void goToStructures(object parameter)
        {
            AppViewModel.App.IsPlayer = false;
            await NavigationService.NavigateTo<Matrix.View.Editor.StructureSetsView>(() => new View.Editor.StructureSetsView(), null);
            pageManager.SetFullScreenView();
        }

        /// <summary>
        /// This method is used to Navigate to the grid's Editor.
        /// </summary>
        /// <param name="parameter">The command parameter<see cref="object"/>.</param>
        private async void editGrid(object parameter)
        {
            AppViewModel.App.IsPlayer = false;
            await NavigationService.NavigateTo<Matrix.View.Editor.GridEditorView>(() => new View.Editor.GridEditorView(), null);
            pageManager.SetFullScreenView();
        }

        /// <summary>
        /// This method is used to Navigate to the Settings view.
        /// </summary>
        /// <param name="parameter">The command parameter<see cref="object"/>.</param>
        private async void goToSettings(object parameter)
        {
            AppViewModel.App.IsSettingsOpenedFromPlayer = true;
            await NavigationService.ShowRGPopupAsync<Matrix.View.Popup.SettingsPopup>(new Matrix.View.Popup.SettingsPopup(currentStateService.CurrentUser.ID));
        }

        /// <summary>
        /// Initializes the <see cref="SoundFeedbackEnabledGridInteractionTypes"/>.
        /// </summary>
        /// <param name="currentUserSettings">The current user settings used to <see cref="RefreshSoundFeedbackEnabledGridInteractionTypes">refresh</see> the value of this property.</param>
        public void RefreshSoundFeedbackEnabledGridInteractionTypes(UserSettings currentUserSettings)
        {
            if (currentUserSettings is null || SoundFeedbackEnabledGridInteractionTypes is null)
            {
                return;
            }

            SoundFeedbackEnabledGridInteractionTypes.Clear();
            if (currentUserSettings.IsTouchAndMouseAudioFeedbackEnabled)
            {
                SoundFeedbackEnabledGridInteractionTypes.Add(GridInteractionType.TouchAndMouse);
            }
            if (currentUserSettings.IsManualScanAudioFeedbackEnabled)
            {
                SoundFeedbackEnabledGridInteractionTypes.Add(GridInteractionType.ManualScan);
            }
            if (currentUserSettings.IsAutoScanAudioFeedbackEnabled)
            {
                SoundFeedbackEnabledGridInteractionTypes.Add(GridInteractionType.AutoScan);
            }
            if (currentUserSettings.IsEyeTrackingAudioFeedbackEnabled)
            {
                SoundFeedbackEnabledGridInteractionTypes.Add(GridInteractionType.Tracker);
            }
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is UserSettings userSettings))
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(UserSettings.GridInteractionType):
                    SelectedGridInteractionType = currentStateService.CurrentUserSettings.GridInteractionType;
                    InitSpecialIControlsInputTransparent(SelectedGridInteractionType);
                    break;
                case nameof(UserSettings.CurrentScanMode):
                    SelectedScanMode = currentStateService.CurrentUserSettings.CurrentScanMode;
                    break;
                case nameof(UserSettings.IsTouchAndMouseAudioFeedbackEnabled):
                case nameof(UserSettings.IsManualScanAudioFeedbackEnabled):
                case nameof(UserSettings.IsAutoScanAudioFeedbackEnabled):
                case nameof(UserSettings.IsEyeTrackingAudioFeedbackEnabled):
                    RefreshSoundFeedbackEnabledGridInteractionTypes(userSettings);
                    break;
            }
        }

        /// <summary>
        /// Sets the <see cref="ActiveItems"/>.
        /// </summary>
        public void SetActiveItems()
        {
            //set active items
            List<object> activeItems = null;
            // When no grid is selected, ActiveItems keeps its previous value. When the grid has no
            // containers, it becomes an empty list.
            if (SelectedGrid != null)
            {
                var cellContainers = CellContainers;
                if (cellContainers != null)
                {
                    if (activeItems == null)
                    {
                        activeItems = new List<object>();
                    }

                    var nonSpecialIControlsList = Application.Current.Resources["NonSpecialIControlsList"] as IEnumerable<object>;
                    //add cellContainers to active items list
                    foreach (var cellContainer in cellContainers)
                    {
                        if (cellContainer == null)
                        {
                            continue;
                        }

                        CellContainer container = cellContainer;
                        // Only the first content of the first cell decides whether a container is
                        // active. Containers with no cells or no contents are always added.
                        if (container.Cells != null && container.Cells?.Count > 0)
                        {
                            Cell cell = container.Cells[0];
                            if (cell != null && cell.Contents != null && cell.Contents?.Count > 0)
                            {
                                Content content = cell.Contents[0];
                                // A first content whose type is not in the NonSpecialIControlsList
                                // resource counts as a special IControl. Its container is left out
                                // of the active items.
                                if (!nonSpecialIControlsList.Contains(content.ContentType))
                                {
                                    //the cell has a special iControl.
                                    continue;
                                }
                                //check if blocked IControl
                                if (!string.IsNullOrWhiteSpace(content.Value))
                                {
                                    // Content values are read as JSON for the blocked flag. A
                                    // non-JSON value throws here and ends the whole method.
                                    BlockableIControlConfiguration configuration = JsonConvert.DeserializeObject<BlockableIControlConfiguration>(content.Value);
                                    if (configuration != null && configuration?.IsBlocked == true)
                                    {
                                        //the iControl has been blocked by the content developer.
                                        continue;
                                    }
                                }
                            }
                        }

                        activeItems.Add(cellContainer);
                    }
                }
                else
                {
                    activeItems = new List<object>();
                }
                ActiveItems = activeItems;
            }
        }

        /// <summary>
        /// Plays the sound associated with the selection action performed on the grid cell.
        /// </summary>
        public void PlaySelectionAudioFeedback()
        {
            // A sound plays only when the current interaction type is among those enabled in user
            // settings.
            if (SoundFeedbackEnabledGridInteractionTypes is null
                || SoundFeedbackEnabledGridInteractionTypes.Count == 0
                || !SoundFeedbackEnabledGridInteractionTypes.Contains(SelectedGridInteractionType))
            {
                return;
            }

            AppViewModel.App.SoundPlayer.PlaySound("Tap");
        }

        /// <summary>
        /// Determines key pressed on the active page.
        /// </summary>
        /// <param name="key">The pressed key.</param>
        public void OnKeyPressed(string key)
        {
            //Check Toolbar button
            if (key == ToolbarKeyButton)
            {
                //Fire event to activate Toolbar.
                ToolbarActionRequested?.Invoke(this, EventArgs.Empty);
            }

            //Check sensor configuration buttons
            var pressedSensor = getPressedSensor(key);
            if (pressedSensor != null)
            {
                SensorPressed?.Invoke(this, pressedSensor);
            }
        }

        /// <summary>
        /// Gets the pressed shortcut key by comparing the key text.
        /// The key is checked based on the <see cref="SelectedGridInteractionType"/> of users and <see cref="ToolbarKeyButton"/>.
        /// </summary>
        /// <param name="sensorKey">The key string of the sensor key.</param>
        /// <returns>The referenced sensor, used for its input key, corresponding to related user settings.</returns>
        private AccessibilityButton getPressedSensor(string sensorKey)
        {
            //Initialize sensor
            AccessibilityButton accSensor = null;
            // The pause state is read from the app-wide player view model, not from this instance.
            var isPauseActive=AppViewModel.App.PlayerVM.IsPauseActive;
            if (currentUserSettings != null)
            {
                // Buttons are reloaded on every key press, so changes to the settings are picked
                // up without resubscribing.
                currentUserSettings.ReloadAccessibilityButtons();

                switch (SelectedGridInteractionType)
                {
                    case GridInteractionType.ManualScan:
                        var modeButton = currentUserSettings.AccessibilityButtonsList?.FirstOrDefault(b => b.ButtonKeyValue == sensorKey);
                        if (modeButton != null)
                        {
                            // In manual scan with pause active, only the Select action gets
                            // through. Any other mapped key returns no sensor.
                            if(isPauseActive&&modeButton.ActionValue != AccessibilityButtonAction.Select)
                            {
                                accSensor = null;
                                break;
                            }
                            accSensor = modeButton;
                        }
                        break;
                    case GridInteractionType.AutoScan:
                        if (currentUserSettings.SensorAutoScanSelectionButton.ButtonKeyValue == sensorKey)
                        {
                            accSensor = currentUserSettings.SensorAutoScanSelectionButton;
                        }
                        break;
                    case GridInteractionType.Tracker:
                        //Take into consideration the Click method configured.
                        if (currentUserSettings.OcularParameters?.TrackingClick == OcularSelection.Sensor)
                        {
                            if (currentUserSettings.SensorEyeTrackingSelectionButton.ButtonKeyValue == sensorKey)
                            {
                                accSensor = currentUserSettings.SensorEyeTrackingSelectionButton;
                            }
                        }
                        break;
                }
            }

            return accSensor;
        }

        /// <summary>
        /// Set the activity state of the cells preselection and IControls workflow.
        /// </summary>
        /// <param name="isActive">The state to set for the cells preselection and IControls workflow.</param>
        public void SetIsPauseActive(bool isActive)
        {
            IsPauseActive = isActive;
        }

        /// <summary>
        /// Raises the <see cref="IsPauseActiveChanged"/> event.
        /// </summary>
        /// <param name="isPauseActiveChangedEventArgs">An object containing the values that <see cref="IsPauseActive"/> had before changing and have now as changed.</param>
        private void RaiseIsPauseActiveChanged(PropertyValueChangedEventArgs<bool> isPauseActiveChangedEventArgs = null)
        {
            IsPauseActiveChanged?.Invoke(this, isPauseActiveChangedEventArgs);
        }

        /// <summary>
        /// Handles the <see cref="PlayerViewModel.IsPauseActive"/> property changed event.
        /// </summary>
        private void OnIsPauseActiveChanged(bool oldValue, bool newValue)
        {
            // Avoid Focus on pre-selected cell container become stuck when activity state of the cells preselection workflow becomes disabled.
            if (newValue)
            {
                PlayerService.ResetClickStatus();
            }

            var isPauseActiveChangedEventArgs = new PropertyValueChangedEventArgs<bool>(oldValue, newValue);
            RaiseIsPauseActiveChanged(isPauseActiveChangedEventArgs);
        }

        /// <summary>
        /// Initializes the <see cref="SpecialIControlsInputTransparent"/> according to the current grid interaction type.
        /// </summary>
        /// <param name="currentGridInteractionType">The <see cref="GridInteractionType"/> of the current grid.</param>
        private void InitSpecialIControlsInputTransparent(GridInteractionType currentGridInteractionType)
        {
            // In tracker mode, special IControls ignore input. Every other mode starts with them
            // accepting input.
            if (currentGridInteractionType == GridInteractionType.Tracker)
            {
                SpecialIControlsInputTransparent = true;
                return;
            }

            //Default transparency
            SpecialIControlsInputTransparent = false;
        }

        /// <summary>
        /// Toggle the state of the <see cref="SpecialIControlsInputTransparent"/> property.
        /// </summary>
        public void SetSpecialIControlsInputTransparent()
        {
            SpecialIControlsInputTransparent = !SpecialIControlsInputTransparent;
        }

        /// <summary>
        /// Sets the <see cref="SpecialIControlsInputTransparent"/> property.
        /// </summary>
        /// <param name="inputTransparent">The <see cref="bool"/> value to set on the <see cref="SpecialIControlsInputTransparent"/> property.</param>
        public void SetSpecialIControlsInputTransparent(bool inputTransparent)
        {
            SpecialIControlsInputTransparent = inputTransparent;
        }

        /// <summary>
        /// Executes grid plugins.
        /// </summary>
        public async Task ExecuteGridPlugins()
        {
            bool cursorPosDisabled = false;
            try
            {
                if(SelectedGrid != null)
                {
                    var pluginRepository = App.Container.Resolve<IGenericRepository<Models.Plugin>>();
                    // The eye tracker stops positioning the cursor while plugins run and is
                    // switched back on 100 ms after the last one. If a plugin throws, the catch
                    // turns it back on before returning.
                    int pluginsCount = SelectedGrid.ExecutionPlugins.Count();
                    if (pluginsCount > 0)
                    {
                        ConsoleLinker.Instance.SetEyetrackerSetCursorPos(false);
                        cursorPosDisabled = true;

                        for (int i = 0; i < SelectedGrid.ExecutionPlugins.Count; i++)
                        {
                            ExecutionPlugin exPlugin = SelectedGrid.ExecutionPlugins[i];
                            await currentStateService.SetCurrentExecutionPlugin(exPlugin);

                            //if the plugin is not loaded, loaded it on demand
                            exPlugin.Plugin ??= (await pluginRepository.SearchAsync(p => p.ID == exPlugin.Plugin_ID)).SingleOrDefault();

                            var plugin = exPlugin.Plugin.GetObject(exPlugin.ID);

                            if (plugin != null && plugin.CanExecute(exPlugin))
                            {
                                await plugin.Execute(exPlugin, SelectedGrid);
                            }
                        }
                        MoveAgainTheCursor();
                    }
                }
                
            }
            catch (Exception exc)
            {
                if (cursorPosDisabled)
                {
                    MoveAgainTheCursor();
                }
                return;
            }
        }

        /// <summary>
        /// Executes cell plugins.
        /// </summary>
        public async Task ExecuteCellPlugins(Cell cell)
        {
            bool cursorPosDisabled = false;
            try
            {
                if (cell != null)
                {
                    var pluginRepository = App.Container.Resolve<IGenericRepository<Models.Plugin>>();
                    // ExecutionPlugins must not be null for a non-null cell. A null list throws
                    // and is swallowed by the catch.
                    int pluginsCount = cell.ExecutionPlugins.Count();

                    if (pluginsCount > 0)
                    {
                        ConsoleLinker.Instance.SetEyetrackerSetCursorPos(false);
                        cursorPosDisabled = true;

                        for (int i = 0; i < cell.ExecutionPlugins.Count; i++)
                        {
                            ExecutionPlugin exPlugin = cell.ExecutionPlugins[i];
                            await currentStateService.SetCurrentExecutionPlugin(exPlugin);

                            //if the plugin is not loaded, loaded it on demand
                            exPlugin.Plugin ??= (await pluginRepository.SearchAsync(p => p.ID == exPlugin.Plugin_ID)).SingleOrDefault();

                            var plugin = exPlugin.Plugin.GetObject(exPlugin.ID);

                            if (plugin != null && plugin.CanExecute(exPlugin))
                            {
                                await plugin.Execute(exPlugin, cell);
                            }
                        }
                        MoveAgainTheCursor();
                    }
                }
            }
            catch (Exception exc)
            {
                if (cursorPosDisabled)
                {
                    MoveAgainTheCursor();
                }
                return;
            }
        }

        /// <summary>
        /// Moves the cursor after 100ms delay.
        /// </summary>
        private async void MoveAgainTheCursor()
        {
            // The short delay lets work started by the plugins settle before the cursor
            // positioning comes back.
            await Task.Delay(100);
            ConsoleLinker.Instance.SetEyetrackerSetCursorPos(true);
        }

        /// <summary>
        /// Assigns current structure from grid.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <returns></returns>
        private async Task AssignCurrentStructureAndSetFromGrid(Grid grid)
        {
            if (grid?.Structure_ID != null)
            {
                var structure = await structureService.GetByIdAsync(grid.Structure_ID);
                if (structure != null)
                {
                    this.SelectedStructure = structure;
                    if (structure.ParentStructureSetId != null)
                    {
                        var structureSet = await structureSetService.GetByIdAsync(structure.ParentStructureSetId);
                        if (structureSet != null)
                        {
                            this.SelectedStructureSet = structureSet;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Atomic method that selects a cell, updates the current cell, current content and executes its plugins.
        /// </summary>
        /// <param name="cell">The <see cref="Cell"/> that is selected.</param>
        public async Task SelectCell(Cell cell)
        {
            try
            {
                if (cell == null)
                {
                    return;
                }
                // IsBusy gates SelectCellCommand's CanExecute, so overlapping selections through
                // the command are refused until this method clears it. It is reset on every exit
                // path, including the catch.
                IsBusy = true;

                //Update current cell
                await currentStateService.SetCurrentCell(cell);

                //Get/Load cell contents.
                var cellByContent = await cellService.LoadAllContentsByCellAsync(cell);
                // Only the first content of the cell counts as the current content. A cell with no
                // contents gives null here.
                var currentContent = cellByContent.Contents.FirstOrDefault();
                await currentStateService.SetCurrentContent(currentContent);

                // Calculates _selectionCount and _selectionClickTimer
                if (cell == LastCellSelected)
                {
                    _selectionCount++;
                }
                else
                {
                    ResetSelectionClickTimer();
                    LastCellSelected = cell;
                    _selectionCount = 1;
                }

                var currentUserSettings = this.currentUserSettings;

                // Touch overload only applies to touch-and-mouse interaction with the setting on.
                // The first selection starts a one-shot countdown of TouchOverloadIdleTime
                // seconds. While it runs, any selection of the same cell beyond MaxTouchThreshold
                // is dropped before feedback or plugins. Example: idle time 3 and threshold 2 give
                // a 3000 ms timer, and the third tap on the same cell inside those 3 seconds does
                // nothing.
                if (SelectedGridInteractionType == GridInteractionType.TouchAndMouse && currentUserSettings.IsTouchOverloadActive)
                {
                    // The timer is created only when none is running. Later taps inside the window
                    // fall to the threshold check instead of restarting the countdown.
                    if (!_isTimerRunning)
                    {
                        if (_selectionClickTimer == null)
                        {
                            // The setting is in seconds and Timer takes milliseconds, so 2.5
                            // becomes 2500.0. A Timer raises Elapsed on a thread-pool thread, not
                            // the UI thread.
                            _selectionClickTimer = new System.Timers.Timer(currentUserSettings.TouchOverloadIdleTime * 1000.0);
                            _selectionClickTimer.Elapsed += SelectionClickTimer_Elapsed; ;
                            _selectionClickTimer.Start();
                            _isTimerRunning = true;
                        }
                    }
                    else
                    {
                        if (_selectionCount > currentUserSettings.MaxTouchThreshold)
                        {
                            // IsBusy must be cleared on this early return. SelectCellCommand can
                            // only run while IsBusy is false, so leaving it set would block every
                            // later selection.
                            IsBusy = false;
                            return;
                        }
                    }
                }

                PlaySelectionAudioFeedback();

                //Read cell content
                currentStateService.CurrentUserSettings.ReadCellIfReadCellContentTrue("");

                //Check editor plugin mode
                if (EditorPluginMode.IsEditorInPlayer && EditorPluginMode.CellWithEditorPlugin?.CellContainer == cell.CellContainer || !EditorPluginMode.IsEditorInPlayer)
                {
                    //Get/Load now the cell's plugins (a maximum of one used by this app by a cell)
                    var cellbyPlugin = await cellService.LoadAllExecutionPluginsByCellAsync(cell);

                    //Check the plugin existence of cell
                    cell = cellbyPlugin;
                    //Get/Load now the cell's plugin configurations
                    for (int i = 0; i < cell.ExecutionPlugins.Count; i++)
                    {
                        ExecutionPlugin exPlugin = cell.ExecutionPlugins[i];
                        await executionPluginService.LoadConfigurationByExecPluginAsync(exPlugin);
                    }

                    //if predicive cell, simulate a click on the textField when its clicked
                    if (currentContent != null && currentContent.ContentType == "Matrix.View.Controls.IControls.PredictionCell.PredictionCell")
                    {
                        //Load the PredictionCell to count the execution plugins
                        var contm = PlayerService.CurrentContentManagers.FirstOrDefault(contManager => contManager.DisplayedCellID == cell.ID);
                        if (contm != null)
                        {
                            (contm.CurrentControl.BindingContext as Matrix.View.Controls.IControls.PredictionCell.PredictionCellViewModel).PushTextCommand.Execute(null);
                        }
                    }
                }

                //Execute cell plugins
                await ExecuteCellPlugins(cell);

                IsBusy = false;
            }
            catch (Exception exc)
            {
                exc.Message.ToString();
                IsBusy = false;
            }

        }

        /// <summary>
        /// Active after the specified touch idle time in Touch overload active, resets the value of the <see cref="_selectionCount"/> field to zero. 
        /// Handler for "Elapsed" event of the <see cref="System.Timers.Timer"/> object.<br />
        /// Triggers after the time interval of <see cref="System.Timers.Timer.Interval"/> elapses.
        /// </summary>
        /// <param name="sender">The <see cref="System.Timers.Timer"/> object.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> object.</param>
        private void SelectionClickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping and dropping the timer ends the overload window. The next selection of any
            // cell starts a fresh countdown.
            ResetSelectionClickTimer();
        }

        /// <summary>
        /// Releases the subscription of <see cref="SelectionClickTimer_Elapsed"/> method from the event of the <see cref="System.Timers.Timer"/> object.<br />
        /// Resets the value of the <see cref="_selectionClickTimer"/> to null.
        /// </summary>
        private void ResetSelectionClickTimer()
        {
            // Unsubscribing before Dispose keeps a late Elapsed from calling back into this
            // instance. Setting the field to null is what lets SelectCell create a new timer.
            if (_selectionClickTimer != null)
            {
                _selectionClickTimer.Stop();
                _selectionClickTimer.Elapsed -= SelectionClickTimer_Elapsed;
                // This flag and the field together show whether an overload window is open. Both
                // are reset together.
                _isTimerRunning = false;
                _selectionClickTimer.Dispose();
                _selectionClickTimer = null;
            }
        }
        #region Database

        /// <summary>
        /// Displays an error message when jump to a not existing Grid/StructureSet/cell ID. (21-09-2020)
        /// </summary>
        public async static Task<object> DisplayErrorNotExistingTargetIdToJump()
        {
            var translater = Application.Current.Resources["TranslateConverter"] as Matrix.Helpers.TranslateConverter;
            string error = translater.Convert("Error", null, null, null).ToString();
            string message2 = translater.Convert("JumpTargetIdNotFoundMessage", null, null, null).ToString();
            string IB_GPS = translater.Convert("Ok", null, null, null).ToString();
            await MainPage.DisplayAlert(error, message2, IB_GPS);
            return null;
        }


        #endregion Database
        /// <summary>
        /// Undoes every subscription made in HandleOnAppearing, so after a grid change or exit this
        /// instance no longer reacts to settings, jump plugins or settings view events.
        /// </summary>
        public void HandleGridChanged()
        {
            // Clear actions associated with the actions performed when the grid is first launched or re-entered
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewOpen -= UserSettingsViewModel_UserSettingsViewOpen;
            currentStateService.UserSettingsChanged -= CurrentStateService_UserSettingsChanged;
            currentUserSettings.PropertyChanged -= UserSettings_PropertyChanged;

            JumpPlugin.CellChanging -= JumpPlugin_CellChanging;
            JumpPlugin.GridChanging -= this.GridChanging;
            JumpPlugin.StructureSetChanging -= StructureSetChanging;
            JumpPlugin.BrowseCellChanging -= this.BrowseCellChanging;
            // The browse index tracker is replaced, not cleared, so browse positions kept for the
            // previous grid do not carry over.
            JumpPlugin.BrowseIndexTracker = new Dictionary<string, int>();

            // Assigning null drops every IsPauseActiveChanged subscriber at once, including ones
            // added from outside this class.
            IsPauseActiveChanged = null;

            SelectedCellContainer = null; // Prevent the reuse of the previous cell container's ID
        }

        /// <summary>
        /// Subscriptions are removed first, then displayed and background controls are released.
        /// The current cell, content, plugin and configuration are then cleared, while the current
        /// grid is kept.
        /// </summary>
        public async Task HandlePlayerExit()
        {
            // Clear actions associated with the actions performed when the grid is first launched or re-entered
            HandleGridChanged();

            // Deactivating Eye Tracker Images
            ConsoleLinker.Instance.SendEyeTrackerImgData(false);

            if (SelectionSoundsMediaPlayer != null)
            {
                SelectionSoundsMediaPlayer.Stop();
            }

            this.DisposeViewElements(PlayerService.CurrentContentManagers);
            // Background operation controls skipped by DisposeViewElements are disposed here.
            this.PlayerService.DisposeLoadedBackgroundOperationIControls();
            this.PlayerService.CurrentContentManagers.Clear();
            await currentStateService.SetCurrentCellContainer(null);
            await currentStateService.SetCurrentCell(null);
            await currentStateService.SetCurrentContent(null);
            await currentStateService.SetCurrentExecutionPlugin(null);
            await currentStateService.SetCurrentConfiguration(null);
            // The grid is set back as current after the other state is cleared, so the state
            // service still points at the grid that was shown.
            await currentStateService.SetCurrentGrid(this.SelectedGrid);
        }

        public override async Task Dispose()
        {
            await base.Dispose();
        }
        #endregion Methods
    }
}
