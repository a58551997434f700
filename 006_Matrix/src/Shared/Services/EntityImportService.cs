/*
 * Imports users or structure sets from packaged files into the local database. The chosen file is
 * written into the app folder, unpacked by a platform service and deleted, and each top-level JSON
 * file is read into one in-memory container. Import then runs level by level: users, structure
 * sets, structures, grids, cell containers, cells, execution plugins with their configurations,
 * and finally contents. Each level goes through ProcessEntitiesAsync. It looks for a stored entity
 * with the same ID; on a match it gives the entity a new GUID and rewrites the references held by
 * lower levels in the shared container. The entity is inserted only when its parent already
 * exists. Each level must finish before the next starts, because lower levels read IDs that the
 * earlier levels rewrote or inserted.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Newtonsoft.Json;
using Plugin.FilePicker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Shared.Services
{
    /// <summary>
    /// Holds one repository per entity type. Each level uses its own repository to detect ID
    /// clashes and its parent's repository to check the foreign key before inserting.
    /// </summary>
    internal class EntityImportService : IEntityImportService
    {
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
        /// Stores the injected repositories as given, with no null checks.
        /// </summary>
        public EntityImportService(IGenericRepository<User> userRepository, IGenericRepository<StructureSet> structureSetRepository, IGenericRepository<Structure> structureRepository, IGenericRepository<Grid> gridRepository, IGenericRepository<CellContainer> cellContainerRepository, IGenericRepository<Cell> cellRepository, IGenericRepository<Configuration> configurationRepository, IGenericRepository<Content> contentsRepository, IGenericRepository<ExecutionPlugin> executionPluginRepository)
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
        }
        /// <summary>
        /// Entry point for importing a user profile from a .umtx file. Cancelling the picker closes
        /// the popup and returns null. An exception from picking, writing, unpacking, parsing or
        /// inserting is caught here: it shows an alert with the message, pops the popup and returns
        /// null.
        /// </summary>
        public async Task<User> ImportUserFromFile()
        {
            try
            {
                var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".umtx" });

                if (fileData == null)
                {
                    // The user cancelled the picker. Closes the popup that the calling screen
                    // opened before this method was called.
                    AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo { Command = Commands.PopupNavigationPop });
                    return null;
                }

                // Only the last extension is stripped and .umtx is put back. For example
                // "team.backup.umtx" becomes "team.backup" and is saved as
                // AppViewModel.Folder/team.backup.umtx.
                string realName = System.IO.Path.GetFileNameWithoutExtension(fileData.FileName);
                string newFilePath = System.IO.Path.Combine(AppViewModel.Folder, realName + ".umtx");
                return await ImportUserFromByteArray(fileData.DataArray, newFilePath);
            }
            catch (Exception ex)
            {
                // The alert title is fixed text, and the body is the exception message.
                await MainPage.DisplayAlert("Errore", ex.Message, "Ok");
                var navigationService = App.Container.Resolve<INavigationService>();
                await navigationService.PopRGPopupAsync();
                return null;
            }
        }

        /// <summary>
        /// Shows a progress popup and writes the bytes to newFilePath. It then unpacks and deletes
        /// the archive, parses the JSON files and runs the whole import chain on a worker thread.
        /// Returns the user captured by the canAdd callback of ImportUsersAsync.
        /// </summary>
        public async Task<User> ImportUserFromByteArray(byte[] dataArray, string newFilePath)
        {
            // Looks up the localized "ImportInProgress" label for the current UI culture, from the
            // resource set in the assembly that contains TranslateExtension.
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("Matrix.Resources.Resource", typeof(Matrix.Helpers.TranslateExtension).GetTypeInfo().Assembly);
            ProgressBarPopupViewModel vm = new ProgressBarPopupViewModel(false);
            vm.CurrentTaskName = resManager.GetString("ImportInProgress", System.Globalization.CultureInfo.CurrentCulture);

            var navigationService = App.Container.Resolve<INavigationService>();
            // The popup is shown before any file work, so the user sees progress while the archive
            // is written and unpacked.
            await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", vm);

            // Awaited so the archive is complete on disk before it is unpacked from the same path.
            await WriteDataToFileAsync(newFilePath, dataArray);

            //Unzip del file con funzione nativa
            ExtractAndDeleteUmtxFile(newFilePath);

            // Scans every *.json file directly under AppViewModel.Folder, not only the files that
            // came from this archive. Any leftover JSON file with a matching name is parsed as
            // well.
            var deserializedModels = ProcessJsonFilesAsync(AppViewModel.Folder);
            // Progress<T> posts each report to the context that was current when it was
            // constructed. Worker-thread reports therefore update the view model on the calling
            // thread. The item name shown is the first user in the package.
            var progress = new Progress<(float, string)>(tuple =>
            {
                vm.ProgressValue = tuple.Item1;
                vm.CurrentItemName = deserializedModels.Users.FirstOrDefault().Name;  //Mostro il nome dell'utente
            });

            // Placeholder that the value returned by ImportUsersAsync replaces.
            User userAdded = new User();
            // Task.Run moves the database and file work off the calling thread. The await keeps
            // the popup open until the whole chain, including contents, has finished.
            await Task.Run(async () =>
            {
                userAdded = await ImportUsersAsync(deserializedModels, progress);
            });
            await navigationService.PopRGPopupAsync();

            return userAdded;
        }

        /// <summary>
        /// Moves the unpacked folder Profiles-New/&lt;oldUserID&gt; to Profiles/&lt;newUserID&gt;,
        /// then removes the Profiles-New folder. With no ID clash it is called with the same ID
        /// twice, so the folder only changes parent. Every exception is swallowed, so a missing
        /// source or an existing target leaves the files where they are and the import goes on.
        /// </summary>
        private void changeUserFolderNameIfAlreadyPresent(string oldUserID, string newUserID)
        {
            try
            {
                string oldPath = ResolveInFolder(AppViewModel.Folder, System.IO.Path.Combine("Profiles-New", oldUserID));
                string newPath = ResolveInFolder(AppViewModel.Folder, System.IO.Path.Combine("Profiles", newUserID));
                System.IO.Directory.Move(oldPath, newPath);
                // Directory.Delete without the recursive flag succeeds only once Profiles-New is
                // empty. With several profiles, only the move of the last one empties it; earlier
                // attempts throw and are swallowed.
                System.IO.Directory.Delete(System.IO.Path.Combine(AppViewModel.Folder, "Profiles-New"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the unpacked folder "&lt;oldID&gt;-New" to "&lt;newID&gt;", both under the app
        /// folder. Callers pass DBName values, for example "Set_a-New" becomes "Set_b". With no
        /// clash the same name is passed twice and only the "-New" suffix is dropped. Exceptions
        /// are swallowed.
        /// </summary>
        private void changeStructureSetFolderNameIfAlreadyPresent(string oldID, string newID)
        {
            try
            {
                string oldPath = ResolveInFolder(AppViewModel.Folder, oldID + "-New");
                string newPath = ResolveInFolder(AppViewModel.Folder, newID);
                System.IO.Directory.Move(oldPath, newPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counts stored users with exactly this name. The caller appends the count and asks again
        /// until no match remains. For example, "Anna" with one clash becomes "Anna1"; if "Anna1"
        /// also exists once, it becomes "Anna11".
        /// </summary>
        private async Task<int> howManyIdenticalUsername(string username)
        {
            var res = await userRepository.SearchAsync(x => x.Name == username);
            return res.Count();
        }

        /// <summary>
        /// Same counting as for users, but only among structure sets owned by userID, so equal
        /// names under different users are allowed.
        /// </summary>
        private async Task<int> howManyIdenticalStructureSetName(string name, string userID)
        {
            var res = await structureSetRepository.SearchAsync(x => x.Name == name && x.User_ID == userID);
            return res.Count();
        }

        /// <summary>
        /// Same counting, limited to the grids of one structure.
        /// </summary>
        private async Task<int> howManyIdenticalGridName(string name, string structureID)
        {
            var res = await gridRepository.SearchAsync(x => x.Name == name && x.Structure_ID == structureID);
            return res.Count();
        }

        /// <summary>
        /// Imports a .ssmtx package into an existing user. Every structure set and structure in the
        /// package is given userIDToAssing as owner, then the chain starts at the structure-set
        /// level. Unlike the user import, the popup is opened here, before the picker appears.
        /// </summary>
        public async Task ImportStructureSetFromFile(string userIDToAssing)
        {
            ProgressBarPopupViewModel vm = new ProgressBarPopupViewModel(false);

            var navigationService = App.Container.Resolve<INavigationService>();
            // Everything from showing the popup to the import is inside the try, so any failure
            // shows an alert and closes the popup.
            try
            {
                await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", vm);

                var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".ssmtx" });
                if (fileData == null)
                {
                    // Closes the progress popup opened just above, because nothing will be
                    // imported.
                    AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo { Command = Commands.PopupNavigationPop });
                    return; // user canceled file picking
                }
                string realName = System.IO.Path.GetFileNameWithoutExtension(fileData.FileName);
                string newFilePath = System.IO.Path.Combine(AppViewModel.Folder, realName + ".ssmtx");
                // Same steps as the user import: the archive is written, then unpacked into the
                // app folder and deleted.
                await WriteDataToFileAsync(newFilePath, fileData.DataArray);
                //Unzip del file con funzione nativa
                ExtractAndDeleteUmtxFile(newFilePath);

                var deserializedModels = ProcessJsonFilesAsync(AppViewModel.Folder);
                // The task name shown is the first structure set in the package, and the item name
                // is cleared.
                var progress = new Progress<(float, string)>(tuple =>
                {
                    vm.ProgressValue = tuple.Item1;
                    vm.CurrentItemName = "";
                    vm.CurrentTaskName = deserializedModels.StructureSets.FirstOrDefault().Name;
                });

                // Ownership is overwritten before importing. The owner check in canAdd and the
                // name-uniqueness check then both run against this user.
                foreach (var item in deserializedModels.StructureSets)
                {
                    item.User_ID = userIDToAssing;
                }
                foreach (var item in deserializedModels.Structures)
                {
                    item.ParentUserId = userIDToAssing;
                }

                // Runs with isPersist true, so entities whose parents exist are inserted.
                await Task.Run(() => ImportStructureSetsAsync(deserializedModels, progress, true));
                await navigationService.PopRGPopupAsync();
            }
            catch (Exception ex)
            {
                await MainPage.DisplayAlert("Errore", ex.Message, "Ok");
                await navigationService.PopRGPopupAsync();
            }
        }

        /// <summary>
        /// Runs synchronously and returns the filled container. Files are matched by a substring of
        /// their full path; the first test that matches wins, in the order written. A type with no
        /// file leaves that container property untouched. JSON files that match no test are not
        /// parsed but are still deleted.
        /// </summary>
        public InMemoryEntitiesContainer ProcessJsonFilesAsync(string folderPath)
        {
            InMemoryEntitiesContainer inMemoryEntitiesContainer = new InMemoryEntitiesContainer();

            // Only the top level of folderPath is searched; JSON files in subfolders are ignored.
            var files = System.IO.Directory.GetFiles(folderPath, "*.json");
            foreach (var jsonPath in files)
            {
                // Read the content of the JSON file
                string jsonContent = System.IO.File.ReadAllText(jsonPath);

                // Deserialize JSON to a list of entities based on file type or name
                if (jsonPath.Contains("Users.json"))
                {
                    // Each property is replaced by the whole list from its file. A second match
                    // for the same type overwrites the first.
                    inMemoryEntitiesContainer.Users = JsonConvert.DeserializeObject<List<User>>(jsonContent);
                }
                else if (jsonPath.Contains("StructureSets.json"))
                {
                    inMemoryEntitiesContainer.StructureSets = JsonConvert.DeserializeObject<List<StructureSet>>(jsonContent);
                }
                else if (jsonPath.Contains("Structures.json"))
                {
                    inMemoryEntitiesContainer.Structures = JsonConvert.DeserializeObject<List<Structure>>(jsonContent);
                }
                else if (jsonPath.Contains("Grids.json"))
                {
                    inMemoryEntitiesContainer.Grids = JsonConvert.DeserializeObject<List<Grid>>(jsonContent);
                }
                else if (jsonPath.Contains("CellContainers.json"))
                {
                    inMemoryEntitiesContainer.CellContainers = JsonConvert.DeserializeObject<List<CellContainer>>(jsonContent);
                }
                else if (jsonPath.Contains("Cells.json"))
                {
                    inMemoryEntitiesContainer.Cells = JsonConvert.DeserializeObject<List<Cell>>(jsonContent);
                }
                else if (jsonPath.Contains("Contents.json"))
                {
                    inMemoryEntitiesContainer.Contents = JsonConvert.DeserializeObject<List<Content>>(jsonContent);
                }
                else if (jsonPath.Contains("ExecutionPlugins.json"))
                {
                    inMemoryEntitiesContainer.ExecutionPlugins = JsonConvert.DeserializeObject<List<ExecutionPlugin>>(jsonContent);
                }
                else if (jsonPath.Contains("Configurations.json"))
                {
                    inMemoryEntitiesContainer.Configurations = JsonConvert.DeserializeObject<List<Configuration>>(jsonContent);
                }

                // Delete the processed JSON file in the background
                _ = Task.Run(() => { System.IO.File.Delete(jsonPath); });
            }
            return inMemoryEntitiesContainer;
        }

        /// <summary>
        /// Shared driver for one entity level. Every entity starts at once and Task.WhenAll waits
        /// for all of them, so callbacks for different entities interleave at each await. For each
        /// entity it reports progress, looks up a stored entity with the same ID, and calls
        /// updateReferencesAction on a match. It then asks canAdd and inserts when allowed. Callers
        /// await it before starting the next level.
        /// </summary>
        public async Task ProcessEntitiesAsync<T>(
            IEnumerable<T> entities,
            InMemoryEntitiesContainer deserializedModels,
            IProgress<(float progress, string userName)> progress,
            Func<T, Task<T>> getDuplicatedEntityFunc,
            Func<T, T, Task> updateReferencesAction,
            Func<T, Task<bool>> canAdd,
            Func<T, Task> insertOrUpdateEntityFunc)
        {
            await Task.WhenAll(entities.Select(async entity =>
            {
                // A null progress skips reporting and also leaves the scan counter unchanged.
                if (progress != null)
                {
                    deserializedModels.NumberOfEntitiesScanned++;
                    // The float cast avoids integer division, which would give 0 until the last
                    // entity. The counter lives on the container and is shared by all levels, so
                    // one bar covers the whole chain. For example, if Count() returns 40, the 10th
                    // entity scanned reports 0.25. The label part is always empty here.
                    var value = ((float)deserializedModels.NumberOfEntitiesScanned / deserializedModels.Count(), "");
                    progress.Report(value);
                }

                // A null result means no clash, and the imported ID is kept.
                var duplicatedEntity = await getDuplicatedEntityFunc(entity);
                if (duplicatedEntity != null)
                {
                    // Runs before canAdd, so the parent check and the insert see the new ID and
                    // any renamed fields.
                    await updateReferencesAction(entity, duplicatedEntity);
                }

                // Some canAdd callbacks also have side effects, such as moving folders or
                // capturing the result, and those run even when they return false.
                if (await canAdd(entity))  //Se ho tutti i SetUserID corretti
                {
                    await insertOrUpdateEntityFunc(entity);
                }
            }));
        }

        /// <summary>
        /// Imports the package's users, then continues with structure sets, which cascade down to
        /// contents. Returns the last user that reached canAdd. If the package holds no users, it
        /// returns a new empty User.
        /// </summary>
        public async Task<User> ImportUsersAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true)
        {
            User userAdded = new User();
            await ProcessEntitiesAsync(deserializedModels.Users, deserializedModels, progress,

                getDuplicatedEntityFunc: async (user) => await userRepository.GetByIdAsync(user.ID),

                updateReferencesAction: async (user, dbUser) =>
                {
                    // A user with the same ID is already stored, so the imported one gets a fresh
                    // GUID instead of overwriting it. The rest of this callback moves every
                    // reference to the old ID over to the new one.
                    user.ID = Guid.NewGuid().ToString(); //Change User ID

                    // Replace changes every occurrence of the old ID in the path. For example,
                    // "Profiles/abc/p.jpg" becomes "Profiles/xyz/p.jpg", which matches the folder
                    // move at the end of this callback.
                    if (user.PreviewImage.Contains(dbUser.ID))
                    {
                        user.PreviewImage = user.PreviewImage.Replace(dbUser.ID, user.ID); //Change preview image
                    }

                    // The profile folder name follows the new ID.
                    user.ProfilePathID = user.ID;
                    user.IsFavoriteUser = false;
                    int count = 0;
                    // Appends the clash count until the name is unique among stored users.
                    while ((count = await howManyIdenticalUsername(user.Name)) > 0)
                    {
                        user.Name = user.Name + count.ToString();
                    }

                    //Assegno a tutti i SS un nuovo UserId
                    deserializedModels.StructureSets.Where(ss => ss.User_ID == dbUser.ID).ForEach(ss =>
                    {
                        ss.User_ID = user.ID;
                    });
                    //Assegno a tutte le strutture un nuovo UserId
                    deserializedModels.Structures.Where(s => s.ParentUserId == dbUser.ID).ForEach(s =>
                    {
                        s.ParentUserId = user.ID;
                    });
                    // Moves the unpacked profile folder from the old ID to the new one, so image
                    // paths rewritten above resolve.
                    changeUserFolderNameIfAlreadyPresent(dbUser.ID, user.ID);
                },

                canAdd: async (user) =>
                {
                    changeUserFolderNameIfAlreadyPresent(user.ID, user.ID);
                    userAdded = user;
                    return isPersist;
                },

                insertOrUpdateEntityFunc: (user) => userRepository.InsertAsync(user)
            );

            // Runs only after every user is handled, so structure-set owner checks see the users
            // inserted above.
            await ImportStructureSetsAsync(deserializedModels, progress, isPersist);
            return userAdded;
        }
        /// <summary>
        /// Imports structure sets, then continues with structures. On a clash the set's ID and
        /// DBName change. Every path in the package that embeds the old values is rewritten, and
        /// the unpacked folder is renamed to match.
        /// </summary>
        public async Task ImportStructureSetsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist)
        {
            await ProcessEntitiesAsync(deserializedModels.StructureSets, deserializedModels, progress,

                getDuplicatedEntityFunc: async (structureSet) =>
                {
                    var dbEntity = await structureSetRepository.GetByIdAsync(structureSet.ID);
                    return dbEntity;
                },

                updateReferencesAction: async (structureSet, dbStructureSet) =>
                {
                    // DBName is built from the new ID. For example, ID "x1" gives DBName "Set_x1",
                    // which is also the folder name used by the move at the end of this callback.
                    structureSet.ID = Guid.NewGuid().ToString();  //Cambio SSID
                    structureSet.DBName = "Set_" + structureSet.ID; //Cambio DBName
                    // The preview path is checked for both the old ID and the old DBName, since
                    // either can appear in it.
                    if (structureSet.PreviewImage.Contains(dbStructureSet.ID))
                    {
                        structureSet.PreviewImage = structureSet.PreviewImage.Replace(dbStructureSet.ID, structureSet.ID); //Cambio preview image
                    }
                    if (structureSet.PreviewImage.Contains(dbStructureSet.DBName))
                    {
                        structureSet.PreviewImage = structureSet.PreviewImage.Replace(dbStructureSet.DBName, structureSet.DBName); //Cambio preview image
                    }
                    int count = 0;
                    // Uniqueness is checked among sets of the owner, which the user level or
                    // ImportStructureSetFromFile has already set.
                    while ((count = await howManyIdenticalStructureSetName(structureSet.Name, structureSet.User_ID)) > 0)
                    {
                        structureSet.Name = structureSet.Name + count.ToString();
                    }
                    // Structures are repointed to the new set ID and owner. Grids, Contents and
                    // Configurations below are iterated without a null check, so a clash here
                    // needs those lists to be present.
                    if (deserializedModels.Structures != null)
                    {
                        foreach (var structure in deserializedModels.Structures)
                        {
                            if (structure.ParentStructureSetId == dbStructureSet.ID)
                            {
                                structure.ParentUserId = structureSet.User_ID;
                                structure.ParentStructureSetId = structureSet.ID;
                            }
                        }
                    }
                    // Runs over all grids in the package, not only those of this set. Any preview
                    // path containing the old DBName or old ID is rewritten.
                    deserializedModels.Grids.ForEach(g =>
                    {
                        if (g.PreviewImage.Contains(dbStructureSet.DBName)) //Cambio DBName
                        {
                            g.PreviewImage = g.PreviewImage.Replace(dbStructureSet.DBName, structureSet.DBName); //Cambio preview image
                        }
                        if (g.PreviewImage.Contains(dbStructureSet.ID)) //Cambio DBName
                        {
                            g.PreviewImage = g.PreviewImage.Replace(dbStructureSet.ID, structureSet.ID); //Cambio preview image
                        }
                    });
                    // Content values can embed file paths, for example serialized image settings,
                    // so the old DBName and ID are replaced inside the raw value.
                    deserializedModels.Contents.ForEach(c =>
                    {
                        if (c.Value.Contains(dbStructureSet.DBName)) //Cambio DBName
                        {
                            c.Value = c.Value.Replace(dbStructureSet.DBName, structureSet.DBName); //Cambio image
                        }
                        if (c.Value.Contains(dbStructureSet.ID)) //Cambio DBName
                        {
                            c.Value = c.Value.Replace(dbStructureSet.ID, structureSet.ID); //Cambio image
                        }
                    });
                    // Configuration values are checked only for the old ID, not for the old
                    // DBName.
                    deserializedModels.Configurations.ForEach(conf =>
                    {
                        if (conf.Value.Contains(dbStructureSet.ID))
                        {
                            conf.Value = conf.Value.Replace(dbStructureSet.ID, structureSet.ID); //Cambio Source image path filepath
                        }
                    });
                    // Moves "<old DBName>-New" to the new DBName so the rewritten paths resolve.
                    changeStructureSetFolderNameIfAlreadyPresent(dbStructureSet.DBName, structureSet.DBName);
                },

                canAdd: async (structureSet) =>
                {
                    changeStructureSetFolderNameIfAlreadyPresent(structureSet.DBName, structureSet.DBName);

                    bool exists = false;
                    if (isPersist == false)
                        return false;

                    if (!string.IsNullOrEmpty(structureSet.User_ID))
                    {
                        exists = await userRepository.AnyAsync(x => x.ID == structureSet.User_ID);
                    }
                    return exists;
                },

                insertOrUpdateEntityFunc: (structureSet) => structureSetRepository.InsertAsync(structureSet)
            );
            // Structures follow only after every set is done, so their parent check can see the
            // sets inserted here.
            await ImportStructuresAsync(deserializedModels, progress, isPersist);
        }
        /// <summary>
        /// Imports structures, then grids. On a clash only the ID changes, and grids of the package
        /// that point at the old ID are repointed. Insertion needs the parent structure set to be
        /// stored.
        /// </summary>
        public async Task ImportStructuresAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true)
        {
            await ProcessEntitiesAsync(deserializedModels.Structures, deserializedModels, progress,

                getDuplicatedEntityFunc: async (structure) =>
                {
                    var dbStructure = await structureRepository.GetByIdAsync(structure.ID);
                    return dbStructure;
                },

                updateReferencesAction: async (structure, dbStructure) =>
                {
                    structure.ID = Guid.NewGuid().ToString();

                    //Grids
                    foreach (var grid in deserializedModels.Grids)
                    {
                        if (grid.Structure_ID == dbStructure.ID)
                        {
                            grid.Structure_ID = structure.ID;
                        }
                    }
                },

                canAdd: async (structure) =>
                {
                    bool exists = false;

                    if (isPersist == false)
                        return false;

                    if (!string.IsNullOrEmpty(structure.ParentStructureSetId))
                    {
                        exists = await structureSetRepository.AnyAsync(x => x.ID == structure.ParentStructureSetId);
                    }
                    return exists;
                },

                insertOrUpdateEntityFunc: (structure) => structureRepository.InsertAsync(structure)
            );
            await ImportGridsAsync(deserializedModels, progress, isPersist);
        }

        /// <summary>
        /// Imports grids, then cell containers. importToDifferentStructure works as a local flag: a
        /// clash handler may set it to true, and the value in effect when this level ends is passed
        /// to the lower levels.
        /// </summary>
        public async Task ImportGridsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true, bool importToDifferentStructure = false)
        {
            await ProcessEntitiesAsync(deserializedModels.Grids, deserializedModels, progress,

                getDuplicatedEntityFunc: async (grid) =>
                {
                    var dbGrid = await gridRepository.GetByIdAsync(grid.ID);
                    return dbGrid;
                },

                updateReferencesAction: async (grid, dbGrid) =>
                {
                    grid.ID = Guid.NewGuid().ToString();

                    // A package with exactly one structure and one set is treated as a grid being
                    // placed into that structure. Other packages copy images next to the
                    // originals.
                    if (deserializedModels.Structures.Count == 1 && deserializedModels.StructureSets.Count == 1)
                    {
                        // The grid pointed at another structure, so it is moved under the single
                        // structure. Its preview is copied into the set folder and its background
                        // into <DBName>/Media/Images, each with a GUID file name.
                        if (grid.Structure_ID != deserializedModels.Structures[0].ID)
                        {
                            importToDifferentStructure = true;
                            grid.Structure_ID = deserializedModels.Structures[0].ID;  //Mi assicuro che sia il giusto structure ID
                            grid.PreviewImage = CopyToPath(grid.PreviewImage, deserializedModels.StructureSets[0].DBName, AppViewModel.Folder);
                            string newpath = System.IO.Path.Combine(deserializedModels.StructureSets[0].DBName, "Media", "Images");
                            grid.EntityBackgroundImage = CopyToPath(grid.EntityBackgroundImage, newpath, AppViewModel.Folder);
                        }
                        else
                        {
                            // Same structure: the images are copied in place under GUID names, so
                            // the new grid does not share files with the stored grid it clashed
                            // with.
                            grid.PreviewImage = CopyAndRenameFile(grid.PreviewImage, AppViewModel.Folder);
                            grid.EntityBackgroundImage = CopyAndRenameFile(grid.EntityBackgroundImage, AppViewModel.Folder);
                        }
                    }
                    else
                    {
                        grid.PreviewImage = CopyAndRenameFile(grid.PreviewImage, AppViewModel.Folder);
                        grid.EntityBackgroundImage = CopyAndRenameFile(grid.EntityBackgroundImage, AppViewModel.Folder);
                    }
                    int count = 0;
                    // Runs after Structure_ID may have changed, so uniqueness is checked inside
                    // the structure the grid ends up in.
                    while ((count = await howManyIdenticalGridName(grid.Name, grid.Structure_ID)) > 0)
                    {
                        grid.Name = grid.Name + count.ToString();
                    }

                    //ExectutionPlugins
                    if (deserializedModels.ExecutionPlugins != null)
                    {
                        foreach (var exPLugin in deserializedModels.ExecutionPlugins)
                        {
                            if (exPLugin.Entity_ID == dbGrid.ID)
                            {
                                exPLugin.Entity_ID = grid.ID;
                            }
                        }
                    }
                    //Configurations
                    foreach (var configuration in deserializedModels.Configurations)
                    {
                        if (configuration.Value.Contains(dbGrid.ID))
                        {
                            configuration.Value = configuration.Value.Replace(dbGrid.ID, grid.ID);
                        }
                    }
                    //ContainerContainers
                    if (deserializedModels.CellContainers != null)
                    {
                        foreach (var cellContainer in deserializedModels.CellContainers)
                        {
                            if (cellContainer.Grid_ID == dbGrid.ID)
                            {
                                cellContainer.Grid_ID = grid.ID;
                            }
                        }
                    }
                },

                canAdd: async (grid) =>
                {
                    bool exists = false;

                    if (isPersist == false)
                        return false;

                    if (!string.IsNullOrEmpty(grid.Structure_ID))
                    {
                        exists = await structureRepository.AnyAsync(x => x.ID == grid.Structure_ID);
                    }
                    return exists;
                },
     

                insertOrUpdateEntityFunc: (grid) => gridRepository.InsertAsync(grid)
            );
            // Passes on whether any grid was moved to another structure, so content images are
            // copied into that set's media folder.
            await ImportCellContainersAsync(deserializedModels, progress, isPersist, importToDifferentStructure);
        }
        /// <summary>
        /// Imports cell containers, then cells. With isPersist false, a container not found in the
        /// database is also looked up in GridEditorViewModel.ContainersToCopy. Containers copied
        /// inside the editor therefore get new IDs even when the originals are not stored.
        /// </summary>
        public async Task ImportCellContainersAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true, bool importToDifferentStructure = false)
        {
            await ProcessEntitiesAsync(deserializedModels.CellContainers, deserializedModels, progress,

            getDuplicatedEntityFunc: async (cellContainer) =>
            {
                var dbCellContainer = await cellContainerRepository.GetByIdAsync(cellContainer.ID);
                if (dbCellContainer == null && isPersist == false)
                {
                    // The editor view model is resolved from the app container at call time, only
                    // for this fallback.
                    var gridEditorViewModel = App.Container.Resolve<Matrix.ViewModels.GridEditorViewModel>();
                    dbCellContainer = gridEditorViewModel.ContainersToCopy.FirstOrDefault(x => x.ID.Equals(cellContainer.ID));
                }
                return dbCellContainer;
            },

            updateReferencesAction: async (cellContainer, dbCellContainer) =>
            {
                // New ID for the clashing container. Its cells and any configuration value that
                // embeds the old ID are moved over to it.
                cellContainer.ID = Guid.NewGuid().ToString();
                  
                //Cells
                if (deserializedModels.Cells != null)
                {
                    foreach (var cell in deserializedModels.Cells)
                    {
                        if (cell.CellContainer_ID == dbCellContainer.ID)
                        {
                            cell.CellContainer_ID = cellContainer.ID;
                        }
                    }
                }
                //Configurations
                foreach (var configuration in deserializedModels.Configurations)
                {
                    if (configuration.Value.Contains(dbCellContainer.ID))
                    {
                        configuration.Value = configuration.Value.Replace(dbCellContainer.ID, cellContainer.ID);
                    }
                }
            },

            canAdd: async (cellContainer) =>
            {
                bool exists = false;

                if (isPersist == false)
                    return false;

                if (!string.IsNullOrEmpty(cellContainer.Grid_ID))
                {
                    exists = await gridRepository.AnyAsync(x => x.ID == cellContainer.Grid_ID);
                }
                return exists;
            },

            insertOrUpdateEntityFunc: (cellContainer) => cellContainerRepository.InsertAsync(cellContainer)
        );
            // Cells follow only once every container is processed and inserted.
            await ImportCellsAsync(deserializedModels, progress, isPersist, importToDifferentStructure);
        }


        /// <summary>
        /// Imports cells, then execution plugins and contents. The in-editor fallback finds the
        /// first copied container that holds a cell with this ID, then that cell inside it.
        /// </summary>
        public async Task ImportCellsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true, bool importToDifferentStructure = false)
        {
            await ProcessEntitiesAsync(deserializedModels.Cells, deserializedModels, progress,

            getDuplicatedEntityFunc: async (cell) =>
            {
                var dbCell = await cellRepository.GetByIdAsync(cell.ID);
                if (dbCell == null && isPersist == false)
                {
                    var gridEditorViewModel = App.Container.Resolve<Matrix.ViewModels.GridEditorViewModel>();
                    dbCell = gridEditorViewModel.ContainersToCopy
                        .FirstOrDefault(x => x.Cells.Any(c => c.ID.Equals(cell.ID))).Cells
                        .FirstOrDefault(x => x.ID.Equals(cell.ID));
                }
                return dbCell;
            },

            updateReferencesAction: async (cell, dbCell) =>
            {
                // New ID for the clashing cell. Plugins, configuration values and contents that
                // referred to the old ID are repointed to it.
                cell.ID = Guid.NewGuid().ToString();

                //ExectutionPlugins
                if (deserializedModels.ExecutionPlugins != null)
                {
                    foreach (var exPLugin in deserializedModels.ExecutionPlugins)
                    {
                        if (exPLugin.Entity_ID == dbCell.ID)
                        {
                            exPLugin.Entity_ID = cell.ID;
                        }
                    }
                }
                //Configurations
                foreach (var configuration in deserializedModels.Configurations)
                {
                    if (configuration.Value.Contains(dbCell.ID))
                    {
                        configuration.Value = configuration.Value.Replace(dbCell.ID, cell.ID);
                    }
                }
                //Contents
                if (deserializedModels.Contents != null)
                {
                    foreach (var content in deserializedModels.Contents)
                    {
                        if (content.Cell_ID == dbCell.ID)
                        {
                            content.Cell_ID = cell.ID;
                        }
                    }
                }
                 
            },

            canAdd: async (cell) =>
            {
                bool exists = false;

                if (isPersist == false)
                    return false;

                if (!string.IsNullOrEmpty(cell.CellContainer_ID))
                {
                    exists = await cellContainerRepository.AnyAsync(x => x.ID == cell.CellContainer_ID);
                }
                return exists;
            },

            insertOrUpdateEntityFunc: (cell) => cellRepository.InsertAsync(cell)
        );
            // Plugins and their configurations are awaited before contents start, so the two
            // branches do not run at the same time.
            await ImportExecutionPluginsAsync(deserializedModels, progress, isPersist);
            await ImportContentsAsync(deserializedModels, progress, isPersist, importToDifferentStructure);
        }

        /// <summary>
        /// Imports contents, the last level of the chain. On a clash the ID changes. For text-image
        /// contents, the source image is also copied so the new content does not share the file of
        /// the stored one.
        /// </summary>
        public async Task ImportContentsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true, bool importToDifferentStructure = false)
        {
            await ProcessEntitiesAsync(deserializedModels.Contents, deserializedModels, progress,

            getDuplicatedEntityFunc: async (content) =>
            {
                var dbContent = await contentsRepository.GetByIdAsync(content.ID);
                if (dbContent == null && isPersist == false)
                {
                    var gridEditorViewModel = App.Container.Resolve<Matrix.ViewModels.GridEditorViewModel>();
                    // In-editor fallback: finds the first copied container with a cell holding
                    // this content, then that cell, then the content itself.
                    dbContent = gridEditorViewModel.ContainersToCopy
                        .Where(x => x.Cells.Any(c => c.Contents.Any(con => con.ID == content.ID)))
                        .FirstOrDefault().Cells
                        .FirstOrDefault(x => x.Contents.Any(con => con.ID == content.ID)).Contents
                        .FirstOrDefault(x => x.ID.Equals(content.ID));
                }
                return dbContent;
            },

            updateReferencesAction: async (content, dbContent) =>
            {
                content.ID = Guid.NewGuid().ToString();

                // Only text-image contents carry a file path in their JSON value; other types keep
                // their value unchanged.
                if (content.ContentType.Contains("TextImage"))
                {
                    try
                    {
                        // Both values are parsed. The stored one is needed only to learn the
                        // folder of its image.
                        TextImageConf tic = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
                        TextImageConf dbTic = JsonConvert.DeserializeObject<TextImageConf>(dbContent.Value);

                        // Symbol images and empty paths are left alone; only a real file is
                        // copied.
                        if (!string.IsNullOrEmpty(tic.SourceImagePath) && tic.IsSymbolImage == false)
                        {
                            // A grid of this package was moved to another structure, so the image
                            // is copied into the single set's Media/Images folder. The content is
                            // finished here and the delete below is skipped.
                            if(importToDifferentStructure)
                            {
                                //metto nella directory MEDIA/IMAGES del nuovo structureSet
                                string newpath = System.IO.Path.Combine(deserializedModels.StructureSets[0].DBName, "Media", "Images");
                                string newImagePath = CopyToPath(tic.SourceImagePath, newpath, AppViewModel.Folder);
                                tic.SourceImagePath = newImagePath; //Cambio Source image path filepath
                                content.Value = JsonConvert.SerializeObject(tic);
                                return;
                            }

                            // Copies the image in place under a GUID name. If the stored content's
                            // image lives in another folder, the imported file is deleted and only
                            // the copy is kept. For example, stored "Set_a/Media/Images/i.png" and
                            // imported "Set_b/Media/Images/i.png" become
                            // "Set_b/Media/Images/<guid>.png", and the imported i.png is removed.
                            string newImagePath2 = CopyAndRenameFile(tic.SourceImagePath, AppViewModel.Folder);
                            string directoryOldPath = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(AppViewModel.Folder, dbTic.SourceImagePath));
                            string directoryNewPath = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(AppViewModel.Folder, newImagePath2));
                            if (directoryOldPath != directoryNewPath)
                            {
                                System.IO.File.Delete(ResolveInFolder(AppViewModel.Folder, tic.SourceImagePath));
                            }
                            tic.SourceImagePath = newImagePath2;   //Cambio Source image path filepath
                            content.Value = JsonConvert.SerializeObject(tic);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            },

            canAdd: async (content) =>
            {
                bool exists = false;

                if (isPersist == false)
                    return false;

                if (!string.IsNullOrEmpty(content.Cell_ID))
                {
                    exists = await cellRepository.AnyAsync(x => x.ID == content.Cell_ID);
                }
                return exists;
            },

            insertOrUpdateEntityFunc: (content) => contentsRepository.InsertAsync(content)
        );
        }

        /// <summary>
        /// Imports execution plugins, then their configurations. A plugin's Entity_ID may refer to
        /// a grid or a cell, and both levels above have already repointed it.
        /// </summary>
        private async Task ImportExecutionPluginsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true)
        {
            await ProcessEntitiesAsync(deserializedModels.ExecutionPlugins, deserializedModels, progress,

            getDuplicatedEntityFunc: async (exPlugin) =>
            {
                var dbExecutionPlugin = await executionPluginRepository.GetByIdAsync(exPlugin.ID);
                if (dbExecutionPlugin == null && isPersist == false)
                {
                    var gridEditorViewModel = App.Container.Resolve<Matrix.ViewModels.GridEditorViewModel>();
                    // In-editor fallback: finds the copied cell that holds a plugin with this ID,
                    // then that plugin.
                    dbExecutionPlugin = gridEditorViewModel.ContainersToCopy
                        .Where(x => x.Cells.Any(c => c.ExecutionPlugins.Any(ex => ex.ID == exPlugin.ID)))
                        .FirstOrDefault().Cells
                        .FirstOrDefault(x => x.ExecutionPlugins.Any(ex => ex.ID == exPlugin.ID)).ExecutionPlugins
                        .FirstOrDefault(x => x.ID.Equals(exPlugin.ID));
                }
                return dbExecutionPlugin;
            },

            updateReferencesAction: async (exPlugin, dbExecutionPlugin) =>
            {
                // New ID for the clashing plugin. Its configurations are repointed through
                // ExecutionPlugin_ID.
                exPlugin.ID = Guid.NewGuid().ToString();

                //Configurations
                if (deserializedModels.Configurations != null)
                {
                    foreach (var configuration in deserializedModels.Configurations)
                    {
                        if (configuration.ExecutionPlugin_ID == dbExecutionPlugin.ID)
                        {
                            configuration.ExecutionPlugin_ID = exPlugin.ID;
                        }
                    }
                }
            },

            canAdd: async (exPlugin) =>
            {
                bool exists = false;

                if (isPersist == false)
                    return false;

                if (!string.IsNullOrEmpty(exPlugin.Entity_ID))
                {
                    exists = await gridRepository.AnyAsync(x => x.ID == exPlugin.Entity_ID);
                    if (exists == false) //Potrebbe essere messo su cella
                    {
                        exists = await cellRepository.AnyAsync(x => x.ID == exPlugin.Entity_ID);
                    }
                }
                return exists;
            },

            insertOrUpdateEntityFunc: (exPlugin) => executionPluginRepository.InsertAsync(exPlugin)
        );
            // Configurations follow only after all plugins are processed and inserted.
            await ImportConfigurationsAsync(deserializedModels, progress, isPersist);
        }

        /// <summary>
        /// Imports configurations, the deepest level, which has nothing below it to repoint.
        /// Insertion needs the parent plugin to be stored.
        /// </summary>
        private async Task ImportConfigurationsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float, string)> progress, bool isPersist = true)
        {
            await ProcessEntitiesAsync(deserializedModels.Configurations, deserializedModels, progress,

            getDuplicatedEntityFunc: async (conf) =>
            {
                var dbConfiguration = await configurationRepository.GetByIdAsync(conf.ID);
                if (dbConfiguration == null && isPersist == false)
                {
                    var gridEditorViewModel = App.Container.Resolve<Matrix.ViewModels.GridEditorViewModel>();
                    // In-editor fallback: walks copied containers, cells and plugins to the
                    // configuration with this ID.
                    dbConfiguration = gridEditorViewModel.ContainersToCopy
                        .Where(x => x.Cells.Any(c => c.ExecutionPlugins.Any(ex => ex.Configurations.Any(co => co.ID == conf.ID))))
                        .FirstOrDefault().Cells
                        .FirstOrDefault(x => x.ExecutionPlugins.Any(ex => ex.Configurations.Any(configuration => configuration.ID == conf.ID))).ExecutionPlugins
                        .FirstOrDefault(x => x.Configurations.Any(config => config.ID == conf.ID)).Configurations
                        .FirstOrDefault(x => x.ID.Equals(conf.ID));
                }
                return dbConfiguration;
            },

            updateReferencesAction: async (conf, dbConfiguration) =>
            {
                // Only the ID changes on a clash. Every value that embeds other IDs was already
                // rewritten at the levels above.
                conf.ID = Guid.NewGuid().ToString();
            },

            canAdd: async (conf) =>
            {
                bool exists = false;

                if (isPersist == false)
                    return false;

                if (!string.IsNullOrEmpty(conf.ExecutionPlugin_ID))
                {
                    exists = await executionPluginRepository.AnyAsync(x => x.ID == conf.ExecutionPlugin_ID);
                }
                return exists;
            },

            insertOrUpdateEntityFunc: (conf) => configurationRepository.InsertAsync(conf)
        );
        }
        /// <summary>
        /// Unpacks the archive into the app folder through the platform ISetManager service, then
        /// deletes the archive. It is used for both .umtx and .ssmtx packages.
        /// </summary>
        private void ExtractAndDeleteUmtxFile(string fileFullPath)
        {
            var service = DependencyService.Get<ISetManager>();
            service.ZipExtractToDirectory(fileFullPath, AppViewModel.Folder);
            //Cancello il file inserito dopo l'estrazione
            System.IO.File.Delete(fileFullPath);
        }

        /// <summary>
        /// Opens the write stream through the platform IFolderManager service. The using block
        /// disposes the stream once the whole array is written.
        /// </summary>
        private async Task WriteDataToFileAsync(string fullFilePath, byte[] data)
        {
            System.IO.Stream stream = await DependencyService.Get<IFolderManager>().OpenStreamForWrite(fullFilePath);

            using (stream)
            {
                await stream.WriteAsync(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Copies a file under the app root into another folder with a GUID name and the same
        /// extension, and returns the new relative path. For example, "Set_a/p.jpg" with
        /// newFolderPath "Set_b" becomes "Set_b/&lt;guid&gt;.jpg". An empty input returns empty.
        /// "AutoGridPreview.jpg" is returned unchanged and not copied. Any failure returns empty,
        /// which clears the caller's field.
        /// </summary>
        private string CopyToPath(string filePath, string newFolderPath, string rootFolder)
            //Questo metodo è utilizzato per la copia di un file usato per il previewimage di griglie e set e l'immagine symbol e image
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    return string.Empty;
                }
                if (filePath == "AutoGridPreview.jpg")
                {
                    return filePath;
                }
                string onlyNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filePath);
                string oldPath = System.IO.Path.GetDirectoryName(filePath);
                string newName = Guid.NewGuid().ToString();

                // Replace changes every occurrence of the file name text in the path, including
                // inside folder names.
                string newFilePath = filePath.Replace(onlyNameWithoutExtension, newName);
                newFilePath = newFilePath.Replace(oldPath, newFolderPath);
                // Both ends are resolved against the root and must stay inside it, or
                // ResolveInFolder throws and the copy is abandoned.
                string sourcefile = ResolveInFolder(rootFolder, filePath);
                string destfile = ResolveInFolder(rootFolder, newFilePath);
                System.IO.File.Copy(sourcefile, destfile);
                return newFilePath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Like CopyToPath but keeps the folder. For example, "Set_a/Media/Images/i.png" is copied
        /// to "Set_a/Media/Images/&lt;guid&gt;.png", and the new relative path is returned. An
        /// empty input returns empty, "AutoGridPreview.jpg" is returned unchanged, and any failure
        /// returns empty.
        /// </summary>
        private string CopyAndRenameFile(string oldImagePath, string rootFolder)
        //Questo metodo è utilizzato per la copia di un file usato per il previewimage di griglie e set e l'immagine symbol e image
        {
            try
            {
                if (string.IsNullOrEmpty(oldImagePath))
                {
                    return string.Empty;
                }
                if (oldImagePath == "AutoGridPreview.jpg")
                {
                    return oldImagePath;
                }
                string onlyNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(oldImagePath);
                string newName = Guid.NewGuid().ToString();
                string newFilePath = oldImagePath.Replace(onlyNameWithoutExtension, newName);
                string sourcefile = ResolveInFolder(rootFolder, oldImagePath);
                string destfile = ResolveInFolder(rootFolder, newFilePath);
                System.IO.File.Copy(sourcefile, destfile);
                return newFilePath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns a relative path into a full path under rootFolder and throws
        /// UnauthorizedAccessException when the result leaves the root. For example, root
        /// "/data/app" with "Set_a/p.jpg" gives "/data/app/Set_a/p.jpg", while "../x" throws. An
        /// empty root stands for the current directory.
        /// </summary>
        private static string ResolveInFolder(string rootFolder, string relativePath)
        {
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(rootFolder) ? "." : rootFolder);
            // GetFullPath collapses ".." segments before the check. If relativePath is absolute,
            // Combine returns it as is, and the check still applies.
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, relativePath));
            // The trailing separator stops a sibling such as "/data/app2" from passing as being
            // inside "/data/app".
            string prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + System.IO.Path.DirectorySeparatorChar;
            // Ordinal comparison is case-sensitive, so a path differing from the root only in
            // letter case is rejected.
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("Path is outside of the application folder: " + relativePath);
            }
            return fullPath;
        }
    }
}
