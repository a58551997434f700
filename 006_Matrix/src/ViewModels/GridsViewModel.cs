using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Matrix.View.Player;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Command = Xamarin.Forms.Command;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.ViewModels
{
    /// <summary>
    /// view model for grids view
    /// </summary>
    internal class GridsViewModel : EditorBaseViewModel
    {
        #region private_members

        /// <summary>
        /// repository for structure sets
        /// </summary>
        private readonly IGenericRepository<StructureSet> structureSetRepository;

        /// <summary>
        /// repository for grids
        /// </summary>
        private readonly IGenericRepository<Grid> gridRepository;

        /// <summary>
        /// repository for cell containers
        /// </summary>
        private readonly IGenericRepository<CellContainer> cellContainerRepository;

        /// <summary>
        /// repository for cells
        /// </summary>
        private readonly IGenericRepository<Cell> cellRepository;

        /// <summary>
        /// repository for contents
        /// </summary>
        private readonly IGenericRepository<Content> contentRepository;

        /// <summary>
        /// repository for execution plugins
        /// </summary>
        private readonly IGenericRepository<ExecutionPlugin> executionPluginRepository;

        /// <summary>
        /// repository for configurations
        /// </summary>
        private readonly IGenericRepository<Configuration> configurationRepository;

        /// <summary>
        /// service for grid related operations
        /// </summary>
        private readonly IGridService gridService;

        private readonly IStructureService structureService;

        /// <summary>
        /// service for structure set related operations
        /// </summary>
        private readonly IStructureSetService structureSetService;

        /// <summary>
        /// List of grids attached to selected structure
        /// </summary>
        private ObservableCollection<Grid> gridsList;

        /// <summary>
        /// currently selected grid
        /// </summary>
        private Grid selectedGrid;

        /// <summary>
        /// currently selected structure set's name
        /// </summary>
        private string structureSetName;
        #endregion

        #region public_properties

        /// <summary>
        /// gets/sets grids list
        /// </summary>
        public ObservableCollection<Grid> GridsList
        {
            get => gridsList;
            set => SetProperty(ref gridsList, value);
        }

        /// <summary>
        /// gets/sets selected grid
        /// </summary>
        public Grid SelectedGrid
        {
            get => selectedGrid;
            // Every selection change is pushed to the current state service, including a null
            // selection, so the editor and player views open whatever grid is selected here.
            set => SetProperty(ref selectedGrid, value, onChanged: () =>
                       {
                           currentStateService.SetCurrentGrid(value);
                       });
        }

        /// <summary>
        /// gets/sets name of the structure set
        /// </summary>
        public string StructureSetName
        {
            get => structureSetName;
            set => SetProperty(ref structureSetName, value);
        }

        /// <summary>
        /// command that navigates to home screen
        /// </summary>
        public ICommand HomeCommand { get; private set; }

        /// <summary>
        /// A command which is called when the user selects a grid
        /// </summary>
        public ICommand SelectedGridTappedCommand { get; private set; }

        /// <summary>
        /// A command which lets the user play selected grid
        /// </summary>
        public Command PlaySelectedGridCommand { get; private set; }

        /// <summary>
        /// command that lets the user edit the selected grid
        /// </summary>
        public Command EditSelectedGridCommand { get; private set; }

        /// <summary>
        /// Command which lets the user search for the grids in the list
        /// </summary>
        public Command SearchCommand { get; private set; }

        /// <summary>
        /// A command which triggers to show popup with options for Entity
        /// </summary>
        public Command ShowEntityOptionsMatrixPopupCommand { get; private set; }

        #endregion

        #region constructor

        public GridsViewModel(INavigationService navigationService,
            IGenericRepository<User> userRepository,
            IGenericRepository<StructureSet> structureSetRepository,
            IGenericRepository<Grid> gridRepository,
            IGenericRepository<CellContainer> cellContainerRepository,
            IGenericRepository<Cell> cellRepository,
            IGenericRepository<Content> contentRepository,
            IGenericRepository<ExecutionPlugin> executionPluginRepository,
            IGenericRepository<Configuration> configurationRepository,
            ICurrentStateService currentStateService,
            IGridService gridService,
            IStructureService structureService,
            IStructureSetService structureSetService) : base(navigationService, currentStateService, userRepository)
        {
            // initialize bindable commands
            InitializeCommands();

            this.structureSetRepository = structureSetRepository;
            this.gridRepository = gridRepository;
            this.cellContainerRepository = cellContainerRepository;
            this.cellRepository = cellRepository;
            this.contentRepository = contentRepository;
            this.executionPluginRepository = executionPluginRepository;
            this.configurationRepository = configurationRepository;
            this.gridService = gridService;
            this.structureService = structureService;
            this.structureSetService = structureSetService;
        }
        #endregion

        #region methods
        public override async Task InitializeAsync(object parameter)
        {
            // set values for bindable properties
            StructureSetName = currentStateService.CurrentStructureSet.Name;
            // StructureID must be set before loading, because the grid query filters on it; the
            // setter also unescapes the value.
            StructureID = currentStateService.CurrentStructure.ID;

            // load all grids for the current structure
            await loadAllGridsForStructureAsync();

            // initialize instantiated member variables
            await base.InitializeAsync(parameter);

            if (currentStateService.CurrentGrid != null)
            {
                // The selection is matched by ID against the freshly loaded list, so a current
                // grid from another structure leaves nothing selected.
                SelectedGrid = GridsList.FirstOrDefault(x => x.ID == currentStateService.CurrentGrid.ID);
            }
        }

        /// <summary>
        /// loads all grids associated with the current structure
        /// </summary>
        private async Task loadAllGridsForStructureAsync()
        {
            // populate all grids for the setect structure from the database
            IEnumerable<Grid> grids = await gridRepository.SearchAsync(x => x.Structure_ID.Equals(StructureID));

            // initialize grids list with values from the database
            GridsList = new ObservableCollection<Grid>(grids);

            // Only the grids just loaded are checked, so a starting grid stored outside this
            // structure does not count here.
            Grid startingGrid = grids.FirstOrDefault(g => g.IsStartingGrid);

            // if starting grid is not set, then designate the first one as starting grid
            if (GridsList.Count > 0 && startingGrid == null)
            {
                // The first grid in query order becomes the starting grid when none is flagged, so
                // the list always has one once it holds any grid.
                await setStartingGrid(grids.FirstOrDefault());
            }
        }

        private void InitializeCommands()
        {
            // initialize command for add button
            AddCommand = new Command(async () => await add());

            // initialize command for "BackToStructureSets" button
            HomeCommand = new Command(goHome);

            // initialize command for delete button
            DeleteCommand = new Command<object>(async (parameter) => await delete(parameter));

            // initialize command which lets the user select grid
            SelectedGridTappedCommand = new Command(SelectedGrid_Tapped);

            PlaySelectedGridCommand = new Command(async () => await playSelectedGrid());

            EditSelectedGridCommand = new Command(async () => await editSelectedGrid());

            SearchCommand = new Command<object>(async (parameter) => await searchGrids(parameter));

            ShowEntityOptionsMatrixPopupCommand = new Command<object>(async (parameter) => await ShowEntityOptionsMatrixPopup(parameter));
        }

        /// <summary>
        /// a public method which enables to show popup containing all the editor options
        /// </summary>
        /// <param name="parameter">command binding parameter</param>
        /// <returns>a task that holds the result</returns>
        private async Task ShowEntityOptionsMatrixPopup(object parameter)
        {
            // The popup is built for the current SelectedGrid, and every option below acts on that
            // grid instead of the command parameter.
            object closeType = await navigationService.ShowPopupAsync(new EntityOptionsMatrixPopup(SelectedGrid));

            if (closeType is EntityOptions)
            {
                switch ((EntityOptions)closeType)
                {
                    case EntityOptions.ShowGrids:
                        break;
                    case EntityOptions.EditGrid:
                        await editSelectedGrid();
                        break;
                    case EntityOptions.Play:
                        await playSelectedGrid();
                        break;
                    case EntityOptions.Rename:
                        await rename(SelectedGrid);
                        break;
                    case EntityOptions.SetPreviewImage:
                        await setPreviewImage();
                        break;
                    case EntityOptions.Duplicate:
                        await duplicateGrids(new List<Grid> { SelectedGrid }, null, null);
                        break;
                    case EntityOptions.CopyTo:
                        var userId = currentStateService.CurrentUser.ID;
                        var currentStructureSetId = currentStateService.CurrentStructureSet.ID;
                        // Copy targets are this user's other structure sets, with the current set
                        // left out, shown newest first.
                        var structureSetPage = await structureSetRepository.SearchAsync(x => x.User_ID == userId && x.ID != currentStructureSetId);
                        var structureSets = structureSetPage.OrderByDescending(ss => ss.CreationDate);

                        StructureSet structureSet =  await  navigationService.ShowPopupAsync(new CopyGridToPopup(structureSets)) as StructureSet;

                        // A null result means the popup was closed without picking a set.
                        if (structureSet == null)
                            break;

                        var structureSets_allStructures = await structureSetService.LoadAllStructuresByStructureSetAsync(structureSet);

                        if (structureSets_allStructures == null)
                            break;

                        // Grids are copied into the target set's ChildStructure, as returned by
                        // the service.
                        await exportGridTo(new List<Grid> { SelectedGrid }, structureSets_allStructures.ChildStructure, structureSets_allStructures);
                        
                        break;
                    case EntityOptions.SetStartingGrid:
                        // After the flag is set the list is reloaded so each grid shows its
                        // current IsStartingGrid value.
                        await setStartingGrid(SelectedGrid);
                        await loadAllGridsForStructureAsync();
                        break;
                    case EntityOptions.Delete:
                       await delete(SelectedGrid);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// a method that is called when the user selects a grid - this will load the grid/player view depending
        /// on the permissions 
        /// </summary>
        private async void SelectedGrid_Tapped()
        {
            // avoid creating an execution plugin if nothing is selected
            if (SelectedGrid == null)
                return;

            // if the user has permissions to edit then load the grid editor view
            if (AppViewModel.App.CanEdit)
            {
                await navigationService.NavigateTo<GridEditorView>(() => new GridEditorView());
            }
            else if (AppViewModel.App.CanPlay)
            {
                // otherwise load the player view
                await navigationService.NavigateTo<PlayerPlayStructure>(() => new PlayerPlayStructure(SelectedGrid.ID), SelectedGrid.ID);
            }
        }

        /// <summary>
        /// Name, Columns and Rows keep the values entered in the popup. ID, creation time, owning
        /// structure, preview image and background colour are always overwritten.
        /// </summary>
        private void populateNewGrid(ref Grid newGrid)
        {
            // A new GUID string is used so the grid's ID never collides with an existing one.
            newGrid.ID = Guid.NewGuid().ToString();
            newGrid.CreationDate = DateTime.Now;
            newGrid.Name = newGrid.Name;
            newGrid.Structure_ID = StructureID;
            newGrid.PreviewImage = "AutoGridPreview.jpg";
            newGrid.EntityBackgroundColor = "#FF222735";
            newGrid.Columns = newGrid.Columns;
            newGrid.Rows = newGrid.Rows;
        }

        /// <summary>
        /// a method that opens a popup which lets the user create a new grid
        /// </summary>
        /// <returns>a task that holds the result</returns>
        private async Task add()
        {
            // get a reference to the newly created grid
            var result = await navigationService.ShowPopupAsync(new AddGridPopup());

            // return if no grid is created
            if (result == null)
                return;

            Grid newGrid = result as Grid;

            populateNewGrid(ref newGrid);

            await gridRepository.InsertAsync(newGrid);

            GridsList.Add(newGrid);

            SelectedGrid = newGrid;

            // The first grid added to an empty structure becomes its starting grid.
            if (GridsList.Count == 1)
            {
                await setStartingGrid(newGrid);
            }
        }

        private async Task playSelectedGrid() => await navigationService.NavigateTo<PlayerPlayStructure>(() => new PlayerPlayStructure(SelectedGrid.ID), SelectedGrid.ID);

        private async Task editSelectedGrid() => await navigationService.NavigateTo<GridEditorView>(() => new GridEditorView());

        private async Task rename(Grid grid)
        {
            if (grid != null)
            {
                // A null result means the popup was cancelled, and the name is then left as it is.
                string result = await navigationService.ShowPopupAsync(new RenameEntityPopup(grid.Name)) as string;

                if (result != null)
                {
                    grid.Name = result;
                    await gridRepository.UpdateAsync(grid.ID, grid);
                }
            }
        }

        /// <summary>
        /// The preview image popup is given the key "GridPreviewImage"; the grid itself is not
        /// passed.
        /// </summary>
        private async Task setPreviewImage() => await navigationService.ShowRGPopupAsync(new ChooseImagePopup("GridPreviewImage"));

        private async Task exportGridTo(IEnumerable<Grid> gridsToExport, Structure newStructure, StructureSet newStructureSet)
        {
            if (gridsToExport == null)
                return;

            // copy the grids into the target structure
            await duplicateGrids(gridsToExport, newStructure, newStructureSet);
        }

        private async Task duplicateGrids(IEnumerable<Grid> gridsToCopy, Structure newStructure = null, StructureSet newStructureSet = null)
        {
            // The import service is resolved from the container at call time rather than being
            // passed into the constructor.
            var importService = App.Container.Resolve<IEntityImportService>();

            // make a copy of the parameter to avoid modifying the original
            var json = JsonConvert.SerializeObject(gridsToCopy, new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
            });

            // Round-tripping through JSON gives separate Grid objects, so clearing the starting
            // flag below does not touch the grids shown in the list.
            IEnumerable<Grid> copiedGrids = JsonConvert.DeserializeObject<IEnumerable<Grid>>(json);

            #region gather_entities_related_to_grids_recursively

            List<Grid> allGrids = new List<Grid>();
            List<CellContainer> allCellContainers = new List<CellContainer>();
            List<Cell> allCells = new List<Cell>();
            List<Content> allContents = new List<Content>();
            List<ExecutionPlugin> allExecutionPlugins = new List<ExecutionPlugin>();
            List<Configuration> allConfiguration = new List<Configuration>();

            var contentsRepository = App.Container.Resolve<IGenericRepository<Content>>();

            allGrids.AddRange(copiedGrids);

            // The walk goes grid, then cell containers, then cells, then contents, and collects
            // execution plugins and their configurations for both grids and cells. The import sees
            // all of them together in one container.
            foreach (var grid in copiedGrids)
            {
                // this is to avoid the situation where the user selects a starting grid in one structure
                // and the user selects the exports the same grid, which will result in no grids to show
                // because there already exists a starting grid
                grid.IsStartingGrid = false;

                // Child lookups still use the original grid IDs copied over through JSON. Giving
                // the grids new IDs before this point would make these searches find nothing.
                var cellContainers = (await cellContainerRepository.SearchAsync(x => x.Grid_ID == grid.ID)).ToList();
                allCellContainers.AddRange(cellContainers);

                var executionPluginsOnGrid = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == grid.ID)).ToList();
                allExecutionPlugins.AddRange(executionPluginsOnGrid);

                // get each grid's execution plugin list
                foreach (var gridExecutionPlugin in executionPluginsOnGrid)
                {
                    IEnumerable<Configuration> configsOnGrid = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == gridExecutionPlugin.ID)).ToList();
                    allConfiguration.AddRange(configsOnGrid);
                }

                foreach (var cellContainer in cellContainers)
                {
                    var cells = (await cellRepository.SearchAsync(x => x.CellContainer_ID == cellContainer.ID)).ToList();
                    allCells.AddRange(cells);

                    foreach (var cell in cells)
                    {
                        var contents = (await contentsRepository.SearchAsync(x => x.Cell_ID == cell.ID)).ToList();

                        allContents.AddRange(contents);

                        IEnumerable<ExecutionPlugin> executionPluginsOnCell = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == cell.ID)).ToList();

                        allExecutionPlugins.AddRange(executionPluginsOnCell);

                        // get each cell's execution plugin list
                        foreach (var cellExecutionPlugin in executionPluginsOnCell)
                        {
                            var configsOnCells = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == cellExecutionPlugin.ID)).ToList();
                            allConfiguration.AddRange(configsOnCells);
                        }
                    }
                }
            }
            #endregion

            InMemoryEntitiesContainer entitiesContainer = new InMemoryEntitiesContainer
            {
                Grids = allGrids,
                CellContainers = allCellContainers,
                Cells = allCells,
                Contents = allContents,
                ExecutionPlugins = allExecutionPlugins,
                Configurations = allConfiguration
            };

            // This is a copy to another structure only when the target exists and differs from the
            // current one. A duplicate, which passes a null structure, falls to the else branch.
            if (newStructure != null && newStructure.ID != StructureID)
            {
                entitiesContainer.Structures.Add(newStructure);
                entitiesContainer.StructureSets.Add(newStructureSet);

                // The import runs before the loop reads entitiesContainer.Grids, so the loop sees
                // the grids as the import left them.
                await importService.ImportGridsAsync(entitiesContainer, null, true, false);

                foreach (var grid in entitiesContainer.Grids)
                {
                    // Copied grids are moved to the target structure and saved. They are not added
                    // to GridsList because they belong to another structure.
                    grid.Structure_ID = newStructure.ID;
                    await gridRepository.UpdateAsync(grid.ID, grid);
                }
            }
            else
            {
                await importService.ImportGridsAsync(entitiesContainer, null, true, false);

                foreach (var grid in entitiesContainer.Grids)
                {
                    // Duplicates stay in this structure, so they are shown right away without
                    // reloading the list.
                    GridsList.Add(grid);
                }
            }
        }

        /// <summary>
        /// This marks the grid locally, then persists the flag and copies the returned grid's
        /// preview image to the current structure set. Any exception from these steps is swallowed.
        /// </summary>
        private async Task setStartingGrid(Grid grid)
        {
            try
            {
                if (grid != null)
                {
                    grid.IsStartingGrid = true;
                    // The grid is replaced with the one the service returns, so the preview image
                    // comes from the saved state.
                    grid = await gridService.SetIsStartingFlag(grid.ID, true);
                    await structureSetService.SetPreviewImage(currentStateService.CurrentStructureSet.ID, grid.PreviewImage);
                }
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// deletes the grid passed as parameter and all of its descendants from the collection
        /// </summary>
        /// <param name="parameter">view bindable command binding parameter</param>
        /// <returns>a task that holds the result</returns>
        private async Task delete(object parameter)
        {
            // Deletion goes ahead only when the popup returns a boolean true. Any other result,
            // such as a dismissed popup, deletes nothing.
            var result = await navigationService.ShowPopupAsync(new DeleteEntityPopup());

            if (result is bool)
            {
                bool shouldDelete = (bool)result;

                if (shouldDelete)
                {
                    // The parameter has to be a Grid; that grid is the one that gets deleted.
                    if (parameter is Grid grid)
                    {
                        // change the context
                        navigationService.HandleGridDeleted<PlayerPlayStructure>(grid.ID);

                        await gridService.DeleteAsync(grid.ID);

                        // Single throws unless exactly one grid in the list has this ID.
                        var gridToBeRemoved = GridsList.Single(x => x.ID.Equals(grid.ID));

                        if (gridToBeRemoved != null)
                        {
                            GridsList.Remove(gridToBeRemoved);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// a command that navigates back to the structure sets page
        /// </summary>
        private void goHome() => navigationService.NavigateTo<StructureSetsView>(() => new StructureSetsView());

        /// <summary>
        /// a command that enables the user to search grids by the name
        /// </summary>
        /// <param name="parameter">binding parameter <see cref="string"/></param>
        /// <returns>a task that holds the result</returns>
        private async Task searchGrids(object parameter)
        {
            // get the search parameter
            var searchParameter = parameter.ToString().ToLower();

            // if the parameter is empty, then load up all grids
            if (string.IsNullOrEmpty(searchParameter))
            {
                // An empty search reloads the full list, then falls through to the name query
                // below. An empty term matches every name in the structure, so the list is
                // assigned a second time.
                await loadAllGridsForStructureAsync();
            }

            // get a collection of the matching grids of the current structure
            var grids = await gridRepository.SearchAsync(x => x.Name.ToLower().Contains(searchParameter) && x.Structure_ID == _structureID);

            // initialize grids list with new collection
            GridsList = new ObservableCollection<Grid>(grids);
        }
        public async Task PreInitializeAsync()
        {
        }
        #endregion

        #region protected_properties
        public string StructureID
        {
            get => _structureID;
            // Values are unescaped on assignment, so an ID passed in URI-encoded form is stored as
            // plain text. A null value throws here.
            set => _structureID = Uri.UnescapeDataString(value);
        }

        public string _structureID;
        #endregion
    }
}
