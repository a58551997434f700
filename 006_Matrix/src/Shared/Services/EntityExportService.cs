using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Matrix.DataAccess;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Grid = Matrix.Shared.Models.Grid;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.Services
{
    /// <summary>
    /// Repositories are injected. The folder manager is fetched from DependencyService inside each
    /// method. All UI feedback goes through AppViewModel.App's popup command and MainPage alerts.
    /// </summary>
    internal class EntityExportService : IEntityExportService
    {
        /// <summary>
        /// Bar fraction reached when the hierarchy walk ends, always below 0.25. It is written by
        /// each pass of the walking loop and read by CompressFolderWithFastZip to split the
        /// remaining range. Because it is a field, it keeps its value between exports, so an export
        /// whose loop runs zero times starts compression from the previous export's value (0 on a
        /// fresh instance).
        /// </summary>
        private float progressValueAfterStructureSets = 0;
        /// <summary>
        /// Replaced by each InitializeProgressBar call. Every Report in this class, including the
        /// zip callbacks, goes to the popup created by the most recent call, so
        /// CompressFolderWithFastZip needs one of those calls to have run first.
        /// </summary>
        private IProgress<(float, string)> _progressBar;
        private readonly IGenericRepository<User> userRepository;
        private readonly IGenericRepository<StructureSet> structureSetRepository;
        private readonly IGenericRepository<Structure> structureRepository;
        private readonly IGenericRepository<Grid> gridRepository;
        private readonly IGenericRepository<CellContainer> cellContainerRepository;
        private readonly IGenericRepository<Cell> cellRepository;
        private readonly IGenericRepository<Configuration> configurationRepository;
        private readonly IGenericRepository<Content> contentsRepository;
        private readonly IGenericRepository<ExecutionPlugin> executionPluginRepository;
        /// <summary>
        /// Looked up once from the application's resource dictionary; the as-cast yields null if
        /// that resource has another type. Localized labels and alert texts are obtained by passing
        /// a resource key as the value argument of Convert.
        /// </summary>
        private readonly Helpers.TranslateConverter translateConverter;

        /// <summary>
        /// Only stores the injected repositories. The converter lookup needs
        /// Xamarin.Forms.Application.Current to exist when the service is constructed.
        /// </summary>
        public EntityExportService(IGenericRepository<User> userRepository, 
            IGenericRepository<StructureSet> structureSetRepository,
            IGenericRepository<Structure> structureRepository,
            IGenericRepository<Grid> gridRepository,
            IGenericRepository<CellContainer> cellContainerRepository,
            IGenericRepository<Cell> cellRepository,
            IGenericRepository<Configuration> configurationRepository,
            IGenericRepository<Content> contentsRepository,
            IGenericRepository<ExecutionPlugin> executionPluginRepository)

        {
            this.userRepository = userRepository;
            this.structureSetRepository = structureSetRepository;
            this.gridRepository = gridRepository;
            this.cellContainerRepository = cellContainerRepository;
            this.cellRepository = cellRepository;
            this.configurationRepository = configurationRepository;
            this.structureRepository = structureRepository;
            this.contentsRepository = contentsRepository;
            this.executionPluginRepository = executionPluginRepository;
            this.translateConverter = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as Helpers.TranslateConverter;
        }

        /// <summary>
        /// Pushes a ProgressBarPopup bound to a new view model and creates the IProgress that feeds
        /// it. Progress&lt;T&gt; captures the synchronization context current at construction, so
        /// when this runs on the UI thread, reports made later from Task.Run bodies are posted back
        /// to it before they touch the view model. Each report sets the value and the item label,
        /// and sets the task title again to the user's name.
        /// </summary>
        private void InitializeProgressBar(User user)
        {
            var vm = new ProgressBarPopupViewModel(false);
            AppViewModel.App.PopupNavigationCommand.Execute(
                new NavigationInfo
                {
                    Command = Commands.PopupNavigationPush,
                    NavigationTarget = "Matrix.View.Popup.ProgressBarPopup",
                    Context = vm
                });
            _progressBar = new Progress<(float, string)>(
                tuple => {
                    vm.ProgressValue = tuple.Item1;
                    vm.CurrentItemName = tuple.Item2;
                    vm.CurrentTaskName = user.Name;
                });
        }

        /// <summary>
        /// Same popup and progress wiring as the User overload; only the task title differs, taken
        /// from the structure set's name.
        /// </summary>
        private void InitializeProgressBar(StructureSet structureSet)
        {
            var vm = new ProgressBarPopupViewModel(false);
            AppViewModel.App.PopupNavigationCommand.Execute(
                new NavigationInfo
                {
                    Command = Commands.PopupNavigationPush,
                    NavigationTarget = "Matrix.View.Popup.ProgressBarPopup",
                    Context = vm
                });
            _progressBar = new Progress<(float, string)>(
                tuple => {
                    vm.ProgressValue = tuple.Item1;
                    vm.CurrentItemName = tuple.Item2;
                    vm.CurrentTaskName = structureSet.Name;
                });
        }

        /// <summary>
        /// Exports one user with all of the user's structure sets into {Name}.umtx. It starts
        /// background folder copies, walks the hierarchy on a worker thread into nine lists, writes
        /// them as JSON, waits for the copies, zips, moves the zip out, closes the popup and shows
        /// the destination path. Any exception is caught, shown with its raw message, and the popup
        /// is popped.
        /// </summary>
        public async Task ExportUser(User user)
        {
            try
            {
                this.InitializeProgressBar(user);

                var folderManager = DependencyService.Get<IFolderManager>();

                // Everything that ends up in the archive is put into this staging folder, and
                // CopyAndReplaceFileAsync deletes it at the end.
                await folderManager.CreateFolderAsync(AppViewModel.Folder, $"{user.ID}-Export");

                // The zip is written next to the staging folder, not inside it, so the folder
                // being compressed never contains its own output.
                var localStateCurrentUserUmtxPath = Path.Combine(AppViewModel.Folder, $"{ user.Name}.umtx");
                var exportUserFolder = Path.Combine(AppViewModel.Folder, $"{user.ID}-Export");
                var userExportPath = Path.Combine(exportUserFolder, $"{ user.ID}-Users.json");
                var structureSetsPath = Path.Combine(exportUserFolder,  $"{ user.ID}-StructureSets.json");
                var structuresJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-Structures.json");
                var gridsJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-Grids.json");
                var cellContainersJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-CellContainers.json");
                var cellJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-Cells.json");
                var contentsJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-Contents.json");
                var executionPluginsJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-ExecutionPlugins.json");
                var configurationsJsonPath = Path.Combine(exportUserFolder,  $"{ user.ID}-Configurations.json");
                // Each level of the hierarchy lands in its own flat list and file; links between
                // levels are only the ID fields the entities carry.
                var allUsers = new List<User>();
                var allStructures = new List<Structure>();
                var allGrids = new List<Grid>();
                var allCellContainers = new List<CellContainer>();
                var allCells = new List<Cell>();
                var allContents = new List<Content>();
                var allExecutionPlugins = new List<ExecutionPlugin>();
                var allConfiguration = new List<Configuration>();
                var allCopyTasks = new List<Task>();
                // This list only ever holds the one user, which gives Users.json an array with a
                // single element, matching the shape of the other files.
                allUsers.Add(user);
                // The profile folder is copied to Profiles-New/{ID} in the staging folder. The
                // task is started but not awaited here, so it overlaps the database walk and is
                // joined by Task.WhenAll further down.
                var sourcepath = Path.Combine(AppViewModel.Folder, "Profiles", user.ID);
                var destinationPath = Path.Combine(exportUserFolder, "Profiles-New", user.ID);

                allCopyTasks.Add(Task.Run(() => folderManager.CopyFolderTo(sourcepath, destinationPath)));

                // Only structure sets whose User_ID matches this user are exported; their sequence
                // is serialized unchanged into StructureSets.json.
                var allStructureSets = await structureSetRepository.SearchAsync(x => x.User_ID == user.ID);
                // Dividing the loop index by count*4 keeps the walk's reports below 0.25, leaving
                // the rest of the bar to compression.
                var stepCompressionImportanceFactor = 4;
                // The walk runs on the thread pool. Awaiting it here ensures every copy task
                // created inside has been added to allCopyTasks before Task.WhenAll reads the
                // list.
                await Task.Run(async () =>
                {
                    for (int i = 0; i < allStructureSets.Count(); i++)
                    {
                        var structureSet = allStructureSets.ElementAt(i);
                        // Each set's database folder is copied to DBName-New in the staging
                        // folder, again as a background task joined later.
                        var structureSetSourcePath = Path.Combine(AppViewModel.Folder, structureSet.DBName);
                        var structureSetDestinationPath = Path.Combine(exportUserFolder, structureSet.DBName + "-New");
                        allCopyTasks.Add(Task.Run(() => folderManager.CopyFolderTo(structureSetSourcePath, structureSetDestinationPath)));
                        var structures = await structureRepository.SearchAsync(x => x.ParentStructureSetId == structureSet.ID);
                        allStructures.AddRange(structures);

                        // Every search in this nest is awaited one after another, so there is one
                        // repository query per structure, grid, container, cell and plugin.
                        foreach (var structure in structures)
                        {
                            var grids = (await gridRepository.SearchAsync(x => x.Structure_ID == structure.ID)).ToList();
                            allGrids.AddRange(grids);

                            foreach (var grid in grids)
                            {
                                var cellContainers = (await cellContainerRepository.SearchAsync(x => x.Grid_ID == grid.ID)).ToList();
                                allCellContainers.AddRange(cellContainers);

                                // Execution plugins are matched by Entity_ID, which holds a grid
                                // ID here and a cell ID in the cell loop. Both kinds, and their
                                // configurations, go into the same two lists.
                                var executionPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == grid.ID)).ToList();
                                allExecutionPlugins.AddRange(executionPlugins);

                                foreach (var gridExecutionPlugin in executionPlugins)
                                {
                                    var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == gridExecutionPlugin.ID)).ToList();
                                    allConfiguration.AddRange(configurations);
                                }

                                foreach (var cellContainer in cellContainers)
                                {
                                    var cells = (await cellRepository.SearchAsync(x => x.CellContainer_ID == cellContainer.ID)).ToList();
                                    allCells.AddRange(cells);
                                    foreach (var cell in cells)
                                    {
                                        var contents = (await contentsRepository.SearchAsync(x => x.Cell_ID == cell.ID)).ToList();
                                        allContents.AddRange(contents);
                                        var executionsPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == cell.ID)).ToList();
                                        allExecutionPlugins.AddRange(executionsPlugins);
                                        foreach (var cellExecutionPlugin in executionsPlugins)
                                        {
                                            var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == cellExecutionPlugin.ID)).ToList();
                                            allConfiguration.AddRange(configurations);
                                        }
                                    }
                                }
                            }
                        }
                        // Reported after the set is fully walked, using index i rather than i+1.
                        // With 4 sets the reports are 0/16, 1/16, 2/16 and 3/16, so the last is
                        // 0.1875 and compression then covers 0.1875 to 0.99.
                        progressValueAfterStructureSets = (float)i / (allStructureSets.Count() * stepCompressionImportanceFactor);
                        var tuple = (progressValueAfterStructureSets, structureSet.Name);
                        _progressBar.Report(tuple);
                    }
                });


                // Only the user and structure set files are indented; the other lists are written
                // compact.
                var jsonUsers = JsonConvert.SerializeObject(allUsers, Formatting.Indented);
                var jsonStructureSets = JsonConvert.SerializeObject(allStructureSets, Formatting.Indented);
                var jsonAllStructures = JsonConvert.SerializeObject(allStructures);
                var jsonAllGrids = JsonConvert.SerializeObject(allGrids);
                var jsonAllCellContainers = JsonConvert.SerializeObject(allCellContainers);
                var jsonAllCells = JsonConvert.SerializeObject(allCells);
                var jsonAllContents = JsonConvert.SerializeObject(allContents);
                var jsonAllExecutionPlugins = JsonConvert.SerializeObject(allExecutionPlugins);
                var jsonAllConfiguration = JsonConvert.SerializeObject(allConfiguration);

                // File.WriteAllText replaces any file of the same name already present in the
                // staging folder.
                File.WriteAllText(userExportPath, jsonUsers);
                File.WriteAllText(structureSetsPath, jsonStructureSets);
                File.WriteAllText(structuresJsonPath, jsonAllStructures);
                File.WriteAllText(gridsJsonPath, jsonAllGrids);
                File.WriteAllText(cellContainersJsonPath, jsonAllCellContainers);
                File.WriteAllText(cellJsonPath, jsonAllCells);
                File.WriteAllText(contentsJsonPath, jsonAllContents);
                File.WriteAllText(executionPluginsJsonPath, jsonAllExecutionPlugins);
                File.WriteAllText(configurationsJsonPath, jsonAllConfiguration);

                // Waits for the profile and database copies so they are complete before the folder
                // is zipped; a failed copy surfaces here and goes to the catch block.
                await Task.WhenAll(allCopyTasks);

                await Task.Delay(1000);

                // Zips the whole staging folder, copies included, into the .umtx path with a null
                // password. The zip callbacks move the bar from progressValueAfterStructureSets
                // toward 0.99.
                await Task.Run(() => CompressFolderWithFastZip(localStateCurrentUserUmtxPath, null, exportUserFolder));
                // After compression, a final report sets the bar to 1 with the localized done
                // label.
                var donebutton = translateConverter.Convert("DoneButton", null, null, null).ToString();
                var tuplee = (1f, donebutton);
                _progressBar.Report(tuplee);
                // CopyAndReplaceFileAsync looks the archive up in AppViewModel.Folder by this
                // name, so it has to match the file name used in the compression path; both come
                // from user.Name.
                var fileName = $"{user.Name}" + ".umtx";
                var folderd = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var newUmtxFilePath = Path.Combine(folderd, "Matrix", "Exports");
                // The staging folder is passed so that it is deleted along with the local archive
                // once the copy has been made.
                await CopyAndReplaceFileAsync(exportUserFolder, fileName, newUmtxFilePath);

                // Closes the progress popup before the success alert is shown.
                AppViewModel.App.PopupNavigationCommand.Execute(
                    new NavigationInfo
                    {
                        Command = Commands.PopupNavigationPop
                    });

                var present6thUmtx = Path.Combine(newUmtxFilePath, fileName);

                var successAlert = translateConverter.Convert("AlertSuccessTitle", null, null, null).ToString();
                var exportMessage = translateConverter.Convert("AlertExportSuccessMessage", null, null, null).ToString();
                var ok = translateConverter.Convert("Ok", null, null, null).ToString();
                // The full destination path is passed as the first format argument of the
                // localized message.
                await MainPage.DisplayAlert(successAlert, string.Format(exportMessage, present6thUmtx), ok);

            }
            catch (Exception e)
            {
                // Shows the raw exception message, then pops the popup pushed at the start. The
                // staging folder and any files already written are left as they are.
                await MainPage.DisplayAlert("Error Export", e.Message, "Ok");
                AppViewModel.App.PopupNavigationCommand.Execute(
                    new NavigationInfo
                    {
                        Command = Commands.PopupNavigationPop
                    });
            }
        }

        /// <summary>
        /// Copies the archive named fileName from AppViewModel.Folder into newUmtxFilePath, then
        /// deletes the staging folder, then the local archive. The deletes only run after the copy
        /// returns, so if the copy throws, both stay in place. All three exports use it, so the
        /// last parameter also receives the .mtxproj and .ssmtx destination folder.
        /// </summary>
        private async Task CopyAndReplaceFileAsync(string exportFolder, string fileName,string newUmtxFilePath)
        {
            var folderManager = DependencyService.Get<IFolderManager>();

            var sourceFile = await folderManager.GetFileByNameAsync(AppViewModel.Folder, fileName);
            await folderManager.CopyFileToAsync(sourceFile, newUmtxFilePath);

            await folderManager.DeleteFolderAsync(exportFolder);

            await folderManager.DeleteFileAsync(sourceFile);
        }


        /// <summary>
        /// Counts every file and every subdirectory below sourceDir, recursively. For a folder with
        /// two files and one subfolder holding one file, the result is 3 + 1 = 4.
        /// </summary>
        private int CountItems(string sourceDir)
        {
            int totalItems = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories).Length + Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories).Length;
            return totalItems;
        }
         

        /// <summary>
        /// Zips sourceDir recursively into outputZipPath, first deleting any existing file there,
        /// and maps SharpZipLib progress events onto the shared bar. It runs synchronously; the
        /// exports call it through Task.Run. It needs _progressBar to be set.
        /// </summary>
        public void CompressFolderWithFastZip(string outputZipPath, string password, string sourceDir)
        {
            var countFiles = CountItems(sourceDir);
            if (File.Exists(outputZipPath))
                File.Delete(outputZipPath);
            // totalFiles counts files only, which matches the CompletedFile events that advance
            // processedFiles.
            string[] files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
            int totalFiles = files.Length;
            int processedFiles = 0;
            var compressing = translateConverter.Convert("Compressing", null, null, null).ToString();
            // The zip stage gets the span from where the walk stopped up to 0.99, leaving the last
            // step to the done report. After a walk ending at 0.1875, this span is 0.8025.
            float percentageApppliedToFastZip = 0.99f - progressValueAfterStructureSets;

            ICSharpCode.SharpZipLib.Zip.FastZipEvents fastZipEvents = new ICSharpCode.SharpZipLib.Zip.FastZipEvents()
            {
                Progress = (sender, e) =>
                {
                    // With 10 files, 3 finished and the current one at 50%, the fraction is (3 +
                    // 0.5) / 10 = 0.35, and the bar shows 0.1875 + 0.8025 * 0.35 ≈ 0.468.
                    float currentFileProgress = (float)e.PercentComplete / 100;
                    var currentProgress = (float)(processedFiles + currentFileProgress) / (float)totalFiles;
                    var progressValue = progressValueAfterStructureSets + percentageApppliedToFastZip * currentProgress;
                    var tuple = (progressValue, compressing);
                    _progressBar.Report(tuple);
                },
                CompletedFile = (sender, e) =>
                {

                    // Counting finished files gives the next Progress event the right base for the
                    // file in progress.
                    processedFiles++;
                }
            };

            // CreateEmptyDirectories keeps empty folders, such as a grid's Images folder with no
            // cell images, in the archive.
            ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip(fastZipEvents)
            {
                CreateEmptyDirectories = true,
                Password = password,
                CompressionLevel = ICSharpCode.SharpZipLib.Zip.Compression.Deflater.CompressionLevel.DEFAULT_COMPRESSION
            };

            // The true argument recurses into subfolders, and the null file filter includes every
            // file; entry names are relative to sourceDir.
            fastZip.CreateZip(outputZipPath, sourceDir, true, null);
        }


        /// <summary>
        /// Builds one new structure set that gathers every structure the user owns across all of
        /// the user's sets, and exports it with its media into {user name}.mtxproj. Unlike the
        /// other two exports, it copies no database or profile folders. It has no try/catch, so
        /// exceptions propagate to the caller.
        /// </summary>
        public async Task ExportAllStructureSets(User user)
        {
            InitializeProgressBar(user);
            var folderManager = DependencyService.Get<IFolderManager>();

            // The fresh GUID names the staging folder and forms the first segment of every
            // relative media path written below.
            StructureSet structureSet = new StructureSet();

            structureSet.ID = Guid.NewGuid().ToString();
            structureSet.Name = user.Name;
            await folderManager.CreateFolderAsync(AppViewModel.Folder, $"{structureSet.ID}-Export");

            // Media go into a subfolder named after the new set's ID inside the staging folder.
            // Since the zip is rooted at the staging folder, the rewritten paths starting with
            // that ID match entry names in the archive.
            await folderManager.CreateFolderAsync(Path.Combine(AppViewModel.Folder, structureSet.ID + "-Export"), structureSet.ID);

            var allStructureSetsForStructureSet = await structureSetRepository.SearchAsync(ss => ss.User_ID == user.ID);

            // Structures are selected by ParentUserId, so structures from every set of the user
            // are included.
            var allStructuresInUserDB = await structureRepository.SearchAsync(x => x.ParentUserId == user.ID);
            var dbRealStructures = await structureRepository.SearchAsync(x => x.ParentUserId == user.ID);

            // Fallback start: the first structure's ID, or null when the user has no structures.
            var startingGridid = allStructuresInUserDB.FirstOrDefault()?.ID;

            // When the user names a starting set, the first structure belonging to that set
            // becomes the new set's child; if none matches, the fallback above is used.
            if (user.StartingSetID != null)
            {
                var firstSetStructure = allStructuresInUserDB.FirstOrDefault(s => s.ParentStructureSetId == user.StartingSetID);
                structureSet.ChildStructureId = firstSetStructure?.ID ?? startingGridid;
            }
            else
            {
                structureSet.ChildStructureId = startingGridid;
            }


            // Path.Combine throws on a null argument, so user.PreviewImage must be non-null here.
            // The image is copied into the new set's media folder, but PreviewImage keeps the
            // user's own value rather than a path inside that folder.
            var userMediaFilePath = Path.Combine(AppViewModel.Folder, user.PreviewImage);

            if (File.Exists(userMediaFilePath))
            {
                structureSet.PreviewImage = user.PreviewImage;
                var copyImageOfStructureSet = Path.Combine(Path.Combine(AppViewModel.Folder, structureSet.ID + "-Export"), structureSet.ID, Path.GetFileName(userMediaFilePath));
                File.Copy(userMediaFilePath, copyImageOfStructureSet);
            }

            // Output is {user name}.mtxproj in the app folder, next to the staging folder.
            var localStateCurrentUserUmtxPath = Path.Combine(AppViewModel.Folder, $"{ structureSet.Name}.mtxproj");
            var exportStructureSetFolder = Path.Combine(AppViewModel.Folder, $"{ structureSet.ID}-Export");

            var structureSetJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-StructureSet.json");
            var structuresJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-Structures.json");
            var gridsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-Grids.json");
            var cellContainersJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-CellContainers.json");
            var cellJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-Cells.json");
            var contentsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-Contents.json");
            var executionPluginsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-ExecutionPlugins.json");
            var configurationsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}-Configurations.json");

            var allGrids = new List<Grid>();
            var allCellContainers = new List<CellContainer>();
            var allCells = new List<Cell>();
            var allContents = new List<Content>();
            var allExecutionPlugins = new List<ExecutionPlugin>();
            var allConfiguration = new List<Configuration>();

            // Walks structures rather than sets, on the thread pool. Structures, grids,
            // configurations and contents are edited in memory before serialization, and no
            // repository update call is made here.
            await Task.Run(async () =>
            {
                var stepCompressionImportanceFactor = 4;

                var userStructuresCount = allStructuresInUserDB.Count();
                for (int i = 0; i < userStructuresCount; i++)
                {
                    Structure structure = allStructuresInUserDB.ElementAt(i);
                    var grids = await gridRepository.SearchAsync(g => g.Structure_ID == structure.ID);

                    // The parent set is fetched before ParentStructureSetId is overwritten at the
                    // end of this iteration, and the structure takes that old set's name and
                    // preview image.
                    var parentStructureSet = await structureSetRepository.GetByIdAsync(structure.ParentStructureSetId);
                    var parentStructureSetPath = Path.Combine(AppViewModel.Folder, parentStructureSet.DBName);

                    // Per-structure media folder: {newSetId}/{structureId}.
                    if (!Directory.Exists(Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID)))
                        Directory.CreateDirectory(Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID));
                    structure.Name = parentStructureSet.Name;

                    // A copied image goes into the structure's media folder, and the entity's path
                    // is rewritten relative to the staging root, e.g.
                    // {newSetId}/{structureId}/cover.png; a missing source file clears the path
                    // instead. As with the user image, a null PreviewImage would make Path.Combine
                    // throw.
                    var structureSetPreviewImage = Path.Combine(AppViewModel.Folder, parentStructureSet.PreviewImage);
                    if (File.Exists(structureSetPreviewImage))
                    {
                        var fileName = Path.GetFileName(structureSetPreviewImage);
                        var targetPath = Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, fileName);
                        File.Copy(structureSetPreviewImage, targetPath);
                        structure.PreviewImage = Path.Combine(structureSet.ID, structure.ID, fileName); ;
                    }
                    else
                    {
                        structure.PreviewImage = null;
                    }

                    // The starting grid is the first grid flagged IsStartingGrid, or null when
                    // none is flagged.
                    var startingGrid = grids.FirstOrDefault(g => g.IsStartingGrid);
                    structure.StartingGridID = startingGrid?.ID;
                    foreach (var grid in grids)
                    {

                        if (!Directory.Exists(Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID)))
                            Directory.CreateDirectory(Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID));

                        // Every grid gets an Images folder for cell images, even when it ends up
                        // empty.
                        if (!Directory.Exists(Path.Combine(new string[] { exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID, "Images" })))
                            Directory.CreateDirectory(Path.Combine(new string[] { exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID, "Images" }));

                        // Same copy-and-rewrite as the structure image, into the grid's folder:
                        // {newSetId}/{structureId}/{gridId}/file.
                        var gridPreviewImage = Path.Combine(AppViewModel.Folder, grid.PreviewImage);
                        if (File.Exists(gridPreviewImage))
                        {
                            var fileName = Path.GetFileName(gridPreviewImage);
                            var targetPath = Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID, fileName);
                            File.Copy(gridPreviewImage, targetPath);
                            grid.PreviewImage = Path.Combine(structureSet.ID, structure.ID, grid.ID, fileName);
                        }
                        else
                        {
                            grid.PreviewImage = null;
                        }

                        // The background image is only handled when one is set, unlike the preview
                        // image, which is always combined and so must be non-null.
                        if (!String.IsNullOrEmpty(grid.EntityBackgroundImage))
                        {
                            var xamlBackgroundImage = Path.Combine(AppViewModel.Folder, grid.EntityBackgroundImage);
                            if (File.Exists(xamlBackgroundImage))
                            {
                                var fileName1 = Path.GetFileName(xamlBackgroundImage);
                                var targetPath = Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID, fileName1);
                                File.Copy(xamlBackgroundImage, targetPath);
                                grid.EntityBackgroundImage = Path.Combine(structureSet.ID, structure.ID, grid.ID, fileName1);
                            }
                            else
                            {
                                grid.EntityBackgroundImage = null;
                            }
                        }

                        // Cell containers are gathered unchanged.
                        var cellContainers = (await cellContainerRepository.SearchAsync(x => x.Grid_ID == grid.ID)).ToList();
                        allCellContainers.AddRange(cellContainers);

                        var executionPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == grid.ID)).ToList();
                        allExecutionPlugins.AddRange(executionPlugins);

                        foreach (var gridExecutionPlugin in executionPlugins)
                        {
                            var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == gridExecutionPlugin.ID)).ToList();
                            foreach (var conf in configurations)
                            {
                                // Only configurations whose value contains JumpInfo, deserializes
                                // as a JumpConfiguration and jumps ToStructure are rewritten.
                                // Every exported structure is reparented to the single new set
                                // further below, so a target given by structure set ID becomes a
                                // ToGrid jump at the starting grid of the user's first structure
                                // in that old set.
                                if (conf.Value.Contains("JumpInfo"))
                                {
                                    if (JsonHelper.TryDeserialize<Matrix.Shared.Plugins.Jump.JumpConfiguration>(conf.Value, out var jumpConf)
                                        && jumpConf.JumpInfo.JumpType == Matrix.Shared.Plugins.Jump.JumpType.ToStructure)
                                    {
                                        var targetStructureSetId = jumpConf.JumpInfo.TargetIdsList["StructureSet"];

                                        // The target is found among the user's structures by their
                                        // stored ParentStructureSetId, using the second query's
                                        // results.
                                        var structureToJump = dbRealStructures.FirstOrDefault(s => s.ParentStructureSetId == targetStructureSetId);
                                        if (structureToJump == null)
                                        {
                                            // When the user has no structure in the target set,
                                            // the jump becomes ToGrid with the literal target
                                            // "error". This is written back into conf.Value, and
                                            // the loop moves to the next configuration.
                                            jumpConf.JumpInfo.JumpType = Matrix.Shared.Plugins.Jump.JumpType.ToGrid;
                                            jumpConf.JumpInfo.TargetIdsList = new Dictionary<string, string>()
                                            {
                                                {"Grid", "error" }
                                            };
                                            conf.Value = JsonConvert.SerializeObject(jumpConf);

                                            continue;
                                        }
                                        jumpConf.JumpInfo.JumpType = Matrix.Shared.Plugins.Jump.JumpType.ToGrid;
                                        jumpConf.JumpInfo.TargetIdsList = new Dictionary<string, string>();
                                        // The target's starting grid is searched in the repository
                                        // again rather than taken from grids already loaded.
                                        var structureToJumpStartingGrid = (await gridRepository.SearchAsync(g => g.Structure_ID == structureToJump.ID)).FirstOrDefault(g => g.IsStartingGrid);
                                        // Without a starting grid, the loop continues before
                                        // conf.Value is reassigned, so the stored JSON keeps its
                                        // original ToStructure jump; only the deserialized object
                                        // was changed.
                                        if (structureToJumpStartingGrid == null)
                                            continue;
                                        // The found structure's StartingGridID is set as a side
                                        // effect, and that grid ID becomes the only Grid entry of
                                        // the target list.
                                        structureToJump.StartingGridID = structureToJumpStartingGrid.ID;
                                        jumpConf.JumpInfo.TargetIdsList.Add("Grid", structureToJump.StartingGridID);
                                        conf.Value = JsonConvert.SerializeObject(jumpConf);
                                    }
                                }
                            }
                            // The configurations are added after the rewriting pass, whether or
                            // not any of them changed.
                            allConfiguration.AddRange(configurations);
                        }

                        foreach (var cellContainer in cellContainers)
                        {
                            var cells = (await cellRepository.SearchAsync(x => x.CellContainer_ID == cellContainer.ID)).ToList();
                            allCells.AddRange(cells);
                            foreach (var cell in cells)
                            {
                                var contents = (await contentsRepository.SearchAsync(x => x.Cell_ID == cell.ID)).ToList();
                                allContents.AddRange(contents);

                                foreach (var content in contents)
                                {
                                    // Only TextImage contents that deserialize, have a non-blank
                                    // image path and are not symbol images are rewritten. The
                                    // contents were already added to allContents, and Content is a
                                    // class (its properties are assigned through the foreach
                                    // variable), so edits to content.Value here show up in
                                    // Contents.json.
                                    if (content.ContentType.Contains("TextImage")
                                        && JsonHelper.TryDeserialize<Matrix.Shared.ViewModels.TextImageConf>(content.Value, out var textImageConf)
                                        && !string.IsNullOrWhiteSpace(textImageConf.SourceImagePath)
                                        && textImageConf.IsSymbolImage is false)
                                    {
                                        var cellImage = Path.Combine(AppViewModel.Folder, textImageConf.SourceImagePath);
                                        if (File.Exists(cellImage))
                                        {
                                            var fileName = Path.GetFileName(cellImage);
                                            var targetPath = Path.Combine(exportStructureSetFolder, structureSet.ID, structure.ID, grid.ID, "Images", fileName);

                                            // The copy overwrites, so two cells of one grid whose
                                            // images share a file name both point to the single
                                            // file left in Images.
                                            File.Copy(cellImage, targetPath, true);
                                            // Path is made relative to the staging root:
                                            // {newSetId}/{structureId}/{gridId}/Images/file.
                                            textImageConf.SourceImagePath = Path.Combine(structureSet.ID, structure.ID, grid.ID, "Images", fileName);
                                        }
                                        else
                                        {
                                            textImageConf.SourceImagePath = null;
                                        }

                                        // The content value is re-serialized from the edited
                                        // TextImageConf in both branches, so a missing image
                                        // leaves a null SourceImagePath in the export.
                                        content.Value = JsonConvert.SerializeObject(textImageConf);
                                    }
                                }

                                var executionsPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == cell.ID)).ToList();
                                allExecutionPlugins.AddRange(executionsPlugins);
                                foreach (var cellExecutionPlugin in executionsPlugins)
                                {
                                    var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == cellExecutionPlugin.ID)).ToList();
                                    foreach (var conf in configurations)
                                    {
                                        // Cell-level jumps get the same rewriting as the
                                        // grid-level ones, including the "error" target and the
                                        // skip when no starting grid exists.
                                        if (conf.Value.Contains("JumpInfo"))
                                        {
                                            if (JsonHelper.TryDeserialize<Matrix.Shared.Plugins.Jump.JumpConfiguration>(conf.Value, out var jumpConf)
                                                && jumpConf.JumpInfo.JumpType == Matrix.Shared.Plugins.Jump.JumpType.ToStructure)
                                            {
                                                var targetStructureSetId = jumpConf.JumpInfo.TargetIdsList["StructureSet"];

                                                var structureToJump = dbRealStructures.FirstOrDefault(s => s.ParentStructureSetId == targetStructureSetId);
                                                if (structureToJump == null)
                                                {
                                                    var cellContent = string.Empty;
                                                    var firstContent = contents.FirstOrDefault();
                                                    if (firstContent != null && firstContent.ContentType.Contains("TextImage"))
                                                    {
                                                        if (JsonHelper.TryDeserialize<Matrix.Shared.ViewModels.TextImageConf>(firstContent.Value, out var textImageConf))
                                                            cellContent = textImageConf.ContentText;
                                                    }

                                                    jumpConf.JumpInfo.JumpType = Matrix.Shared.Plugins.Jump.JumpType.ToGrid;
                                                    jumpConf.JumpInfo.TargetIdsList = new Dictionary<string, string>()
                                                    {
                                                        {"Grid", "error" }
                                                    };
                                                    conf.Value = JsonConvert.SerializeObject(jumpConf);

                                                    continue;
                                                }
                                                jumpConf.JumpInfo.JumpType = Matrix.Shared.Plugins.Jump.JumpType.ToGrid;
                                                jumpConf.JumpInfo.TargetIdsList = new Dictionary<string, string>();
                                                var structureToJumpStartingGrid = (await gridRepository.SearchAsync(g => g.Structure_ID == structureToJump.ID)).FirstOrDefault(g => g.IsStartingGrid);
                                                if (structureToJumpStartingGrid == null)
                                                    continue;
                                                structureToJump.StartingGridID = structureToJumpStartingGrid.ID;
                                                jumpConf.JumpInfo.TargetIdsList.Add("Grid", structureToJump.StartingGridID);
                                                conf.Value = JsonConvert.SerializeObject(jumpConf);
                                            }
                                        }
                                    }
                                    allConfiguration.AddRange(configurations);
                                }
                            }
                        }
                    }

                    // Grids are added only after their image paths were rewritten.
                    allGrids.AddRange(grids);
                    // Reparenting to the new set happens after the parent lookup above, so every
                    // exported structure names the synthetic set's ID.
                    structure.ParentStructureSetId = structureSet.ID;

                    // Same quarter-bar scaling as in ExportUser, counted per structure. With 8
                    // structures, the last report is 7/32 ≈ 0.219, labeled with the structure's
                    // new name.
                    progressValueAfterStructureSets = (float)i / (userStructuresCount * stepCompressionImportanceFactor);

                    var tuple = (progressValueAfterStructureSets, structure.Name);
                    _progressBar.Report(tuple);
                }
            });

            // The new set is serialized as a single indented object, not a list, into a file named
            // -StructureSet.json rather than -StructureSets.json.
            var jsonStructureSets = JsonConvert.SerializeObject(structureSet, Formatting.Indented);
            var jsonAllStructures = JsonConvert.SerializeObject(allStructuresInUserDB);
            var jsonAllGrids = JsonConvert.SerializeObject(allGrids);
            var jsonAllCellContainers = JsonConvert.SerializeObject(allCellContainers);
            var jsonAllCells = JsonConvert.SerializeObject(allCells);
            var jsonAllContents = JsonConvert.SerializeObject(allContents);
            var jsonAllExecutionPlugins = JsonConvert.SerializeObject(allExecutionPlugins);
            var jsonAllConfiguration = JsonConvert.SerializeObject(allConfiguration);


            File.WriteAllText(structureSetJsonPath, jsonStructureSets);
            File.WriteAllText(structuresJsonPath, jsonAllStructures);
            File.WriteAllText(gridsJsonPath, jsonAllGrids);
            File.WriteAllText(cellContainersJsonPath, jsonAllCellContainers);
            File.WriteAllText(cellJsonPath, jsonAllCells);
            File.WriteAllText(contentsJsonPath, jsonAllContents);
            File.WriteAllText(executionPluginsJsonPath, jsonAllExecutionPlugins);
            File.WriteAllText(configurationsJsonPath, jsonAllConfiguration);



            // Zips the staging folder, media and JSON together, into the .mtxproj path with a null
            // password.
            await Task.Run(() => CompressFolderWithFastZip(localStateCurrentUserUmtxPath, null, exportStructureSetFolder));


            var donebutton = translateConverter.Convert("DoneButton", null, null, null).ToString();
            var tuplee = (1f, donebutton);
            _progressBar.Report(tuplee);

            // Must match the file name used in the compression path, because
            // CopyAndReplaceFileAsync finds the zip by this name.
            var fileName = $"{structureSet.Name}" + ".mtxproj";
            var folderd = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var newMtxFilePath = Path.Combine(folderd, "Matrix", "Exports");
            await CopyAndReplaceFileAsync(exportStructureSetFolder, fileName, newMtxFilePath);
            AppViewModel.App.PopupNavigationCommand.Execute(
                new NavigationInfo
                {
                    Command = Commands.PopupNavigationPop
                });

            var pathOfMtxproject = Path.Combine(newMtxFilePath, fileName);

            var successAlert = translateConverter.Convert("AlertSuccessTitle", null, null, null).ToString();
            var exportMessage = translateConverter.Convert("AlertExportSuccessMessage", null, null, null).ToString();
            var ok = translateConverter.Convert("Ok", null, null, null).ToString();
            // The full destination path fills the first format argument of the localized success
            // message.
            await MainPage.DisplayAlert(successAlert, string.Format(exportMessage, pathOfMtxproject), ok);
        }

        /// <summary>
        /// Recursively copies the files and subfolders of sourceDir into destinationDir, depth
        /// first. Files with the same name are deleted and replaced, while files only in the
        /// destination are left alone. A missing source throws DirectoryNotFoundException before
        /// anything is created.
        /// </summary>
        public void CopyDirectoryContent(string sourceDir, string destinationDir)
        {
            // Controlla se la cartella sorgente esiste
            if (!Directory.Exists(sourceDir))
            {
                throw new DirectoryNotFoundException($"La cartella sorgente '{sourceDir}' non esiste.");
            }

            // Crea la cartella di destinazione se non esiste
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }
            // Copia i file nella cartella sorgente
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(destinationDir, fileName);

                // Sovrascrivi il file se esiste già
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                File.Copy(file, destFile);
            }

            // Copia ricorsivamente le sottocartelle
            foreach (var directory in Directory.GetDirectories(sourceDir))
            {
                string dirName = Path.GetFileName(directory);
                string destDirectory = Path.Combine(destinationDir, dirName);

                // Each recursive call creates its own destination subfolder through the existence
                // check at the top.
                CopyDirectoryContent(directory, destDirectory);
            }
        }



        /// <summary>
        /// Exports one structure set with its database folder into {Name}.ssmtx. It follows
        /// ExportUser's pattern, but the walk starts at the set's structures and the JSON is
        /// written only after the database copy finishes. It ends by popping the popup without
        /// showing a success alert.
        /// </summary>
        public async Task ExportStructureSet(StructureSet structureSet)
        {
            try
            {
                var stepCompressionImportanceFactor = 4;

                this.InitializeProgressBar(structureSet);
                var folderManager = DependencyService.Get<IFolderManager>();
                // Staging folder {ID}-Export, which is deleted by CopyAndReplaceFileAsync once the
                // archive has been copied out.
                await folderManager.CreateFolderAsync(AppViewModel.Folder, structureSet.ID + "-Export");

                var localStateStructureSetSsmtxPath = Path.Combine(AppViewModel.Folder, $"{ structureSet.Name}" + ".ssmtx");
                var exportStructureSetFolder = Path.Combine(AppViewModel.Folder, $"{ structureSet.ID}" + "-Export");
                var structureSetsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-StructureSets.json");
                var structuresJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-Structures.json");
                var gridsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-Grids.json");
                var cellContainersJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-CellContainers.json");
                var cellJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-Cells.json");
                var contentsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-Contents.json");
                var executionPluginsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-ExecutionPlugins.json");
                var configurationsJsonPath = Path.Combine(exportStructureSetFolder, $"{ structureSet.ID}" + "-Configurations.json");
                // The set goes into a one-element list, so StructureSets.json is an array, as in
                // ExportUser.
                var allStructureSets = new List<StructureSet>();
                var allStructures = new List<Structure>();
                var allGrids = new List<Grid>();
                var allCellContainers = new List<CellContainer>();
                var allCells = new List<Cell>();
                var allContents = new List<Content>();
                var allExecutionPlugins = new List<ExecutionPlugin>();
                var allConfiguration = new List<Configuration>();
                allStructureSets.Add(structureSet);
                var allCopyTasks = new List<Task>();

                // The only copy task: the set's database folder goes to DBName-New in the staging
                // folder while the walk runs.
                allCopyTasks.Add(Task.Run(() => folderManager.CopyFolderTo(Path.Combine(AppViewModel.Folder, structureSet.DBName), Path.Combine(exportStructureSetFolder, structureSet.DBName + "-New"))));

                await Task.Run(async () =>
                {
                    // Structures are queried inside the worker task, and the loop indexes
                    // allStructures, which holds only this set's structures.
                    var structures = await structureRepository.SearchAsync(x => x.ParentStructureSetId == structureSet.ID);
                    allStructures.AddRange(structures);

                    for (int i = 0; i < allStructures.Count; i++)
                    {
                        var structure = allStructures[i];
                        var grids = (await gridRepository.SearchAsync(x => x.Structure_ID == structure.ID)).ToList();
                        allGrids.AddRange(grids);

                        foreach (var grid in grids)
                        {
                            var cellContainers = (await cellContainerRepository.SearchAsync(x => x.Grid_ID == grid.ID)).ToList();
                            allCellContainers.AddRange(cellContainers);

                            var executionPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == grid.ID)).ToList();
                            allExecutionPlugins.AddRange(executionPlugins);

                            foreach (var gridExecutionPlugin in executionPlugins)
                            {
                                var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == gridExecutionPlugin.ID)).ToList();
                                allConfiguration.AddRange(configurations);
                            }

                            foreach (var cellContainer in cellContainers)
                            {
                                var cells = (await cellRepository.SearchAsync(x => x.CellContainer_ID == cellContainer.ID)).ToList();
                                allCells.AddRange(cells);
                                foreach (var cell in cells)
                                {
                                    var contents = (await contentsRepository.SearchAsync(x => x.Cell_ID == cell.ID)).ToList();
                                    allContents.AddRange(contents);
                                    var executionsPlugins = (await executionPluginRepository.SearchAsync(x => x.Entity_ID == cell.ID)).ToList();
                                    allExecutionPlugins.AddRange(executionsPlugins);
                                    foreach (var cellExecutionPlugin in executionsPlugins)
                                    {
                                        var configurations = (await configurationRepository.SearchAsync(x => x.ExecutionPlugin_ID == cellExecutionPlugin.ID)).ToList();
                                        allConfiguration.AddRange(configurations);
                                    }
                                }
                            }
                        }
                        // Scaled per structure with the same factor. Every report carries the
                        // set's name rather than the structure's.
                        progressValueAfterStructureSets = (float)i / (allStructures.Count * stepCompressionImportanceFactor);
                        var tuple = (progressValueAfterStructureSets, structureSet.Name);
                        _progressBar.Report(tuple);
                    }
                });

                var jsonStructureSets = JsonConvert.SerializeObject(allStructureSets, Formatting.Indented);
                var jsonAllStructures = JsonConvert.SerializeObject(allStructures);
                var jsonAllGrids = JsonConvert.SerializeObject(allGrids);
                var jsonAllCellContainers = JsonConvert.SerializeObject(allCellContainers);
                var jsonAllCells = JsonConvert.SerializeObject(allCells);
                var jsonAllContents = JsonConvert.SerializeObject(allContents);
                var jsonAllExecutionPlugins = JsonConvert.SerializeObject(allExecutionPlugins);
                var jsonAllConfiguration = JsonConvert.SerializeObject(allConfiguration);
                // Copies are awaited before any JSON is written, so a failed copy leaves the
                // staging folder without JSON files and goes to the catch block.
                await Task.WhenAll(allCopyTasks);

                File.WriteAllText(structureSetsJsonPath, jsonStructureSets);
                File.WriteAllText(structuresJsonPath, jsonAllStructures);
                File.WriteAllText(gridsJsonPath, jsonAllGrids);
                File.WriteAllText(cellContainersJsonPath, jsonAllCellContainers);
                File.WriteAllText(cellJsonPath, jsonAllCells);
                File.WriteAllText(contentsJsonPath, jsonAllContents);
                File.WriteAllText(executionPluginsJsonPath, jsonAllExecutionPlugins);
                File.WriteAllText(configurationsJsonPath, jsonAllConfiguration);

                // Zips the staging folder, database copy and JSON, into the .ssmtx path with a
                // null password.
                await Task.Run(() => CompressFolderWithFastZip(localStateStructureSetSsmtxPath, null, exportStructureSetFolder));



                var donebutton = translateConverter.Convert("DoneButton", null, null, null).ToString();
                var tuplee = (1f, donebutton);
                _progressBar.Report(tuplee);

                // Must match the file name used in the compression path, because
                // CopyAndReplaceFileAsync finds the zip by this name.
                var fileName = $"{structureSet.Name}" + ".ssmtx";
                var folderd = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var newSsmtxFilePath = Path.Combine(folderd, "Matrix", "Exports");
                await CopyAndReplaceFileAsync(exportStructureSetFolder, fileName, newSsmtxFilePath);
                AppViewModel.App.PopupNavigationCommand.Execute(
                    new NavigationInfo
                    {
                        Command = Commands.PopupNavigationPop
                    });

            }
            catch (Exception e)
            {
                // Shows the raw exception message, then pops the popup pushed at the start; the
                // staging folder is left in place.
                await MainPage.DisplayAlert("Error Export", e.Message, "Ok");
                AppViewModel.App.PopupNavigationCommand.Execute(
                    new NavigationInfo
                    {
                        Command = Commands.PopupNavigationPop
                    });
            }
        }
    }
}
