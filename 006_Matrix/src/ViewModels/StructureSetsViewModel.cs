/*
 * Backs a screen that lists one user's structure sets and the grids of the selected set, and
 * routes the screen's commands to popups, repositories and navigation. InitializeAsync loads the
 * user's sets and structures, then chooses a selection. Setting SelectedStructureSet pushes the
 * set and its first structure into the current-state service, and the overridden PropertyChanged
 * handler then loads that structure's grids into GridsList and picks a SelectedGrid, which is
 * pushed to the same service. Adding a set writes a set, one structure and one grid in that order.
 * Deleting one first clears player pages for its grids, then removes the set, its list entry and
 * its folder.
 */
using Matrix.Shared.ViewModels;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.View.Popup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DependencyService = Xamarin.Forms.DependencyService;
using Grid = Matrix.Shared.Models.Grid;
using Cell = Matrix.Shared.Models.Cell;
using Autofac;
using Command = Xamarin.Forms.Command;

namespace Matrix.ViewModels
{
/// <summary>
/// AddCommand, DeleteCommand and SetProperty are used here but not declared in this class, so they
/// come from EditorBaseViewModel or its bases.
/// </summary>
internal class StructureSetsViewModel : EditorBaseViewModel
{
    
    private readonly IGenericRepository<StructureSet> structureSetRepository;
    private readonly IGenericRepository<Structure> structuresRepository;
    private readonly IGenericRepository<Grid> gridRepository;
    private readonly IGenericRepository<CellContainer> cellContainerRepository;
    private readonly IGenericRepository<Cell> cellRepository;
    private readonly IGenericRepository<Content> contentRepository;
    private readonly INavigationService navigationService;
    private readonly ICurrentStateService currentStateService;
    private readonly IStructureSetService structureSetService;
    private readonly IStructureService structureService;
    private readonly IGenericRepository<User> userRepository;

    private ObservableCollection<Structure> structureList;
    private ObservableCollection<StructureSet> structureSetsList;
    private StructureSet selectedStructureSet;
    private ObservableCollection<Grid> gridsList;
    private Grid selectedGrid;

    /// <summary>
    /// Starts true so the empty state holds before any grids are loaded.
    /// </summary>
    private bool isGridsListEmpty = true;

    public Command ImportStructureSetCommand { get; private set; }
    public Command ExportAllStructureSetCommand { get; private set; }
    public Command PlayFavouriteStructureSetCommand { get; private set; }
    public Command ShowEntityOptionsMatrixPopupCommand { get; private set; }
    public Command SearchCommand { get; private set; }
    public Command PlaySelectedStructureSetCommand { get; private set; }
    public Command PlaySelectedGridCommand { get; private set; }
    public Command EditSelectedGridCommand { get; private set; }
    public Command GoToGridsViewCommand { get; private set; }


    /// <summary>
    /// Writing this public field directly skips the unescaping that the UserID setter applies.
    /// </summary>
    public string _userID;
    

    public ObservableCollection<Structure> StructureList
    {
        get { return structureList; }
        set => SetProperty(ref structureList, value);
    }

    public ObservableCollection<StructureSet> StructureSetsList
    {
        get { return structureSetsList; }
        set => SetProperty(ref structureSetsList, value);
    }

    public StructureSet SelectedStructureSet
    {
        get { return selectedStructureSet; }
        // The callback keeps the current-state service in step with the selection. Grids are
        // loaded separately, by BaseViewModel_PropertyChanged reacting to the same property name.
        set => SetProperty(ref selectedStructureSet, value, nameof(SelectedStructureSet), async () => await SetCurrentStructureFromStructureSet(value));
    }

    public ObservableCollection<Grid> GridsList
    {
        get { return gridsList; }
        set
        {
            // The flag is only recomputed when the whole collection is replaced; Add or Remove on
            // the existing collection leaves it unchanged.
            SetProperty(ref gridsList, value);
            IsGridsListEmpty = value.Count == 0;

        }
    }

    public Grid SelectedGrid
    {
        get { return selectedGrid; }
        // Assigning null also passes null to SetCurrentGrid, which goToGridsView relies on to
        // clear the current grid.
        set => SetProperty(ref selectedGrid, value, nameof(SelectedGrid), () => currentStateService.SetCurrentGrid(value));
    }

    public bool IsGridsListEmpty
    {
        get { return isGridsListEmpty; }
        set => SetProperty(ref isGridsListEmpty, value);
    }

    /// <summary>
    /// Values are URL-unescaped on the way in, so "a%20b" is stored as "a b"; InitializeAsync feeds
    /// this from its parameter's ToString().
    /// </summary>
    public string UserID
    {
        get { return _userID; }
        set
        {
            _userID = Uri.UnescapeDataString(value);
        }
    }


    public StructureSetsViewModel(IGenericRepository<StructureSet> structureSetRepository,
        IGenericRepository<Structure> structuresRepository,
        IGenericRepository<Grid> gridRepository,
        IGenericRepository<CellContainer> cellContainerRepository,
        IGenericRepository<Cell> cellRepository,
        IGenericRepository<Content> contentRepository,
        INavigationService navigationService,
        ICurrentStateService currentStateService,
        IStructureSetService structureSetService,
        IStructureService structureService,
        IGenericRepository<User> userRepository
        ) : base(navigationService, currentStateService, userRepository)
    {
        this.structureSetRepository = structureSetRepository;
        this.structuresRepository = structuresRepository;
        this.gridRepository = gridRepository;
        this.cellContainerRepository = cellContainerRepository;
        this.cellRepository = cellRepository;
        this.contentRepository = contentRepository;
        this.navigationService = navigationService;
        this.currentStateService = currentStateService;
        this.structureSetService = structureSetService;
        this.structureService = structureService;
        this.userRepository = userRepository;
        // Both this and DeleteCommand are reassigned here, replacing whatever the base class
        // holds.
        AddCommand = new Command(async () => await add());
        DeleteCommand = new Command<object>(async (parameter) => await delete(parameter));
        SearchCommand = new Command<object>(async (parameter) => await searchStructureSets(parameter));
        ImportStructureSetCommand = new Command<object>(async (parameter) => await importStructureSet(parameter));
        // The command parameter is ignored; PlayStructureSet decides what to play from the
        // selection or the user's starting set.
        PlayFavouriteStructureSetCommand = new Command<object>(async (parameter) => await PlayStructureSet());
        ShowEntityOptionsMatrixPopupCommand = new Command<object>(async (parameter) => await ShowEntityOptionsMatrixPopup(parameter));
        PlaySelectedStructureSetCommand = new Command(async () => await PlaySelectedStructureSet());
        PlaySelectedGridCommand = new Command(async () => await playSelectedGrid());
        EditSelectedGridCommand = new Command(async () => await editSelectedGrid());
        GoToGridsViewCommand = new Command(async () => await goToGridsView());
        ExportAllStructureSetCommand = new Command(async () => await ExportAllStructureSet());
    }

    private async Task ExportAllStructureSet()
    {
        // The export service is resolved from the container on each call rather than injected.
        await App.Container.Resolve<IEntityExportService>().ExportAllStructureSets(currentStateService.CurrentUser);
    }

    private async Task ShowEntityOptionsMatrixPopup(object parameter)
    {
        // The popup is built for SelectedStructureSet, and every option below acts on that
        // property rather than on the command parameter. A result that is not an EntityOptions
        // value, such as a dismissed popup, does nothing.
        var result = await navigationService.ShowPopupAsync<EntityOptionsMatrixPopup>(new EntityOptionsMatrixPopup(SelectedStructureSet));
        if (result is EntityOptions selectedOption)
        {
            switch (selectedOption)
            {
                case EntityOptions.ShowGrids:
                    await goToGridsView();
                    break;
                case EntityOptions.Play:
                    await PlaySelectedStructureSet();
                    break;
                case EntityOptions.Rename:
                    await rename(SelectedStructureSet);
                    break;
                case EntityOptions.SetPreviewImage:
                    await setPreviewImage();
                    break;
                case EntityOptions.Export:
                    await App.Container.Resolve<IEntityExportService>()
                        .ExportStructureSet(SelectedStructureSet);
                    break;
                case EntityOptions.Delete:
                    await delete(SelectedStructureSet);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Chooses whose sets to show, loads them and picks an initial selection before the base
    /// initialization runs last.
    /// </summary>
    public override async Task InitializeAsync(object parameter)
    {
        // Check if parameter is null, assign 'currentStateService.CurrentUser.ID' to UserID if it is.
        if (parameter == null)
        {
            // With no parameter, the screen shows the signed-in user's own sets.
            UserID = currentStateService.CurrentUser.ID;
        }
        // Otherwise, assign 'parameter.ToString()' to UserID
        else
        {
            UserID = parameter.ToString();
        }

        // Initialize tasks to fetch data concurrently
        var getStructureSetsTask = structureSetRepository.SearchAsync(x => x.User_ID == UserID);
        var getStructuresTask = structuresRepository.SearchAsync(x => x.ParentUserId == UserID);

        // Wait for all tasks to complete
        await Task.WhenAll(getStructureSetsTask, getStructuresTask);

        // Retrieve results from completed tasks
        var structureSetsSearch = (await getStructureSetsTask).OrderByDescending(ss => ss.CreationDate);
        StructureSetsList = new ObservableCollection<StructureSet>(structureSetsSearch);

        var structureSearch = await getStructuresTask;
        StructureList = new ObservableCollection<Structure>(structureSearch);

        // Starts empty so the list has a value before any selection triggers grid loading.
        GridsList = new ObservableCollection<Grid>(); // Initialize GridsList

        if (currentStateService.CurrentStructure != null)
        {
            // Reselects by ID from the freshly loaded list, so the selection is the new list's
            // instance; an ID not in the list yields null.
            SelectedStructureSet = StructureSetsList.FirstOrDefault(x => x.ID == currentStateService.CurrentStructureSet.ID);
        }
        else
        {
            // Fetch user's favorite structure set or any available structure set
            var user = await userRepository.GetByIdAsync(UserID);
            var favouriteStructureSet = await structureSetRepository.GetByIdAsync(user.StartingSetID);

            // The user's starting set is chosen only if at least one structure has it as parent.
            // Otherwise the newest set is used, and an empty list leaves nothing selected.
            if ((await structuresRepository.SearchAsync(s => s.ParentStructureSetId == user.StartingSetID)).FirstOrDefault() != null)
            {
                SelectedStructureSet = favouriteStructureSet;
            }
            else
            {
                var firstStructureSet = StructureSetsList.FirstOrDefault();
                if (firstStructureSet != null)
                {
                    SelectedStructureSet = firstStructureSet;
                }
            }
        }

        // Reflects whatever GridsList holds at this point, which may still be the empty collection
        // created above.
        IsGridsListEmpty = GridsList.Count == 0;

        await base.InitializeAsync(parameter);
    }


    /// <summary>
    /// Reacts to this view model's own SelectedStructureSet notification. Clearing the selection
    /// skips loading, so the previous GridsList stays in place.
    /// </summary>
    public override async void BaseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(SelectedStructureSet)))
        {
            if (SelectedStructureSet != null)
                await loadGridsForSelectedStructureSet();
        }

        base.BaseViewModel_PropertyChanged(sender, e);
    }

    async Task add()
    {
        // A null result means the popup was closed without creating a set.
        var navigationResult = await navigationService.ShowPopupAsync<AddStructureSetPopup>(new AddStructureSetPopup());
        if (navigationResult == null)
        {
            return;
        }

        // Only the Name of the popup's set is used; generateNewstructureSet builds the stored set
        // from it.
        var newStructureSet = navigationResult as StructureSet;
        var newSet = generateNewstructureSet(newStructureSet);
        var insertedStructureSet = await structureSetRepository.InsertAsync(newSet);

        if (newSet == null) { return; }

        // populateNewStruct links both ways: the structure records the set as its parent, and the
        // set object receives the structure's ID.
        var newStruct = populateNewStruct(insertedStructureSet);

        var insertedStructure = await structuresRepository.InsertAsync(newStruct);
        // The set is stored again once its structure exists, so ChildStructureId is saved too.
        await structureSetRepository.UpdateAsync(insertedStructureSet.ID, insertedStructureSet);
        // The new structure starts with one grid.
        await gridRepository.InsertAsync(populateNewGrid(insertedStructure));

        // The local newSet is added, not insertedStructureSet, and the set is selected so its
        // grids load.
        StructureSetsList.Add(newSet);
        SelectedStructureSet = newSet;
    }
    private async Task importStructureSet(object parameter)
    {
        // The import is tied to UserID, and the list is then rebuilt from the repository so
        // imported sets appear.
        await App.Container.Resolve<IEntityImportService>().ImportStructureSetFromFile(UserID);
        await loadAllStructureSetsForUserAsync();
    }

    private async Task searchStructureSets(object parameter)
    {
        // Both the term and the names are lowercased, so "ab" matches "Abc".
        var searchParameter = parameter.ToString().ToLower();
        if (String.IsNullOrEmpty(searchParameter))
        {
            // After this reload the search below still runs. An empty term matches every name
            // because Contains("") is true, so the result is again all of the user's sets.
            await loadAllStructureSetsForUserAsync();
        }

        var structureSetSearch = await structureSetRepository
            .SearchAsync(x => x.User_ID == UserID && x.Name.ToLower().Contains(searchParameter));
        StructureSetsList = new ObservableCollection<StructureSet>(structureSetSearch);
    }

    private async Task PlaySelectedStructureSet()
    {
        // Prefers the grid flagged as starting and falls back to the first loaded grid. With an
        // empty GridsList nothing is opened.
        var grid = GridsList.FirstOrDefault((g) => { return g.IsStartingGrid; }) ?? GridsList.FirstOrDefault();
        if (grid != null)
        {
            await navigationService.NavigateTo<PlayerPlayStructure>(
                () => PlayerPlayStructure.CreateInstance(grid.ID), grid.ID);
        }
    }

    /// <summary>
    /// With a selection, it plays from the loaded GridsList. Without one, it tries the user's
    /// starting set and then the first listed set.
    /// </summary>
    private async Task PlayStructureSet()
    {
        if (SelectedStructureSet != null)
        {
            await PlaySelectedStructureSet();
        }
        else
        {
            var user = await userRepository.GetByIdAsync(UserID);
            var favouriteStructureSet = await structureSetRepository.GetByIdAsync(user.StartingSetID);

            // The starting set is playable only if it has a structure. A set with none falls
            // through to the first listed set.
            var structuresOfFavouriteStructureSet = await structuresRepository.SearchAsync(s => s.ParentStructureSetId == user.StartingSetID);
            var favouriteStructure = structuresOfFavouriteStructureSet.FirstOrDefault();
            if (favouriteStructure != null)
            {
                // Sets current state directly without changing SelectedStructureSet, so GridsList
                // is not loaded. StartGrid therefore queries the repository itself.
                await currentStateService.SetCurrentStructureSetAndStructure(favouriteStructureSet, favouriteStructure);
                await StartGrid(favouriteStructure);
            }
            else
            {
                var firstStructureSet = StructureSetsList.FirstOrDefault();
                if (firstStructureSet != null)
                {
                    // Selecting the set triggers grid loading through the PropertyChanged handler
                    // before playing.
                    SelectedStructureSet = firstStructureSet;
                    await PlaySelectedStructureSet();
                }
            }
        }
    }

    /// <summary>
    /// Applies the same starting-grid-then-first rule as PlaySelectedStructureSet, but to grids
    /// read from the repository for the given structure.
    /// </summary>
    private async Task StartGrid(Structure structure)
    {
        var searchResult = await gridRepository.SearchAsync(x => x.Structure_ID.Equals(structure.ID));
        var startingGrid = searchResult.FirstOrDefault(g => g.IsStartingGrid);
        if (startingGrid != null)
        {
            await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(startingGrid.ID), startingGrid.ID);
        }
        else
        {
            var selectedGrid = searchResult.FirstOrDefault();
            if (selectedGrid != null)
                await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(selectedGrid.ID), selectedGrid.ID);
        }
    }

    private async Task playSelectedGrid()
    {
        // Nothing happens when no grid is selected.
        var grid = SelectedGrid;
        if (grid == null) { return; }
        // The page is built with its constructor here, while the other play paths use
        // PlayerPlayStructure.CreateInstance.
        await navigationService.NavigateTo<PlayerPlayStructure>(() => { return new PlayerPlayStructure(grid.ID); }, grid.ID);
    }

    private async Task editSelectedGrid()
    {
        // No parameter is passed. The only link here to the selected grid is the current-state
        // service, which SelectedGrid's setter updates.
        await navigationService.NavigateTo<GridEditorView>(() => { return new GridEditorView(); }, null);
    }

    private async Task goToGridsView()
    {
        // Clearing the selection first also clears the current grid in the current-state service
        // before the grids view opens.
        SelectedGrid = null;
        await navigationService.NavigateTo<GridsView>(() => { return new GridsView(); }, null);
    }

    private async Task delete(object parameter)
    {
        var navigationResult = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
        // Only an explicit true from the confirmation popup proceeds. A parameter that is not a
        // StructureSet is ignored.
        if (navigationResult is bool shouldSaveStructureSet && shouldSaveStructureSet)
        {
            var structureSetToDelete = parameter as StructureSet;
            if (structureSetToDelete != null)
            {
                var structuresOfDeletedSet = await structuresRepository.SearchAsync(s => s.ParentStructureSetId == structureSetToDelete.ID);
                foreach (var structure in structuresOfDeletedSet)
                {
                    // The ID is copied to a local so the search expression captures a plain value.
                    var structureId = structure.ID;
                    var gridsOfDeletedSet = await gridRepository.SearchAsync(x => x.Structure_ID.Equals(structureId));
                    // IMPORTANT: Always remove the PlayerPlayGridView instance from the stack if the grid is deleted
                    foreach (var grid in gridsOfDeletedSet)
                    {
                        // Player pages are dropped for every grid of every structure before the
                        // database delete runs.
                        navigationService.HandleGridDeleted<PlayerPlayStructure>(grid.ID);
                    }
                }


                // Delete the structure set from the Database
                await structureSetService.DeleteAsync(structureSetToDelete.ID);

                // Remove the structure set from the collection view
                var structureSetRemove = StructureSetsList.Single(x => x.ID.Equals(structureSetToDelete.ID));
                if (structureSetRemove != null)
                {
                    StructureSetsList.Remove(structureSetRemove);
                }

                var folderManager = DependencyService.Get<IFolderManager>(DependencyFetchTarget.GlobalInstance);
                // DBName is the "Set_" plus GUID folder name that generateNewstructureSet created,
                // so this removes that set's folder under AppViewModel.Folder.
                var dbpath = Path.Combine(AppViewModel.Folder, structureSetToDelete.DBName);
                await folderManager.DeleteFolderAsync(dbpath);



                // Only the flag changes here; GridsList and SelectedStructureSet keep their
                // values.
                if (SelectedStructureSet != null && SelectedStructureSet.ID == structureSetToDelete.ID)
                {
                    IsGridsListEmpty = true;
                }
            }
        }
    }

    private async Task rename(StructureSet structureSet)
    {
        if (structureSet != null)
        {
            // The popup starts with the current name. A result that is not a string, or a null
            // set, leaves everything unchanged.
            var newNameResult = await navigationService.ShowPopupAsync<RenameEntityPopup>(new RenameEntityPopup(structureSet.Name));
            if (newNameResult is String newName)
            {
                structureSet.Name = newName;
                // The child structure carries the same name, so it is loaded and renamed too.
                await structureSetService.LoadAllStructuresByStructureSetAsync(structureSet);
                // The set is saved with its new name before its child structure is renamed and
                // saved.
                await structureSetRepository.UpdateAsync(structureSet.ID, structureSet);
                if (structureSet.ChildStructure != null)
                {
                    structureSet.ChildStructure.Name = newName;
                    await structuresRepository.UpdateAsync(structureSet.ChildStructure.ID, structureSet.ChildStructure);
                }
            }
        }
    }

    private async Task setPreviewImage()
    {
        // A null result from the container ends the method without opening anything.
        var imageManagementViewModel = App.Container.Resolve<ImageManagementViewModel>();
        if (imageManagementViewModel == null) { return; }
        // The owner key is set before the popup is pushed, so the chosen image is tied to the
        // structure preview. The method awaits nothing.
        imageManagementViewModel.SetImageOwnerCommand.Execute("StructurePreviewImage");
        AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo { Command = Commands.PopupNavigationPush, NavigationParent = "Matrix.View.Popup.SettingsPopup", NavigationTarget = "Matrix.View.Popup.ChooseImagePopup", Context = imageManagementViewModel });
    }

    private async Task loadAllStructureSetsForUserAsync()
    {
        // Only ownership is filtered here; the list follows repository order, not creation date.
        var structureSetsSearch = await structureSetRepository.SearchAsync(x => x.User_ID == UserID);
        StructureSetsList = new ObservableCollection<StructureSet>(structureSetsSearch);
    }

    private async Task loadGridsForSelectedStructureSet()
    {
        // Only the set's first structure is used. A set with no structure leaves GridsList and
        // SelectedGrid as they were.
        var structureSearch = await structuresRepository.SearchAsync(s => s.ParentStructureSetId == SelectedStructureSet.ID);
        var structure = structureSearch.FirstOrDefault();
        if (structure != null)
        {
            var searchResults = await gridRepository
                .SearchAsync(x => x.Structure_ID.Equals(structure.ID));

            GridsList = new ObservableCollection<Grid>(searchResults);

            // The starting grid is preferred. Otherwise the first grid is used, and an empty
            // result sets SelectedGrid to null.
            var selectedGrid = GridsList.FirstOrDefault(g => g.IsStartingGrid);
            if (selectedGrid != null)
            {
                SelectedGrid = selectedGrid;
            }
            else
            {
                SelectedGrid = GridsList.FirstOrDefault();
            }
        }



    }

    /// <summary>
    /// The ID is a new GUID and DBName is "Set_" followed by that GUID. ExtensionCommand is asked
    /// to create the folder before the set is stored, and delete later removes the same path.
    /// </summary>
    private StructureSet generateNewstructureSet(StructureSet structureSet)
    {
        var stID = Guid.NewGuid().ToString();
        var stDBName = "Set_" + stID;
        ExtensionCommand.Call(Commands.DBFolderCreator, stDBName);

        var newStructureSet = new StructureSet
        {
            ID = stID,
            Name = structureSet.Name,
            DBName = stDBName,
            CreationDate = DateTime.Now,
            User_ID = currentStateService.CurrentUser.ID,
            PreviewImage = "AutoStructurePreview.png"
        };
        return newStructureSet;
    }


    /// <summary>
    /// The new structure shares the set's name and owner. This method changes newSet by writing
    /// ChildStructureId, which add later saves.
    /// </summary>
    private Structure populateNewStruct(StructureSet newSet)
    {
        var newStructure = new Structure();
        newStructure.ID = Guid.NewGuid().ToString();
        newStructure.CreationDate = DateTime.Now;
        newStructure.ParentUserId = currentStateService.CurrentUser.ID;
        newStructure.ParentStructureSetId = newSet.ID;
        newStructure.Name = newSet.Name;
        newStructure.PreviewImage = "AutoStructurePreview.png";

        newSet.ChildStructureId = newStructure.ID;

        return newStructure;
    }

    /// <summary>
    /// The first grid of a new structure. IsStartingGrid is not set here, so the play paths reach
    /// it through their first-grid fallback.
    /// </summary>
    private Grid populateNewGrid(Structure newStructure)
    {
        var newGrid = new Grid
        {
            ID = Guid.NewGuid().ToString(),
            CreationDate = DateTime.Now,
            Structure_ID = newStructure.ID,
            Name = "Grid 1",
            PreviewImage = "AutoGridPreview.jpg",
            EntityBackgroundColor = "#FF222735"
        };
        return newGrid;
    }

    /// <summary>
    /// A null set clears both values in the current-state service. A set without structures is
    /// stored with a null structure.
    /// </summary>
    private async Task SetCurrentStructureFromStructureSet(StructureSet structureSet)
    {
        if (structureSet != null)
        {
            var structures = await structuresRepository.SearchAsync(x => x.ParentStructureSetId == structureSet.ID);
            var structure = structures.FirstOrDefault();
            await currentStateService.SetCurrentStructureSetAndStructure(structureSet, structure);
        }
        else
        {
            await currentStateService.SetCurrentStructureSetAndStructure(null, null);
        }
    }


}
}
