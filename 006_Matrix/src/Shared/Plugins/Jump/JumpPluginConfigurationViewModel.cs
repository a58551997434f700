/*
 * Runs the configuration popup of a jump plugin: the user picks where an executing card or grid
 * jumps to (another structure set, a grid, a card in the same folder, the next card in order, or
 * per-folder browse targets), and the choice is written into CurrentValue and serialised as JSON
 * into SelectedConfiguration.Value. Init must run first, because it resolves the state, structure
 * and navigation services, creates the working collections, loads the user's structure sets,
 * applies any constructor preselection and only then builds the commands. Most commands set a
 * JumpType on the shared JumpInfo and call SetJump, which hands off to one Manage or Store method
 * per type and raises ConfigurationAdded when that method reports a change. Browse choices live in
 * BrowsingInfoDictionary (container ID to card ID) with BrowsingSummaryInfoCollection as its
 * display rows, or in SelectedContainersForBrowseToNext when BrowseNext is on, and the BrowseNext
 * setter clears whichever side is being left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;

namespace Matrix.Shared.Plugins.Jump
{
    /// <summary>
    /// CurrentValue, SelectedConfiguration, ConfigurationAdded,
    /// CreateNewExecutionWithConfiguration, MainPage and OnPropertyChanged are not declared in this
    /// class and come from VMPluginConfiguration&lt;JumpConfiguration&gt;. Every Manage method
    /// writes into CurrentValue.JumpInfo and then stores the whole CurrentValue as JSON in
    /// SelectedConfiguration.Value.
    /// </summary>
    public class JumpPluginConfigurationViewModel : VMPluginConfiguration<JumpConfiguration>
    {
        // --- Enums & Fields ---
        public enum CardsCollectionEvent
        {
            CardAdded,
            CardRemoved,
            CardSwapped,
        }

        // Entity Types
        private string StructureSet = "StructureSet";
        private string Structure = "Structure";
        private string Grid = "Grid";
        private string Container = "Container";
        private string Card = "Card";

        // UI State
        private Xamarin.Forms.Color _browseToNextBorderColor = Xamarin.Forms.Color.DeepSkyBlue;
        /// <summary>
        /// The border starts in the look used when BrowseNext is off (DeepSkyBlue, width 1). The
        /// BrowseNext setter switches both values to Orange and 5 and back again.
        /// </summary>
        private double _browseToNextBorderWidth = 1;

        private Matrix.Shared.Models.StructureSet _selectedStructureSet;
        private Matrix.Shared.Models.Grid _selectedGrid;
        private Matrix.Shared.Models.CellContainer _selectedCellContainer;
        private Matrix.Shared.Models.Cell _selectedBrowseTargetCell;
        /// <summary>
        /// Grids of SelectedStructure. LoadSelectedStructureAndAvailableGrids fills this list, and
        /// it is null while no structure set is selected.
        /// </summary>
        private ObservableCollection<Matrix.Shared.Models.Grid> selectedStructureAvailableGrids;
        private ObservableCollection<Matrix.Shared.Models.CellContainer> _selectedContainersForBrowseToNext;
        private ObservableCollection<Matrix.Shared.Models.Cell> _selectedCellContainerAvailableTargetCells;
        private bool _proceedButtonEnabled;
        private bool _browseNext;
        private double _jumpIdleTime;
        private bool _reverse;
        private ObservableCollection<BrowsingSummaryInfo> _browsingSummaryInfoCollection;
        /// <summary>
        /// Maps a cell container's ID to the ID of the card chosen as its browse target, so each
        /// container has at most one target. StoreBrowseInfos stores this same object as
        /// CurrentValue.JumpInfo.BrowseDictionary.
        /// </summary>
        private Dictionary<string, string> _browsingInfoDictionary;
        /// <summary>
        /// Stays null when the two-argument constructor is used. Init sets it back to null after
        /// the first run.
        /// </summary>
        private Func<Task> _initializeSelectedEntities;

        // State Services
        private GridEditorViewModel gridEditorViewModelState;
        private ICurrentStateService currentStateService;
        private IStructureSetService structureSetService;
        private IStructureService structureService;
        private INavigationService navigationService;

        // --- Properties ---
        public Matrix.Shared.Models.Grid CurrentGrid => currentStateService.CurrentGrid;
        public Matrix.Shared.Models.CellContainer CurrentCellContainer => currentStateService.CurrentCellContainer;
        public Matrix.Shared.Models.Cell CurrentCell => currentStateService.CurrentCell;

        /// <summary>
        /// Init replaces this collection rather than changing it in place, and keeps the previous
        /// one when the service returns null.
        /// </summary>
        public ObservableCollection<Matrix.Shared.Models.StructureSet> AvailableStructureSets { get; set; }
        /// <summary>
        /// Built again on every read. It holds the available sets except the one whose ID matches
        /// the current structure set.
        /// </summary>
        public ObservableCollection<Matrix.Shared.Models.StructureSet> FilteredStructureSets => FilteredStructureSetsMethod();

        private ObservableCollection<Matrix.Shared.Models.StructureSet> FilteredStructureSetsMethod()
        {
            return AvailableStructureSets.Where(structure => structure.ID != currentStateService.CurrentStructureSet.ID).ToObservableCollection();
        }

        /// <summary>
        /// Built again on every read from the grid editor's containers, so it always reflects the
        /// editor's present state.
        /// </summary>
        public ObservableCollection<Matrix.Shared.Models.CellContainer> AvailableCellContainers => AvailableCellContainersMethod();

        private ObservableCollection<Matrix.Shared.Models.CellContainer> AvailableCellContainersMethod()
        {
            var tempCol = new ObservableCollection<Matrix.Shared.Models.CellContainer>();
            // Keeps containers other than the current one that hold at least two cells. A
            // container whose Cells is null is dropped, because null > 1 is false.
            foreach (var gridCellContainer in gridEditorViewModelState.CellContainers)
            {
                if (gridCellContainer.ID != CurrentCellContainer?.ID)
                {
                    if (gridCellContainer.Cells?.Count > 1)
                    {
                        // The container's own Cells is replaced with a ZIndex-sorted TableSource,
                        // so every read also reorders the editor's container objects. For example,
                        // cells with ZIndex 3, 1, 2 end up stored in the order 1, 2, 3.
                        gridCellContainer.Cells = new TableSource<Matrix.Shared.Models.Cell>(gridCellContainer.Cells.OrderBy(cell => cell.ZIndex));
                        tempCol.Add(gridCellContainer);
                    }
                }
            }
            return tempCol;
        }

        public ObservableCollection<Matrix.Shared.Models.Cell> AvailableCells => AvailableCellsMethod();

        private ObservableCollection<Matrix.Shared.Models.Cell> AvailableCellsMethod()
        {
            // The result is null when there is no editor state or no selected container. Each read
            // returns a new collection, but it holds the same Cell objects in the same ZIndex
            // order, so an index taken from one read points to the same card in the next read.
            return gridEditorViewModelState?.SelectedCellContainer?.Cells.OrderBy(c => c.ZIndex).ToObservableCollection();
        }

        public ObservableCollection<Matrix.Shared.Models.Cell> FilteredCells => FilteredCellsMethod();

        private ObservableCollection<Matrix.Shared.Models.Cell> FilteredCellsMethod()
        {
            if (AvailableCells == null) return null;
            // Drops the card currently being configured, so a card cannot be chosen as its own
            // jump target.
            return AvailableCells.Where(cell => cell.ID != CurrentCell.ID).ToObservableCollection();
        }

        /// <summary>
        /// Equality is checked with Equals, while the other selection setters here compare
        /// references.
        /// </summary>
        public Matrix.Shared.Models.StructureSet SelectedStructureSet
        {
            get => _selectedStructureSet;
            set
            {
                var oldValue = _selectedStructureSet;
                if (Equals(oldValue, value)) return;
                _selectedStructureSet = value;
                // The load is started but not awaited, so the setter returns and raises its change
                // before SelectedStructure and SelectedStructureAvailableGrids have been set. Code
                // that needs the grids awaits the loader itself, as initializeSelectedEntities
                // does.
                _ = LoadSelectedStructureAndAvailableGrids(value);
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Set only by LoadSelectedStructureAndAvailableGrids, which takes the first structure of
        /// the selected set. isDifferentStructure compares its ID with the current structure's ID.
        /// </summary>
        public Matrix.Shared.Models.Structure SelectedStructure { get; set; }

        public Matrix.Shared.Models.Grid SelectedGrid
        {
            get => _selectedGrid;
            set
            {
                var oldValue = _selectedGrid;
                if (Equals(oldValue, value)) return;
                _selectedGrid = value;
                // The proceed button is enabled exactly when a grid is selected, and disabled
                // again when the selection is cleared to null.
                ProceedButtonEnabled = _selectedGrid != null;
                OnPropertyChanged(oldValue);
            }
        }

        public Matrix.Shared.Models.CellContainer SelectedCellContainer
        {
            get => _selectedCellContainer;
            set
            {
                // The field is assigned even when the reference is unchanged, but the early return
                // then skips the notification and the target-list rebuild.
                var valueChanged = !ReferenceEquals(_selectedCellContainer, value);
                var oldValue = _selectedCellContainer;
                _selectedCellContainer = value;
                if (!valueChanged) return;

                OnPropertyChanged(oldValue);
                // Clearing comes before the BrowseNext check, so browse-to-next mode ends with an
                // empty target list instead of the previous folder's cards. In the other mode, no
                // folder, or one without Cells, gives an empty target list.
                SelectedCellContainerAvailableTargetCells.Clear();
                if (BrowseNext) return;
                // A new collection is assigned instead of being filled in place, so the property
                // setter raises the change. A null container or a container with null Cells gives
                // an empty list.
                SelectedCellContainerAvailableTargetCells = new ObservableCollection<Matrix.Shared.Models.Cell>(value?.Cells ?? Enumerable.Empty<Matrix.Shared.Models.Cell>());
            }
        }

        /// <summary>
        /// Target card for a direct card jump. ManageJumpToCard reads its ID, and
        /// initializeSelectedEntities may preselect it.
        /// </summary>
        public Matrix.Shared.Models.Cell SelectedTargetCell { get; set; }

        /// <summary>
        /// Card picked in the browse picker. AddToJumpSummary uses it, and AddCellToBrowseCells
        /// falls back to it when its argument is null.
        /// </summary>
        public Matrix.Shared.Models.Cell SelectedBrowseTargetCell
        {
            get => _selectedBrowseTargetCell;
            set
            {
                var oldValue = _selectedBrowseTargetCell;
                if (ReferenceEquals(oldValue, value)) return;
                _selectedBrowseTargetCell = value;
                OnPropertyChanged(oldValue);
            }
        }

        public ObservableCollection<Matrix.Shared.Models.Grid> SelectedStructureAvailableGrids
        {
            get => selectedStructureAvailableGrids;
            set
            {
                var oldValue = selectedStructureAvailableGrids;
                if (ReferenceEquals(oldValue, value)) return;
                selectedStructureAvailableGrids = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Containers that take part in browse-to-next mode. StoreBrowseInfos saves them as IDs in
        /// BrowseToNextContainersList. The list is null until the first add or until
        /// GetCardBrowseSummary restores it.
        /// </summary>
        public ObservableCollection<Matrix.Shared.Models.CellContainer> SelectedContainersForBrowseToNext
        {
            get => _selectedContainersForBrowseToNext;
            set
            {
                var oldValue = _selectedContainersForBrowseToNext;
                if (ReferenceEquals(oldValue, value)) return;
                _selectedContainersForBrowseToNext = value;
                OnPropertyChanged(oldValue);
            }
        }

        public ObservableCollection<Matrix.Shared.Models.Cell> SelectedCellContainerAvailableTargetCells
        {
            get => _selectedCellContainerAvailableTargetCells;
            set
            {
                // Change is detected by reference before the field is overwritten, so assigning
                // the same list again raises nothing.
                var valueChanged = !ReferenceEquals(_selectedCellContainerAvailableTargetCells, value);
                var oldValue = _selectedCellContainerAvailableTargetCells;
                _selectedCellContainerAvailableTargetCells = value;
                if (valueChanged) OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Looks up the ID of the loaded jump plugin by its full type name, and gives null when no
        /// plugin item has that name.
        /// </summary>
        private string CurrentJumpPluginId => AppViewModel.App.PluginViewModel.Items.FirstOrDefault(p => p.Name == "Matrix.Shared.Plugins.Jump.JumpPlugin")?.ID;

        public bool ProceedButtonEnabled
        {
            get => _proceedButtonEnabled;
            set
            {
                var oldValue = _proceedButtonEnabled;
                if (oldValue == value) return;
                _proceedButtonEnabled = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Acts as a mode switch. Turning it on drops the per-folder browse choices, and turning it
        /// off resets Reverse and the browse-to-next container list, so after a toggle only one
        /// mode holds any state.
        /// </summary>
        public bool BrowseNext
        {
            get => _browseNext;
            set
            {
                var oldValue = _browseNext;
                if (oldValue == value) return;
                _browseNext = value;
                OnPropertyChanged(oldValue);

                if (_browseNext)
                {
                    // Clear works in place. After StoreBrowseInfos or GetCardBrowseSummary, this
                    // dictionary is the same object as CurrentValue.JumpInfo.BrowseDictionary, so
                    // that one is emptied as well, while a Value string already serialised keeps
                    // its contents.
                    BrowsingInfoDictionary?.Clear();
                    BrowsingSummaryInfoCollection?.Clear();
                }
                else
                {
                    Reverse = false;
                    SelectedContainersForBrowseToNext?.Clear();
                }

                BrowseToNextBorderColor = _browseNext ? Xamarin.Forms.Color.Orange : Xamarin.Forms.Color.DeepSkyBlue;
                BrowseToNextBorderWidth = _browseNext ? 5 : 1;
            }
        }

        /// <summary>
        /// Reads and writes CurrentValue.JumpInfo.IdleTime directly, so the value takes effect with
        /// the next serialisation. _jumpIdleTime only mirrors the last value written, and this
        /// setter raises no change notification.
        /// </summary>
        public double JumpIdleTime
        {
            get => CurrentValue.JumpInfo.IdleTime;
            set
            {
                var oldvalue = CurrentValue.JumpInfo.IdleTime;
                _jumpIdleTime = value;
                CurrentValue.JumpInfo.IdleTime = _jumpIdleTime;
            }
        }

        /// <summary>
        /// Only meaningful in browse-to-next mode. Turning BrowseNext off forces it back to false,
        /// and StoreBrowseInfos copies it into the saved JumpInfo.
        /// </summary>
        public bool Reverse
        {
            get => _reverse;
            set
            {
                var oldValue = _reverse;
                if (oldValue == value) return;
                _reverse = value;
                OnPropertyChanged(oldValue);
            }
        }

        public Xamarin.Forms.Color BrowseToNextBorderColor
        {
            get => _browseToNextBorderColor;
            set
            {
                var oldValue = _browseToNextBorderColor;
                if (oldValue == value) return;
                _browseToNextBorderColor = value;
                OnPropertyChanged(oldValue);
            }
        }

        public double BrowseToNextBorderWidth
        {
            get => _browseToNextBorderWidth;
            set
            {
                var oldValue = _browseToNextBorderWidth;
                if (oldValue == value) return;
                _browseToNextBorderWidth = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Display rows for the per-folder browse choices, one row per container. In each row,
        /// SelectedCellId holds the container's ID and SelectedCell holds the target card.
        /// </summary>
        public ObservableCollection<BrowsingSummaryInfo> BrowsingSummaryInfoCollection
        {
            get => _browsingSummaryInfoCollection;
            set
            {
                var oldValue = _browsingSummaryInfoCollection;
                if (ReferenceEquals(_browsingSummaryInfoCollection, value)) return;
                _browsingSummaryInfoCollection = value;
                OnPropertyChanged(oldValue);
            }
        }

        public Dictionary<string, string> BrowsingInfoDictionary
        {
            get => _browsingInfoDictionary;
            set
            {
                var oldValue = _browsingInfoDictionary;
                // For a Dictionary, == compares references, so assigning a different dictionary
                // with the same contents still raises a change.
                if (oldValue == value) return;
                _browsingInfoDictionary = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Grids duplicated by the latest import in the structure-jump command. The list is cleared
        /// before each import, and its first element supplies the grid the jump targets.
        /// </summary>
        public List<Matrix.Shared.Models.Grid> CopiedGridList { get; private set; }

        /// <summary>
        /// Working object that the commands fill before calling SetJump. It is separate from
        /// CurrentValue.JumpInfo, which holds the saved state; the Manage methods read the base
        /// type and the Reverse flag from it and write their results into CurrentValue.JumpInfo.
        /// </summary>
        private JumpInfo JumpInfo { get; set; }

        /// <summary>
        /// Also true when no structure is selected, because a null ID never equals the current
        /// structure's ID.
        /// </summary>
        private bool isDifferentStructure => currentStateService.CurrentStructure.ID != SelectedStructure?.ID;

        // --- Commands ---
        public ICommand SetStructureJumpTypeCommand { get; protected set; }
        public ICommand SetGridJumpTypeCommand { get; protected set; }
        public ICommand SetJumpConfigurationCommand { get; protected set; }
        public ICommand SetJumpToCardCommand { get; protected set; }
        public ICommand SetJumpToNextCardCommand { get; protected set; }
        public ICommand StoreBrowseDictionaryCommand { get; protected set; }
        public ICommand RemoveFromJumpSummaryCommand { get; protected set; }
        public ICommand ManageJumpToGridOptionsCommand { get; protected set; }
        public ICommand SetBrowseNextPropertyCommand { get; private set; }
        public ICommand AddCellFolderToBrowseCellsCommand { get; private set; }
        public ICommand RemoveCellFolderFromBrowseCellsCommand { get; private set; }
        public ICommand AddCellToBrowseCellsCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        // --- Constructors ---
        public JumpPluginConfigurationViewModel(INavigationService navigationService, IConfigurationService configurationService)
            : base(navigationService, configurationService)
        {
        }

        /// <summary>
        /// Captures the IDs of a structure set, a grid and a card to preselect. The selection
        /// itself waits for Init, because AvailableStructureSets is still empty at this point.
        /// </summary>
        public JumpPluginConfigurationViewModel(INavigationService navigationService, IConfigurationService configurationService, string structureSetID, string gridID, string cellContainerID, string cellID)
            : base(navigationService, configurationService)
        {
            // Run by Init once it has filled AvailableStructureSets, which the preselection reads.
            _initializeSelectedEntities = () => initializeSelectedEntities(structureSetID, gridID, cellContainerID, cellID);
        }

        // --- Methods ---
        private async Task initializeSelectedEntities(string structureSetID, string gridID, string cellContainerID, string cellID)
        {
            // An ID with no match gives null, which makes the loader clear SelectedStructure and
            // the grid list, so the grid lookup and card lookup below also come out null.
            SelectedStructureSet = AvailableStructureSets.FirstOrDefault(x => x.ID == structureSetID);
            // The setter has already started a load but does not wait for it. Awaiting a second
            // load here guarantees the grid list exists before SelectedGrid is looked up.
            await LoadSelectedStructureAndAvailableGrids(SelectedStructureSet);
            SelectedGrid = SelectedStructureAvailableGrids?.FirstOrDefault(x => x.ID == gridID);
            // The card is searched among the cards of the grid editor's selected container
            // (AvailableCells), not inside the selected grid.
            SelectedTargetCell = AvailableCells?.FirstOrDefault(x => x.ID == cellID);
        }

        /// <summary>
        /// async void, so a caller cannot await it. The commands and base.Init run only after the
        /// structure-set request and any preselection have completed.
        /// </summary>
        public override async void Init()
        {
            // Services are resolved here instead of in the constructor. The navigationService
            // field receives the container's instance, while the constructor parameter of the same
            // name goes only to the base class.
            currentStateService = App.Container.Resolve<ICurrentStateService>();
            structureSetService = App.Container.Resolve<IStructureSetService>();
            structureService = App.Container.Resolve<IStructureService>();
            gridEditorViewModelState = App.Container.Resolve<GridEditorViewModel>();
            navigationService = App.Container.Resolve<INavigationService>();

            // Each ?? keeps an existing object, so running Init again keeps the collected state
            // and does not lose references the view already holds.
            CopiedGridList = CopiedGridList ?? new List<Matrix.Shared.Models.Grid>();
            BrowsingSummaryInfoCollection = BrowsingSummaryInfoCollection ?? new ObservableCollection<BrowsingSummaryInfo>();
            BrowsingInfoDictionary = BrowsingInfoDictionary ?? new Dictionary<string, string>();
            SelectedCellContainerAvailableTargetCells = SelectedCellContainerAvailableTargetCells ?? new ObservableCollection<Matrix.Shared.Models.Cell>();
            JumpInfo = JumpInfo ?? new JumpInfo();

            // Until a preselection is applied below, the set selected in the grid editor is used.
            // This also starts loading that set's grids.
            if (SelectedStructureSet == null)
            {
                SelectedStructureSet = gridEditorViewModelState.SelectedStructureSet;
            }

            // Needs currentStateService.CurrentUser to be set. The result replaces the set list
            // that the preselection below searches.
            var result = await structureSetService.GetStructureSetsByUserIdAsync(currentStateService.CurrentUser.ID);

            if (result != null)
            {
                AvailableStructureSets = new ObservableCollection<Matrix.Shared.Models.StructureSet>(result);
            }

            // The constructor's preselection is applied once, now that the sets are loaded.
            if (_initializeSelectedEntities != null)
            {
                // The delegate is copied and the field is cleared before the await, so a second
                // Init that starts during the await does not run the preselection again.
                var initializeSelected = _initializeSelectedEntities;
                _initializeSelectedEntities = null;
                await initializeSelected();
            }

            // Assign Commands
            SetStructureJumpTypeCommand = new Command(async s =>
            {
                if (s?.ToString() == "Direct")
                {
                    JumpInfo.JumpType = Jump.JumpType.ToStructure;
                    SetJump(JumpInfo);
                }
                else
                {
                    JumpInfo.JumpType = Jump.JumpType.ToGrid;
                    CurrentValue.IsExecute = true;
                    // A card caller keeps "Card" as the base type, and every other caller is
                    // treated as a grid, which decides the branch taken in ManageJumpToGrid.
                    JumpInfo.BaseJumpEntityType = CurrentValue.CallingEntity == "Card" ? "Card" : "Grid";

                    if (CopiedGridList != null && CopiedGridList.Any())
                    {
                        // Cleared so that after the import, the list's first element comes from
                        // this import and not from an earlier one.
                        CopiedGridList.Clear();
                    }

                    // The jump is set once every grid has been copied. If the import fails the ID
                    // is empty, no grid matches, and no jump is stored.
                    var firstGridId = await ImportAllGrids(SelectedStructureAvailableGrids.ToList());
                    // The copy's ID is looked up in the app's grid list. Assigning that grid to
                    // SelectedGrid makes ManageJumpToGrid store the copy, not the original grid,
                    // as the target.
                    var gridView = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(g => g.ID == firstGridId);
                    if (gridView != null)
                    {
                        SelectedGrid = gridView;
                        SetJump(JumpInfo);
                    }
                }
            });

            SetGridJumpTypeCommand = new Command(s =>
            {
                // The calling entity becomes the base type. A calling entity other than "Card" or
                // "Grid" matches no case, and the command does nothing.
                switch (CurrentValue.CallingEntity)
            {
                case "Card":
                    {
                        if (s?.ToString() == "JumpToCopy")
                        {
                            JumpInfo.JumpType = Jump.JumpType.ToGridCopy;
                            JumpInfo.BaseJumpEntityType = "Card";
                            SetJump(JumpInfo);
                        }
                        else
                        {
                            JumpInfo.JumpType = Jump.JumpType.ToGrid;
                            JumpInfo.BaseJumpEntityType = "Card";
                            SetJump(JumpInfo);
                        }

                        break;
                    }

                case "Grid":
                    {
                        if (s?.ToString() == "JumpToCopy")
                        {
                            JumpInfo.JumpType = Jump.JumpType.ToGridCopy;
                            JumpInfo.BaseJumpEntityType = "Grid";
                            SetJump(JumpInfo);
                        }
                        else
                        {
                            JumpInfo.JumpType = Jump.JumpType.ToGrid;
                            JumpInfo.BaseJumpEntityType = "Grid";
                            SetJump(JumpInfo);
                        }

                        break;
                    }
            }
            });

            SetJumpToCardCommand = new Command(n =>
            {
                // The parameter is ignored. The target comes from SelectedTargetCell.
                JumpInfo.JumpType = Jump.JumpType.ToCard;
                SetJump(JumpInfo);
            });

            SetJumpToNextCardCommand = new Command(b =>
            {
                // The parameter must be a boxed bool, and the cast throws for null or any other
                // type. It chooses between a forward chain and a chain with reverse.
                var reverse = (bool)b;
                JumpInfo.JumpType = Jump.JumpType.ToNextCard;
                JumpInfo.Reverse = reverse;
                SetJump(JumpInfo);
            });

            StoreBrowseDictionaryCommand = new Command(n =>
            {
                // The browse mode and targets are read from BrowseNext, Reverse and the view
                // model's collections, not from the parameter.
                JumpInfo.JumpType = Jump.JumpType.Browse;
                SetJump(JumpInfo);
            });

            SetJumpConfigurationCommand = new Command(n =>
            {
                // Runs SetJump with whatever JumpType an earlier command last left on JumpInfo.
                SetJump(JumpInfo);
            });

            RemoveFromJumpSummaryCommand = new Command(n =>
            {
                RemoveFromJumpSummary();
            });

            ManageJumpToGridOptionsCommand = new Command(ManageJumpToGridOptions);

            SetBrowseNextPropertyCommand = new Command(value => {
                // The cast throws unless the parameter is a boxed bool. Setting BrowseNext through
                // this command triggers the setter's mode switch.
                SetBrowseNextProperty((bool)value);
            });

            AddCellFolderToBrowseCellsCommand = new Command(cellFolder =>
            {
                // A null parameter is passed through, so the method falls back to
                // SelectedCellContainer.
                AddCellFolderToBrowseCells((Matrix.Shared.Models.CellContainer)cellFolder);
            });

            RemoveCellFolderFromBrowseCellsCommand = new Command(cellFolder =>
            {
                RemoveCellFolderFromBrowseCells((Matrix.Shared.Models.CellContainer)cellFolder);
            });

            AddCellToBrowseCellsCommand = new Command(cell =>
            {
                // A null parameter is passed through, so the method falls back to
                // SelectedBrowseTargetCell.
                AddCellToBrowseCells((Matrix.Shared.Models.Cell)cell);
            });

            CloseCommand = new Xamarin.Forms.Command(() =>
            {
                ClosePopup();
            });

            // The base Init runs after every command exists.
            base.Init();
        }

        private async Task LoadSelectedStructureAndAvailableGrids(StructureSet structureSet)
        {
            // A null set clears the structure and the grid list, so views bound to them empty out.
            if (structureSet == null)
            {
                SelectedStructure = null;
                SelectedStructureAvailableGrids = null;
                return;
            }

            // Only the first structure of the set is used. Its Name is then overwritten with the
            // set's name on the fetched object.
            SelectedStructure = (await structureService.GetStructuresByStructureSetIdAsync(structureSet.ID)).FirstOrDefault();
            SelectedStructure.Name = structureSet.Name;
            var structure = await structureService.LoadAllGridsByStructureAsync(SelectedStructure);
            // Assigning through the property raises the change that fills the grid picker.
            SelectedStructureAvailableGrids = structure.Grids;
        }

        /// <summary>
        /// Routes through the BrowseNext setter, so the command gets the same clearing and border
        /// updates as a direct binding.
        /// </summary>
        private void SetBrowseNextProperty(bool value)
        {
            BrowseNext = value;
        }

        private void AddCellFolderToBrowseCells(Matrix.Shared.Models.CellContainer cellFolder)
        {
            // A null argument falls back to the selected container. When both are null, nothing is
            // added.
            var cellF = cellFolder ?? SelectedCellContainer;
            if (cellF == null) return;
            SelectedContainersForBrowseToNext = SelectedContainersForBrowseToNext ?? new ObservableCollection<Matrix.Shared.Models.CellContainer>();
            // A container already in the list, compared with ==, is not added again, so repeated
            // taps keep one entry per container.
            if (SelectedContainersForBrowseToNext.Any(element => element == cellF)) return;
            SelectedContainersForBrowseToNext.Add(cellF);
        }

        private void RemoveCellFolderFromBrowseCells(Matrix.Shared.Models.CellContainer cellFolder)
        {
            // A null argument falls back to the selected container. A container that is not in the
            // list leaves the list unchanged.
            var cellF = cellFolder ?? SelectedCellContainer;
            if (cellF == null) return;
            SelectedContainersForBrowseToNext?.Remove(cellF);
        }

        /// <summary>
        /// Records the given card, or SelectedBrowseTargetCell, as the browse target of
        /// SelectedCellContainer, and updates the display row. For example, {"c1": "a"} followed by
        /// choosing card b in c1 gives {"c1": "b"}.
        /// </summary>
        private void AddCellToBrowseCells(Matrix.Shared.Models.Cell cell)
        {
            var selectedCell = cell ?? SelectedBrowseTargetCell;
            BrowsingInfoDictionary = BrowsingInfoDictionary ?? new Dictionary<string, string>();
            // The dictionary is created before this check, so it is non-null after any call. In
            // browse-to-next mode, per-card choices are ignored.
            if (BrowseNext || selectedCell == null) return;

            if (BrowsingInfoDictionary.Keys.Contains(SelectedCellContainer?.ID))
            {
                if (SelectedCellContainer != null) BrowsingInfoDictionary[SelectedCellContainer.ID] = selectedCell?.ID;
            }
            else
            {
                if (SelectedCellContainer != null) BrowsingInfoDictionary.Add(SelectedCellContainer.ID, selectedCell?.ID);
            }

            UpdateBrowsingSummary(SelectedCellContainer, selectedCell);
        }

        /// <summary>
        /// For each source grid, an entry with the same ID is deleted from the app's grid list and
        /// saved, and then the source is duplicated into SelectedStructureSet. The method returns
        /// the first copy's ID. For example, grids [g1, g2] give copies [c1, c2] and the result is
        /// c1's ID.
        /// </summary>
        private async Task<string> ImportAllGrids(List<Matrix.Shared.Models.Grid> gridsList)
        {
            var copyResult = false;
            var firstGridId = string.Empty;

            try
            {
                foreach (var grid in gridsList)
                {
                    var itemGrid = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(f => f.ID == grid.ID);
                    if (itemGrid != null)
                    {
                        AppViewModel.App.StructureViewModel.VMGrids.Delete(itemGrid);
                        AppViewModel.App.StructureViewModel.VMGrids.Save();
                    }

                    var copiedGrid = await AppViewModel.App.StructureViewModel.VMGrids.DuplicateGrid(grid, true, SelectedStructureSet);
                    CopiedGridList.Add(copiedGrid);
                }

                // Reached only when every grid was duplicated. After an exception, the copies made
                // so far stay in CopiedGridList, but the result stays empty.
                copyResult = true;
            }
            catch (Exception ex)
            {
                copyResult = false;
                // The exception is shown as an alert rather than thrown on, so the caller only
                // sees an empty ID.
                await MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
            }
            finally
            {
                // This runs in finally, so the result is decided in one place whether the copy
                // loop succeeded or failed.
                if (copyResult && CopiedGridList.Any())
                {
                    firstGridId = CopiedGridList.FirstOrDefault()?.ID;
                }
            }

            return firstGridId;
        }

        /// <summary>
        /// The argument is ignored. The calling entity decides the base type, and any caller other
        /// than "Card" or "Grid" does nothing. SetJump is started without waiting for it, and the
        /// popup is closed right after.
        /// </summary>
        public void ManageJumpToGridOptions(object viewmodel)
        {
            switch (CurrentValue.CallingEntity)
            {
                case "Card":
                    {
                        JumpInfo.JumpType = Jump.JumpType.ToGrid;
                        JumpInfo.BaseJumpEntityType = "Card";
                        SetJump(JumpInfo);
                        ClosePopup();
                        break;
                    }

                case "Grid":
                    {
                        JumpInfo.JumpType = Jump.JumpType.ToGrid;
                        JumpInfo.BaseJumpEntityType = "Grid";
                        SetJump(JumpInfo);
                        ClosePopup();
                        break;
                    }
            }
        }

        /// <summary>
        /// Restores the popup's browse state from the saved CurrentValue.JumpInfo. BrowseNext is
        /// set before Reverse because turning BrowseNext off resets Reverse, and the setter also
        /// clears the other mode's state before it is restored.
        /// </summary>
        public void GetCardBrowseSummary()
        {
            BrowseNext = CurrentValue.JumpInfo.BrowseNext;
            Reverse = CurrentValue.JumpInfo.Reverse;

            if (!BrowseNext)
            {
                // The saved dictionary object itself becomes the working dictionary, so later
                // edits change CurrentValue.JumpInfo.BrowseDictionary directly.
                BrowsingInfoDictionary = CurrentValue.JumpInfo.BrowseDictionary;

                if (BrowsingInfoDictionary == null || !BrowsingInfoDictionary.Any()) return;

                foreach (var kvp in BrowsingInfoDictionary)
                {
                    // Only containers in AvailableCellContainers are searched, so an entry for the
                    // current container or for a container with fewer than two cells gets no row,
                    // although it stays in the dictionary.
                    var cellContainer = AvailableCellContainers.FirstOrDefault(cc => cc.ID == kvp.Key);
                    var cell = cellContainer?.Cells.FirstOrDefault(cl => cl.ID == kvp.Value);

                    if (cellContainer != null && cell != null)
                    {
                        UpdateBrowsingSummary(cellContainer, cell);
                    }
                }

                // The copy is a new reference, so the setter raises a change that makes the view
                // re-read the rows.
                BrowsingSummaryInfoCollection = new ObservableCollection<BrowsingSummaryInfo>(BrowsingSummaryInfoCollection);
            }
            else
            {
                var containerIds = CurrentValue.JumpInfo.BrowseToNextContainersList;
                if (!containerIds.Any()) return;
                // Saved container IDs are turned back into the matching objects from
                // AvailableCellContainers, in the saved order.
                SelectedContainersForBrowseToNext = new ObservableCollection<Matrix.Shared.Models.CellContainer>(containerIds.Select(id => AvailableCellContainers.FirstOrDefault(cc => cc.ID == id)));
            }
        }

        private async Task SetJump(JumpInfo jumpInfo)
        {
            // The Value string is captured before any change, so ConfigurationAdded can report the
            // old and new serialised values.
            var oldvalue = SelectedConfiguration.Value;

            CurrentValue = CurrentValue ?? new JumpConfiguration();
            // Ensures the target dictionary exists, because every Manage method indexes it without
            // a null check.
            CurrentValue.JumpInfo.TargetIdsList = CurrentValue.JumpInfo.TargetIdsList ?? new Dictionary<string, string>();

            var someChanges = false;

            switch (jumpInfo.JumpType)
            {
                case Jump.JumpType.ToStructure:
                    someChanges = ManageJumpToStructureSet(jumpInfo);
                    break;
                case Jump.JumpType.ToGrid:
                    someChanges = await ManageJumpToGrid(jumpInfo);
                    break;
                case Jump.JumpType.ToCard:
                    someChanges = ManageJumpToCard(jumpInfo);
                    break;
                case Jump.JumpType.ToNextCard:
                    // This case leaves someChanges false, so no ConfigurationAdded is raised.
                    // ManageJumpToNext reports each card through
                    // CreateNewExecutionWithConfiguration instead.
                    SetJumpToNext(jumpInfo);
                    break;
                case Jump.JumpType.Browse:
                    someChanges = StoreBrowseInfos();
                    break;
                case Jump.JumpType.None:
                    break;
            }

            // Raised only when the chosen handler returned true. The event carries the
            // configuration object together with its old and new Value strings.
            if (someChanges)
                ConfigurationAdded?.Invoke(this, (SelectedConfiguration, oldvalue, SelectedConfiguration.Value));
        }

        /// <summary>
        /// True when any execution plugin's Plugin_ID contains "Jump". Any other entity type gives
        /// false, and so does null, because a type pattern never matches null.
        /// </summary>
        private bool hasJumps(EntityBase entity)
        {
            switch (entity)
            {
                case Matrix.Shared.Models.Cell cellEntity:
                    return cellEntity.ExecutionPlugins.Any(ex => ex.Plugin_ID.Contains("Jump"));

                case Matrix.Shared.Models.Grid gridEntity:
                    return gridEntity.ExecutionPlugins.Any(ex => ex.Plugin_ID.Contains("Jump"));
            }

            return false;
        }

        /// <summary>
        /// Duplicates SelectedGrid into SelectedStructureSet, after deleting any app grid with its
        /// ID, and points the "Grid" target at the copy. It then marks the calling card, or the
        /// current grid, as ToGrid. It is async void, so exceptions are caught here and shown as
        /// alerts.
        /// </summary>
        private async void ManageJumpToGridCopy(JumpInfo jumpInfo)
        {
            try
            {
                switch (jumpInfo.BaseJumpEntityType)
                {
                    case "Card":
                        {
                            if (!hasJumps(CurrentCell))
                            {
                                var cardsJumpsCount = CheckCardsForJumpPlugin(AvailableCells);
                                var result = string.Empty;

                                // && binds tighter than ||, so the prompt appears for a ToNextCard
                                // card, or for a ToNextCardWithReverse card when the value of the
                                // to-next count is above 1.
                                if (CurrentCell.JumpType == JumpTypeEnum.ToNextCard || CurrentCell.JumpType == JumpTypeEnum.ToNextCardWithReverse && cardsJumpsCount.Values.First() > 1)
                                {
                                    result = await Commands.DisplayAlert.CallAsync<string>("WARNING: Questa scheda è parte di una catena di salti. Preseguire comunque?", "OK", "CANCEL", new string[0]);
                                }

                                switch (result)
                                {
                                    case "OK":
                                        {
                                            var itemGrid = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(f => f.ID == SelectedGrid.ID);
                                            if (itemGrid != null)
                                            {
                                                AppViewModel.App.StructureViewModel.VMGrids.Delete(itemGrid);
                                                AppViewModel.App.StructureViewModel.VMGrids.Save();
                                            }

                                            var duplicatedSelectedGrid = await AppViewModel.App.StructureViewModel.VMGrids.DuplicateGrid(SelectedGrid, false, SelectedStructureSet);

                                            CurrentValue.IsExecute = true;
                                            CurrentValue.JumpInfo.BaseJumpEntityType = "Card";
                                            CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                                            // A missing "Grid" key empties the dictionary first,
                                            // so only the grid target remains. For example,
                                            // {"Card": "x"} becomes {"Grid": copyId}, while
                                            // {"Grid": "old", "Card": "x"} becomes {"Grid":
                                            // copyId, "Card": "x"}.
                                            if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                                            {
                                                CurrentValue.JumpInfo.TargetIdsList.Clear();
                                                CurrentValue.JumpInfo.TargetIdsList.Add(Grid, duplicatedSelectedGrid.ID);
                                            }
                                            else
                                            {
                                                CurrentValue.JumpInfo.TargetIdsList[Grid] = duplicatedSelectedGrid.ID;
                                            }

                                            CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                            CurrentCell.JumpType = JumpTypeEnum.ToGrid;

                                            break;
                                        }

                                    case "CANCEL":
                                        return;
                                }
                            }
                            else
                            {
                                // When the card already has jump plugins, the copy is made without
                                // a prompt, and the target is written the same way.
                                var itemGrid = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(f => f.ID == SelectedGrid.ID);
                                if (itemGrid != null)
                                {
                                    AppViewModel.App.StructureViewModel.VMGrids.Delete(itemGrid);
                                    AppViewModel.App.StructureViewModel.VMGrids.Save();
                                }

                                var duplicatedSelectedGrid = await AppViewModel.App.StructureViewModel.VMGrids.DuplicateGrid(SelectedGrid, false, SelectedStructureSet);

                                CurrentValue.IsExecute = true;
                                CurrentValue.JumpInfo.BaseJumpEntityType = "Card";
                                CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                                if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                                {
                                    CurrentValue.JumpInfo.TargetIdsList.Clear();
                                    CurrentValue.JumpInfo.TargetIdsList.Add(Grid, duplicatedSelectedGrid.ID);
                                }
                                else
                                {
                                    CurrentValue.JumpInfo.TargetIdsList[Grid] = duplicatedSelectedGrid.ID;
                                }

                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                CurrentCell.JumpType = JumpTypeEnum.ToGrid;
                            }

                            break;
                        }

                    case "Grid":
                        {
                            if (!hasJumps(CurrentGrid))
                            {
                                var itemGrid = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(f => f.ID == SelectedGrid.ID);
                                if (itemGrid != null)
                                {
                                    AppViewModel.App.StructureViewModel.VMGrids.Delete(itemGrid);
                                    AppViewModel.App.StructureViewModel.VMGrids.Save();
                                }

                                var duplicatedSelectedGrid = await AppViewModel.App.StructureViewModel.VMGrids.DuplicateGrid(SelectedGrid, false, SelectedStructureSet);

                                CurrentValue.IsExecute = true;
                                CurrentValue.JumpInfo.BaseJumpEntityType = "Grid";
                                CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                                if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                                {
                                    CurrentValue.JumpInfo.TargetIdsList.Clear();
                                    CurrentValue.JumpInfo.TargetIdsList.Add(Grid, duplicatedSelectedGrid.ID);
                                }
                                else
                                {
                                    CurrentValue.JumpInfo.TargetIdsList[Grid] = duplicatedSelectedGrid.ID;
                                }

                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                CurrentGrid.JumpType = JumpTypeEnum.ToGrid;
                            }
                            else
                            {
                                var itemGrid = AppViewModel.App.StructureViewModel.VMGrids.Items.FirstOrDefault(f => f.ID == SelectedGrid.ID);
                                if (itemGrid != null)
                                {
                                    AppViewModel.App.StructureViewModel.VMGrids.Delete(itemGrid);
                                    AppViewModel.App.StructureViewModel.VMGrids.Save();
                                }

                                var duplicatedSelectedGrid = await AppViewModel.App.StructureViewModel.VMGrids.DuplicateGrid(SelectedGrid, false, SelectedStructureSet);

                                CurrentValue.IsExecute = true;
                                CurrentValue.JumpInfo.BaseJumpEntityType = "Grid";
                                CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                                if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                                {
                                    CurrentValue.JumpInfo.TargetIdsList.Clear();
                                    CurrentValue.JumpInfo.TargetIdsList.Add(Grid, duplicatedSelectedGrid.ID);
                                }
                                else
                                {
                                    CurrentValue.JumpInfo.TargetIdsList[Grid] = duplicatedSelectedGrid.ID;
                                }

                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                CurrentGrid.JumpType = JumpTypeEnum.ToGrid;
                            }

                            // Only the Grid branch refreshes and saves the execution plugins of
                            // the app's grid list.
                            AppViewModel.App.StructureViewModel.VMGrids.VMExecutionPlugin.Refresh();
                            AppViewModel.App.StructureViewModel.VMGrids.VMExecutionPlugin.Save();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                await MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Needs at least two cards in the selected container. It sets the "Card" target to
        /// SelectedTargetCell, marks the current card ToCard, serialises and returns true. Any
        /// exception, including the one for a single card or a null target, becomes an alert and
        /// false.
        /// </summary>
        private bool ManageJumpToCard(JumpInfo jumpInfo)
        {
            try
            {
                if (AvailableCells.Count <= 1)
                {
                    // The throw is caught just below, so the message ends up as an alert instead
                    // of leaving the method.
                    throw new Exception("La cella selezionata contiene solo una scheda!");
                }

                if (!hasJumps(CurrentCell))
                {
                    var cardJumpsCount = CheckCardsForJumpPlugin(AvailableCells);

                    switch ("OK")
                    {
                        case "OK":
                            {
                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToCard;
                                CurrentValue.IsExecute = true;
                                if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Card))
                                {
                                    // Unlike the grid paths, an added "Card" key does not clear
                                    // the other keys. For example, {"Grid": "g"} becomes {"Grid":
                                    // "g", "Card": id}.
                                    CurrentValue.JumpInfo.TargetIdsList.Add(Card, SelectedTargetCell.ID);
                                }
                                else
                                {
                                    CurrentValue.JumpInfo.TargetIdsList[Card] = SelectedTargetCell.ID;
                                }

                                break;
                            }

                        case "CANCEL":
                            return false;
                    }

                    CurrentCell.JumpType = JumpTypeEnum.ToCard;
                }
                else
                {
                    CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToCard;
                    CurrentValue.IsExecute = true;
                    if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Card))
                    {
                        CurrentValue.JumpInfo.TargetIdsList.Add(Card, SelectedTargetCell.ID);
                    }
                    else
                    {
                        CurrentValue.JumpInfo.TargetIdsList[Card] = SelectedTargetCell.ID;
                    }

                    CurrentCell.JumpType = JumpTypeEnum.ToCard;
                }

                // Serialising into SelectedConfiguration.Value is what makes the change persist.
                // SetJump then reports it because this method returns true.
                SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);
                return true;
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so false is returned while the alert is still open.
                MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
                return false;
            }
        }

        /// <summary>
        /// Sets the "StructureSet" target to SelectedStructureSet's ID, adding or overwriting only
        /// that key. It always serialises and returns true, so SetJump always reports the change. A
        /// card caller's current card is also marked ToStructure.
        /// </summary>
        private bool ManageJumpToStructureSet(JumpInfo jumpInfo)
        {
            CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToStructure;
            CurrentValue.IsExecute = true;
            if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(StructureSet))
            {
                CurrentValue.JumpInfo.TargetIdsList.Add(StructureSet, SelectedStructureSet.ID);
            }
            else
            {
                CurrentValue.JumpInfo.TargetIdsList[StructureSet] = SelectedStructureSet.ID;
            }

            if (CurrentValue.CallingEntity == "Card")
            {
                if (CurrentCell != null) CurrentCell.JumpType = JumpTypeEnum.ToStructure;

                SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);
                return true;
            }

            SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);
            return true;
        }

        /// <summary>
        /// Stores SelectedGrid as the "Grid" target. It then serialises, closes the popup and
        /// returns true. Cancelling the chain prompt returns false before serialising, so the popup
        /// stays open; exceptions are shown as an alert and give false.
        /// </summary>
        private async Task<bool> ManageJumpToGrid(JumpInfo jumpInfo)
        {
            var hasChanged = false;

            try
            {
                switch (jumpInfo.BaseJumpEntityType)
                {
                    case "Card":
                        {
                            if (!hasJumps(CurrentCell))
                            {
                                // Only the dictionary's single value, the to-next count, is read
                                // here, in the prompt condition below.
                                var cardsJumpsCount = CheckCardsForJumpPlugin(AvailableCells);
                                string res;

                                // && binds tighter than ||, as in ManageJumpToGridCopy: a
                                // ToNextCard card always prompts, and a ToNextCardWithReverse card
                                // prompts only when the to-next count is above 1.
                                if (CurrentCell.JumpType == JumpTypeEnum.ToNextCard || CurrentCell.JumpType == JumpTypeEnum.ToNextCardWithReverse && cardsJumpsCount.Values.First() > 1)
                                {
                                    res = await Commands.DisplayAlert.CallAsync<string>("WARNING: Questa scheda è parte di una catena di salti. Preseguire comunque?", "OK", "CANCEL", new string[0]);
                                }
                                else
                                {
                                    res = "OK";
                                }

                                switch (res)
                                {
                                    case "OK":
                                        CurrentValue.JumpInfo.BaseJumpEntityType = "Card";
                                        CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                                        // A missing "Grid" key empties the dictionary first, so a
                                        // card that pointed elsewhere keeps only the grid target.
                                        // An existing "Grid" key is overwritten and the other keys
                                        // stay.
                                        if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                                        {
                                            CurrentValue.JumpInfo.TargetIdsList.Clear();
                                            CurrentValue.JumpInfo.TargetIdsList.Add(Grid, SelectedGrid.ID);
                                        }
                                        else
                                        {
                                            CurrentValue.JumpInfo.TargetIdsList[Grid] = SelectedGrid.ID;
                                        }

                                        CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                        hasChanged = true;
                                        break;
                                    case "CANCEL":
                                        hasChanged = false;
                                        return hasChanged;
                                }

                                CurrentCell.JumpType = JumpTypeEnum.ToGrid;
                                hasChanged = true;
                                // This break leaves the Card case, so the statements after the if
                                // block run only for a card that already has jump plugins.
                                break;
                            }

                            CurrentValue.JumpInfo.BaseJumpEntityType = "Card";
                            CurrentValue.JumpInfo.BaseJumpId = CurrentCell.ID;
                            if (!CurrentValue.JumpInfo.TargetIdsList.Keys.Contains(Grid))
                            {
                                CurrentValue.JumpInfo.TargetIdsList.Clear();
                                CurrentValue.JumpInfo.TargetIdsList.Add(Grid, SelectedGrid.ID);
                            }
                            else
                            {
                                CurrentValue.JumpInfo.TargetIdsList[Grid] = SelectedGrid.ID;
                            }

                            CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                            CurrentCell.JumpType = JumpTypeEnum.ToGrid;
                            hasChanged = true;
                            break;
                        }

                    case "Grid":
                        {
                            // The grid editor's working grid is checked and marked, not
                            // CurrentGrid.
                            var oldGrid = gridEditorViewModelState.WorkingGrid;
                            if (!hasJumps(oldGrid))
                            {
                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                CurrentValue.JumpInfo.BaseJumpEntityType = "Grid";
                                // With no jump plugins yet, only the "Grid" key is set or added,
                                // and other target keys survive.
                                if (CurrentValue.JumpInfo.TargetIdsList.ContainsKey("Grid"))
                                    CurrentValue.JumpInfo.TargetIdsList["Grid"] = SelectedGrid.ID;
                                else
                                    CurrentValue.JumpInfo.TargetIdsList.Add("Grid", SelectedGrid.ID);

                                oldGrid.JumpType = JumpTypeEnum.ToGrid;
                            }
                            else
                            {
                                oldGrid.JumpType = JumpTypeEnum.ToGrid;

                                CurrentValue.JumpInfo.JumpType = Jump.JumpType.ToGrid;
                                CurrentValue.JumpInfo.BaseJumpEntityType = "Grid";

                                // When the grid already has jump plugins, the whole target
                                // dictionary is replaced, leaving "Grid" as its only key.
                                CurrentValue.JumpInfo.TargetIdsList = new Dictionary<string, string>()
                                {
                                    { "Grid", SelectedGrid.ID },
                                };
                            }

                            hasChanged = true;
                            break;
                        }
                }

                SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);
                // The popup is closed only on this success path. The cancel and catch paths return
                // before it.
                ClosePopup();
                return hasChanged;
            }
            catch (Exception ex)
            {
                await MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
                return false;
            }
        }

        private void SetJumpToNext(JumpInfo jumpInfo)
        {
            try
            {
                // The check needs at least two cards in the selected container. ManageJumpToNext
                // shows its own alert for exceptions.
                if (AvailableCells.Count() <= 1) throw new Exception("E' possibile eseguire il salto solo tra 2 o più schede");
                ManageJumpToNext(jumpInfo.Reverse);
            }
            catch (Exception ex)
            {
                MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns a one-entry dictionary {jump-plugin count: to-next count}, and callers read its
        /// only key and value. The loop counts per execution plugin: the key grows for each plugin
        /// whose JumpType is not None, and the value grows once per plugin of a cell whose own
        /// JumpType is a to-next type. For example, a ToNextCard cell with 2 plugins, one of them
        /// ToCard, plus a cell with no plugins gives {1: 2}.
        /// </summary>
        private Dictionary<int, int> CheckCardsForJumpPlugin(ObservableCollection<Matrix.Shared.Models.Cell> cells)
        {
            var result = new Dictionary<int, int>();
            var cardJumpsCount = 0;
            var cardJumpsToNextCount = 0;

            foreach (var cellItem in cells)
            {
                foreach (var exPlugin in cellItem.ExecutionPlugins)
                {
                    if (exPlugin.JumpType != JumpTypeEnum.None)
                        cardJumpsCount++;

                    if (cellItem.JumpType == JumpTypeEnum.ToNextCard || cellItem.JumpType == JumpTypeEnum.ToNextCardWithReverse) cardJumpsToNextCount++;
                }
            }

            result.Add(cardJumpsCount, cardJumpsToNextCount);

            return result;
        }

        /// <summary>
        /// Builds a chain across the selected container's cards. It does nothing when any card
        /// already has an execution plugin with a jump type. Otherwise it removes the jump
        /// executions from the editor's selected cell and raises
        /// CreateNewExecutionWithConfiguration once per chained card, each time with a fresh
        /// JumpConfiguration.
        /// </summary>
        public async void ManageJumpToNext(bool reverse)
        {
            var cardsJumpsCount = CheckCardsForJumpPlugin(AvailableCells);

            try
            {
                string result;

                // No prompt is shown; a count above zero goes straight to the CANCEL case.
                if (cardsJumpsCount.Keys.First() > 0)
                {
                    result = "CANCEL";
                }
                else
                {
                    result = "OK";
                }

                switch (result)
                {
                    case "OK":
                        {
                            // Only executions whose Plugin_ID equals the jump plugin's ID are
                            // removed, and only from the editor's selected cell. ToList takes a
                            // snapshot, so removing does not disturb the enumeration.
                            var executionPlugins = gridEditorViewModelState.SelectedCell.ExecutionPlugins.Where(ex => ex.Plugin_ID == CurrentJumpPluginId).ToList();

                            foreach (var executionPlugin in executionPlugins)
                            {
                                gridEditorViewModelState.SelectedCell.ExecutionPlugins.Remove(executionPlugin);
                            }

                            if (reverse)
                            {
                                // With reverse, every card gets a link, including the last one.
                                // For example, cards [a, b, c] in ZIndex order produce events for
                                // a, b and c, all marked ToNextCardWithReverse.
                                for (var i = 0; i < AvailableCells.Count; i++)
                                {
                                    var jumpInfo = new JumpInfo()
                                    {
                                        JumpType = Jump.JumpType.ToNextCardWithReverse,
                                        Reverse = true,
                                    };

                                    var outputValue = JsonConvert.SerializeObject(new JumpConfiguration()
                                    {
                                        JumpInfo = jumpInfo,
                                        IsExecute = true,
                                        PluginWorkItemData = CurrentValue.PluginWorkItemData,
                                    });

                                    // The same SelectedConfiguration object is passed with every
                                    // event, and its Value is overwritten before each one, so a
                                    // handler has to read Value during the call. After the loop,
                                    // it holds the last card's configuration.
                                    SelectedConfiguration.Value = outputValue;
                                    AvailableCells.ElementAt(i).JumpType = JumpTypeEnum.ToNextCardWithReverse;
                                    CreateNewExecutionWithConfiguration?.Invoke(this, (AvailableCells[i], SelectedConfiguration));
                                }

                                break;
                            }

                            // Without reverse, the last card gets no link. For example, [a, b, c]
                            // produces events for a and b only.
                            for (var i = 0; i < AvailableCells.Count - 1; i++)
                            {
                                var jumpInfo = new JumpInfo()
                                {
                                    JumpType = Jump.JumpType.ToNextCard,
                                };

                                var outputValue = JsonConvert.SerializeObject(new JumpConfiguration()
                                {
                                    JumpInfo = jumpInfo,
                                    IsExecute = true,
                                    PluginWorkItemData = CurrentValue.PluginWorkItemData,
                                });

                                SelectedConfiguration.Value = outputValue;
                                AvailableCells.ElementAt(i).JumpType = JumpTypeEnum.ToNextCard;
                                CreateNewExecutionWithConfiguration?.Invoke(this, (AvailableCells[i], SelectedConfiguration));
                            }

                            break;
                        }

                    case "CANCEL":
                        return;
                }
            }
            catch (Exception ex)
            {
                await MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Same as AddCellToBrowseCells, but always with SelectedBrowseTargetCell. It does nothing
        /// in browse-to-next mode or when no target card is chosen.
        /// </summary>
        public void AddToJumpSummary()
        {
            BrowsingInfoDictionary = BrowsingInfoDictionary ?? new Dictionary<string, string>();

            if (BrowseNext || SelectedBrowseTargetCell == null)
            {
                return;
            }

            if (BrowsingInfoDictionary.Keys.Contains(SelectedCellContainer?.ID))
            {
                if (SelectedCellContainer != null) BrowsingInfoDictionary[SelectedCellContainer.ID] = SelectedBrowseTargetCell?.ID;
            }
            else
            {
                if (SelectedCellContainer != null) BrowsingInfoDictionary.Add(SelectedCellContainer.ID, SelectedBrowseTargetCell?.ID);
            }

            UpdateBrowsingSummary(SelectedCellContainer, SelectedBrowseTargetCell);
        }

        /// <summary>
        /// Keeps one display row per container ID. A new container appends a row, and a known
        /// container updates its row in place. Writing the row back through the indexer makes the
        /// ObservableCollection raise a Replace notification, so the view refreshes even though the
        /// same object is stored.
        /// </summary>
        private void UpdateBrowsingSummary(Matrix.Shared.Models.CellContainer selectedBrowseContainer, Matrix.Shared.Models.Cell selectedBrowseTargetCard)
        {
            if (BrowsingSummaryInfoCollection.All(info => info.SelectedCellId != selectedBrowseContainer?.ID))
            {
                if (selectedBrowseContainer != null)
                {
                    BrowsingSummaryInfoCollection.Add(new BrowsingSummaryInfo()
                    {
                        SelectedCell = selectedBrowseTargetCard,
                        SelectedCellId = selectedBrowseContainer.ID,
                        SelectedCellName = selectedBrowseContainer.Name,
                        BrowseTargetCardName = selectedBrowseTargetCard?.Name,
                    });
                }
            }
            else
            {
                // Single finds exactly one row, because rows are only ever added for IDs that no
                // row has yet.
                var browsingSummaryInfo = BrowsingSummaryInfoCollection.Single(info => info.SelectedCellId == selectedBrowseContainer.ID);
                browsingSummaryInfo.SelectedCell = selectedBrowseTargetCard;
                browsingSummaryInfo.SelectedCellId = selectedBrowseContainer.ID;
                browsingSummaryInfo.SelectedCellName = selectedBrowseContainer.Name;
                browsingSummaryInfo.BrowseTargetCardName = selectedBrowseTargetCard?.Name;
                var index = BrowsingSummaryInfoCollection.IndexOf(browsingSummaryInfo);
                BrowsingSummaryInfoCollection[index] = browsingSummaryInfo;
            }
        }

        /// <summary>
        /// Removes SelectedCellContainer's entry and its display row, keeping the two in step. It
        /// needs a selected container and an existing dictionary, which Init creates.
        /// </summary>
        public void RemoveFromJumpSummary()
        {
            if (BrowsingInfoDictionary.Keys.Contains(SelectedCellContainer.ID))
            {
                BrowsingInfoDictionary.Remove(SelectedCellContainer.ID);
            }

            var summaryInfo = BrowsingSummaryInfoCollection.FirstOrDefault(item => item.SelectedCellId == SelectedCellContainer.ID);
            if (summaryInfo == null) return;
            BrowsingSummaryInfoCollection.Remove(summaryInfo);
        }

        /// <summary>
        /// Copies the mode flags into the saved JumpInfo and stores the selection of the active
        /// mode. It serialises and returns true only when that selection is non-empty; otherwise it
        /// returns false, and the flags already set stay on CurrentValue without being serialised.
        /// </summary>
        private bool StoreBrowseInfos()
        {
            var result = false;

            try
            {
                if (CurrentValue.JumpInfo != null)
                {
                    CurrentValue.JumpInfo.JumpType = Jump.JumpType.Browse;
                    CurrentValue.JumpInfo.Reverse = Reverse;
                    CurrentValue.JumpInfo.BrowseNext = BrowseNext;
                    CurrentValue.IsExecute = true;

                    if (BrowseNext)
                    {
                        if (SelectedContainersForBrowseToNext == null || !SelectedContainersForBrowseToNext.Any())
                        {
                            result = false;
                            return result;
                        }

                        if (CurrentValue.JumpInfo.BrowseToNextContainersList != null)
                        {
                            // New container IDs are merged into the saved list and existing ones
                            // stay. For example, a saved [c1] with [c2] selected becomes [c1, c2].
                            SelectedContainersForBrowseToNext.ToList().ForEach(cc =>
                            {
                                if (!CurrentValue.JumpInfo.BrowseToNextContainersList.Contains(cc.ID))
                                {
                                    CurrentValue.JumpInfo.BrowseToNextContainersList?.Add(cc.ID);
                                }
                            });
                        }
                        else
                        {
                            CurrentValue.JumpInfo.BrowseToNextContainersList = new List<string>();
                            SelectedContainersForBrowseToNext?.ToList().ForEach(cc =>
                            {
                                CurrentValue.JumpInfo.BrowseToNextContainersList?.Add(cc.ID);
                            });
                        }
                    }
                    else
                    {
                        if (BrowsingInfoDictionary == null || !BrowsingInfoDictionary.Any())
                        {
                            result = false;
                            return result;
                        }

                        if (CurrentValue.JumpInfo.BrowseDictionary != null)
                        {
                            // The dictionary object itself is stored, not a copy, so later edits
                            // or clears of BrowsingInfoDictionary change the saved JumpInfo as
                            // well.
                            CurrentValue.JumpInfo.BrowseDictionary = BrowsingInfoDictionary;
                        }
                        else
                        {
                            CurrentValue.JumpInfo.BrowseDictionary = new Dictionary<string, string>();
                            CurrentValue.JumpInfo.BrowseDictionary = BrowsingInfoDictionary;
                        }
                    }

                    // Only the card being configured is marked Browse. A grid caller with no
                    // current card changes no entity.
                    if (CurrentCell != null) CurrentCell.JumpType = JumpTypeEnum.Browse;

                    SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);
                    result = true;
                }

                return result;
            }
            catch (Exception ex)
            {
                MainPage.DisplayAlert("WARNING:", ex.Message, "Ok");
                return result;
            }
        }

        /// <summary>
        /// The pop is started and not awaited, so this returns before the popup has closed.
        /// </summary>
        private void ClosePopup()
        {
            navigationService.PopRGPopupAsync();
        }
    }
}
