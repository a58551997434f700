/*
 * Upgrades stored data after an app update. MigrateData compares the previously installed version
 * with a series of version thresholds and runs every migration block whose threshold is not below
 * it, in ascending order. The oldest block reads users and structure sets from a legacy SQLite
 * configuration file. It then opens each set's own SQLite file and rebuilds that set's entities
 * through the repositories and an entity import service. Later blocks rewrite rows already in the
 * repositories: content JSON, grid backgrounds, default cell styles, plugin targets and dates,
 * voice settings and symbol image paths. Progress goes out as (fraction, title, detail) tuples,
 * and the method returns one UpdateStatus for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DMonitor;
using Newtonsoft.Json;
using Autofac;
using Xamarin.Forms.Internals;

namespace Matrix.Shared.Services
{
    using Plugin = Matrix.Shared.Models.Plugin;

    /// <summary>
    /// Holds the injected repositories and services that the migration blocks read and write.
    /// MigrateData drives the work and calls the private retrieve and update helpers below.
    /// </summary>
    public class DatabaseMigrationService : IDatabaseMigrationService
    {
        /// <summary>
        /// Shape of one entry in the embedded symbol map JSON. LoadSymbolMap deserializes a list of
        /// these and turns each entry into an (old path, new path) pair.
        /// </summary>
        public class SymbolMapItem
        {
            [JsonProperty("image_path")]
            public string ImagePath { get; set; }

            [JsonProperty("crypt_path")]
            public string CryptPath { get; set; }
        }

        /// <summary>
        /// Used only by the default cell style step, which inserts through its CellStyleRepository
        /// and then calls CompleteAsync.
        /// </summary>
        private readonly IUnitOfWork unitOfWork;
        private readonly IGenericRepository<User> userRepository;
        private readonly IGenericRepository<StructureSet> structureSetRepository;
        private readonly IGenericRepository<Structure> structureRepository;
        private readonly IGenericRepository<Grid> gridRepository;
        private readonly IGenericRepository<CellContainer> cellContainerRepository;
        private readonly IGenericRepository<Cell> cellRepository;
        private readonly IGenericRepository<Plugin> pluginRepository;
        private readonly IGenericRepository<Configuration> configurationRepository;
        private readonly IGenericRepository<Content> contentsRepository;
        private readonly IGenericRepository<ExecutionPlugin> executionPluginRepository;
        private readonly IStyleService cellStyleService;
        private readonly ICellStyleRepository cellStyleRepository;
        private readonly INavigationService navigationService;
        private readonly IExecutionPluginService executionPluginService;
        private System.Resources.ResourceManager resourceManager;

        #region Costruttore 

        /// <summary>
        /// Stores the injected dependencies without calling any of them. The resource manager is
        /// built from the assembly that contains TranslateExtension.
        /// </summary>
        public DatabaseMigrationService(IUnitOfWork unitOfWork, IGenericRepository<User> userRepository, IGenericRepository<StructureSet> structureSetRepository,
            IGenericRepository<Structure> structureRepository, IGenericRepository<Grid> gridRepository,
            IGenericRepository<CellContainer> cellContainerRepository, IGenericRepository<Cell> cellRepository,
            IGenericRepository<Plugin> pluginRepository, IGenericRepository<Configuration> configurationRepository,
            IGenericRepository<Content> contentsRepository, IGenericRepository<ExecutionPlugin> executionPluginRepository, 
            IStyleService cellStyleService, INavigationService navigationService,
            IExecutionPluginService executionPluginService)
        {
            this.unitOfWork = unitOfWork;
            this.userRepository = userRepository;
            this.structureSetRepository = structureSetRepository;
            this.gridRepository = gridRepository;
            this.cellContainerRepository = cellContainerRepository;
            this.cellRepository = cellRepository;
            this.pluginRepository = pluginRepository;
            this.configurationRepository = configurationRepository;
            this.structureRepository = structureRepository;
            this.contentsRepository = contentsRepository;
            this.executionPluginRepository = executionPluginRepository;
            this.cellStyleService = cellStyleService;
            this.navigationService = navigationService;
            this.executionPluginService = executionPluginService;
            resourceManager = new System.Resources.ResourceManager("Matrix.Resources.Resource", typeof(TranslateExtension).GetTypeInfo().Assembly);
        }
 
        #endregion

        /// <summary>
        /// Migrate to new database
        /// </summary>
        public async Task<UpdateStatus> MigrateData(Version oldVersion, IProgress<(float, string, string)> progress = null)
        {
            // Loading is only the value before any block runs. A run that reaches the end of the
            // try leaves as Completed or Failed, and the outer catch also yields Failed.
            UpdateStatus result = UpdateStatus.Loading;
            // Set only by the legacy import block. That block's own catch keeps its exceptions
            // from reaching the outer catch, so later blocks still run while the final result
            // still reports Failed.
            bool configurationStepFailed = false;

            try
            {
                if (oldVersion <= new Version("1.0.130.0"))
                {
                    result = UpdateStatus.Updating;
                    // AppViewModel.Folder is joined by plain concatenation, so it must already end
                    // with a path separator for the file name to land inside that folder.
                    string DBConf_ConnStr = "Data Source=" + AppViewModel.Folder + "DBConfiguration.db";

                    // The import runs on a thread-pool task so the SQLite reads do not block the
                    // caller. Awaiting the task keeps the blocks strictly sequential.
                    await Task.Run(async () =>
                    {
                        using (SQLiteConnection connection = new SQLiteConnection(DBConf_ConnStr))
                        {
                            try
                            {
                                // Users are inserted before any structure set because
                                // migrateStructureDatabase drops a set whose User_ID is not found
                                // in userRepository.
                                connection.Open();
                                var users = retrieveUsers(connection);
                                await userRepository.InsertRangeAsync(users);
                                var structureSets = retrieveStructureSets(connection);
                                for (int index = 0; index < structureSets.Count; index++)
                                {
                                    await migrateStructureDatabase(structureSets[index]);
                                    // The fraction is computed before the current set is counted.
                                    // With four sets the reports are 0, 0.25, 0.5 and 0.75, never
                                    // 1, and with no sets nothing is reported.
                                    progress?.Report(((float)index / structureSets.Count, "Data migration", structureSets[index].Name));
                                }
                                structureSets = null;
                            }
                            catch (Exception ex)
                            {
                                // Any exception here ends the legacy import. Sets migrated before
                                // it stay in place, and the flag turns the final result into
                                // Failed.
                                result = UpdateStatus.Failed;
                                configurationStepFailed = true;
                            }
                        }
                    });
                }

                // Rewrites each content's JSON value through updateContentProperties. Values whose
                // type matches neither branch, or that fail to deserialize, come back unchanged,
                // but every content is still saved.
                if (oldVersion <= new Version("1.1.20.0"))
                {
                    result = UpdateStatus.Updating;

                    var allContents = await contentsRepository.GetAllAsync();

                    await Task.Run(async () =>
                    {
                        var contentCount = allContents.Count();

                        for (int i = 0; i < contentCount; ++i)
                        {
                            var content = allContents.ElementAt(i);

                            var newContentValuePropertiesToMigrate = updateContentProperties(content.ContentType, content.Value);

                            content.Value = newContentValuePropertiesToMigrate;

                            await contentsRepository.UpdateAsync(content.ID, content);

                            // Uses the same fraction scheme as the import, so the last of n items
                            // reports (n-1)/n.
                            var report = ((float)i / allContents.Count(), "Data migration", "Content");
                            progress?.Report(report);
                        }
                    });
                }

                // Removes background images from grids. For each grid with a non-blank image
                // reference, the reference is cleared and a fixed background color is set before
                // the file is removed. Other grids are only counted for progress.
                if (oldVersion <= new Version("1.1.37.0"))
                {
                    result = UpdateStatus.Updating;

                    var allGrids = await gridRepository.GetAllAsync();

                    await Task.Run(async () =>
                    {
                        for (int i = 0; i < allGrids.Count(); ++i)
                        {
                            var grid = allGrids.ElementAt(i);

                            if (!string.IsNullOrWhiteSpace(grid.EntityBackgroundImage))
                            {
                                var filePath = Path.Combine(AppViewModel.Folder, grid.EntityBackgroundImage);

                                grid.EntityBackgroundImage = string.Empty;

                                grid.EntityBackgroundColor = "#FF222735";

                                // The row is saved before the file is deleted. If the update
                                // throws, the exception reaches the outer catch while the image
                                // file is still on disk.
                                await gridRepository.UpdateAsync(grid.ID, grid);

                                // File.Delete is guarded because the stored path may name a file
                                // that no longer exists.
                                if (File.Exists(filePath))
                                    File.Delete(filePath);
                            }

                            var report = ((float)i / allGrids.Count(), "Data migration", "Content");
                            progress?.Report(report);
                        }
                    });
                }

                // Gives each user a default cell style unless the stored styles already include a
                // non-erasable one.
                if (oldVersion <= new Version("1.2.7.0"))
                {
                    result = UpdateStatus.Updating;

                    var allUsers = await userRepository.GetAllAsync();

                    if (allUsers != null)
                    {
                        await Task.Run(async () =>
                        {
                            var usersCount = allUsers.Count();

                            for (int i = 0; i < usersCount; ++i)
                            {
                                var user = allUsers.ElementAt(i);

                                // A null Styles goes straight to generating a default. An empty
                                // string deserializes to null, so the null-conditional Any yields
                                // false and that user also gets a default. Malformed JSON throws
                                // and fails the whole run through the outer catch.
                                if (user.Styles != null)
                                {
                                    var stylesObj = JsonConvert.DeserializeObject<List<CellStyle>>(user.Styles);

                                    var stylesObjLoaded = stylesObj?.Any(element => !element.IsErasable) ?? false;

                                    // Users skipped here send no progress report for their index.
                                    if (stylesObjLoaded)
                                        continue;
                                }

                                var styleDefault = cellStyleService.GenerateDefault(user.ID);

                                // CompleteAsync is called after each user's insert, not once after
                                // the loop.
                                await unitOfWork.CellStyleRepository.InsertAsync(user.ID, styleDefault);
                                await unitOfWork.CompleteAsync();

                                var report = ((float)i / usersCount, "Cell Styles", "Default Cell Style: " + user.Name);
                                progress?.Report(report);
                            }
                        });
                    }
                }

                // Retargets execution plugins whose configuration text contains a fixed marker.
                // Each one is pointed at the first grid that a ToGrid jump plugin on the same cell
                // leads to.
                if (oldVersion <= new Version("1.2.18.0"))
                {
                    result = UpdateStatus.Updating;

                    progress?.Report((0f, "DataMigration", "Plugins"));

                    var allConf = await configurationRepository.GetAllAsync();

                    // The match is a plain substring test on the raw JSON Value, so any
                    // configuration whose text mentions the marker is picked.
                    var executionPluginIds = allConf
                        .Where(conf => conf.Value.Contains("WhatsAppForwardMessage"))
                        .Select(conf => conf.ExecutionPlugin_ID)
                        .ToList();

                    // With no matching configurations, the loop does nothing and only the 0 and 1
                    // reports go out.
                    int totalPlugins = executionPluginIds.Count;
                    int processed = 0;

                    foreach (var executionPluginId in executionPluginIds)
                    {
                        var pluginWhatsapp = await executionPluginRepository.GetByIdAsync(executionPluginId);
                        if (pluginWhatsapp == null)
                            continue;

                        // The matched plugin's Entity_ID is looked up as a cell. Plugins attached
                        // to anything else are skipped by continue and are not counted as
                        // processed.
                        var structureTarget = await cellRepository.GetByIdAsync(pluginWhatsapp.Entity_ID);
                        if (structureTarget == null)
                            continue;

                        // Every execution plugin on that cell is checked for a jump configuration.
                        // The configuration is found in the in-memory allConf list as the first
                        // entry carrying the plugin's ID.
                        var plugins = await executionPluginService.GetListByEntityId(structureTarget.ID);


                        foreach (var plugin in plugins)
                        {
                            var conf = allConf.FirstOrDefault(c => c.ExecutionPlugin_ID == plugin.ID);
                            if (conf == null)
                                continue;

                            if (JsonHelper.TryDeserialize(conf.Value, out JumpConfiguration jumpConf))
                            {
                                // Only a ToGrid jump is used. Other jump types, and configurations
                                // that do not deserialize, let the scan move on to the next plugin
                                // on the cell.
                                if (jumpConf.JumpInfo.JumpType == JumpType.ToGrid)
                                {
                                    // TargetIdsList is read through its Values, so the first
                                    // target in that collection's enumeration order is taken.
                                    var firstTarget = jumpConf.JumpInfo.TargetIdsList.Values.FirstOrDefault();

                                    // An empty first target ends the scan for this cell with no
                                    // change, and later jump plugins are not tried.
                                    if (string.IsNullOrEmpty(firstTarget))
                                        break;

                                    // The matched plugin now points at the grid target instead of
                                    // at the cell.
                                    pluginWhatsapp.Entity_ID = firstTarget;

                                    await executionPluginRepository.UpdateAsync(plugin.ID, pluginWhatsapp);

                                    break;
                                }
                            }
                        }

                        processed++;
                        progress?.Report(((float)processed / totalPlugins, "DataMigration", "Plugins"));
                    }

                    // The closing report reaches 1 even when some IDs were skipped by continue and
                    // never counted.
                    progress?.Report((1f, "DataMigration", "Plugins"));
                }


                // Rewrites each user's stored TTS voice so that its VoiceID matches a voice from
                // the bundled lists, matched by voice name.
                if (oldVersion <= new Version("1.2.48.0"))
                {
                    result = UpdateStatus.Updating;

                    progress?.Report((0f, "DataMigration", "UserSettings"));

                    var users = await userRepository.GetAllAsync();

                    int totalUsers = users.Count();
                    int processed = 0;

                    // The platform text-to-speech implementation comes from Xamarin
                    // DependencyService and loads three embedded JSON voice lists, which are
                    // merged in order. If two lists share a voice name, FirstOrDefault below picks
                    // the entry from the earlier list.
                    var ttsServices = Xamarin.Forms.DependencyService.Get<ITextToSpeech>();
                    var acapelaVoiceslist = ttsServices.LoadJsonVoices("Matrix.UWP.Resources.Voices.AcapelaVoices.json");
                    var cereprocVoiceslist = ttsServices.LoadJsonVoices("Matrix.UWP.Resources.Voices.CereprocVoices.json");
                    var piperVoiceslist = ttsServices.LoadJsonVoices("Matrix.UWP.Resources.Voices.PiperVoices.json");
                    var allvoices = acapelaVoiceslist.Concat(cereprocVoiceslist).Concat(piperVoiceslist).ToList();


                    foreach (var user in users)
                    {
                        // Each user's settings are deserialized and saved again, even when no
                        // voice matched. The stored JSON therefore comes back in the serializer's
                        // own form.
                        var userSettings = JsonConvert.DeserializeObject<UserSettings>(user.UserSettings);

                        // Cerca la voce in base al nome in allvoices
                        var matchedVoice = allvoices.FirstOrDefault(x => x.VoiceName == userSettings.CurrentUserTtsVoice?.VoiceName);

                        // A name match copies only the VoiceID. The else branch runs only without
                        // a match and handles one stored name by assigning a fixed ID and a new
                        // voice name.
                        if (matchedVoice != null)
                        {
                            userSettings.CurrentUserTtsVoice.VoiceID = matchedVoice.VoiceID;
                        }
                        else if (userSettings.CurrentUserTtsVoice?.VoiceName == "Barbarabtob" )
                        {
                            userSettings.CurrentUserTtsVoice.VoiceID = "hqm-ref-Italian-Barbarabtob-22khz";
                            userSettings.CurrentUserTtsVoice.VoiceName = "Barbara";
                        }

                        var serializeuserSettings = JsonConvert.SerializeObject(userSettings);

                        user.UserSettings = serializeuserSettings;

                        await userRepository.UpdateAsync(user.ID, user);

                        processed++;

                        progress?.Report(((float)processed / totalUsers, "DataMigration", "UserSettings"));
                    }

                    progress?.Report((1f, "DataMigration", "UserSettings"));

                }

                // Stamps a fixed creation date onto the jump configuration that sits on the same
                // cell as each text plugin carrying a given marker.
                if (oldVersion <= new Version("1.3.7.6"))
                {
                    result = UpdateStatus.Updating;

                    progress?.Report((0f, "DataMigration", "Plugins"));

                    var allConf = await configurationRepository.GetAllAsync();

                    var executionPluginIds = allConf
                        .Where(conf => conf.Value.Contains("TextPlugin New Document Action Description"))
                        .Select(conf => conf.ExecutionPlugin_ID)
                        .ToList();

                    int totalPlugins = executionPluginIds.Count;
                    int processed = 0;

                    foreach (var executionPluginId in executionPluginIds)
                    {
                        var pluginText = await executionPluginRepository.GetByIdAsync(executionPluginId);
                        if (pluginText == null)
                            continue;

                        var celltarget = await cellRepository.GetByIdAsync(pluginText.Entity_ID);
                        if (celltarget == null)
                            continue;

                        var plugins = await executionPluginService.GetListByEntityId(celltarget.ID);


                        foreach (var plugin in plugins)
                        {
                            var conf = allConf.FirstOrDefault(c => c.ExecutionPlugin_ID == plugin.ID);
                            if (conf == null)
                                continue;

                            // Unlike the earlier plugin block, any configuration that deserializes
                            // as JumpConfiguration is used, whatever its jump type. Only the first
                            // one found per cell is changed.
                            if (JsonHelper.TryDeserialize(conf.Value, out JumpConfiguration jumpConf))
                            {
                                
                                // The same date is written in three places: the configuration
                                // JSON, the configuration row and the execution plugin row. This
                                // keeps the three copies consistent.
                                jumpConf.CreationDate = new DateTime(2013, 11, 7);

                                conf.Value = JsonConvert.SerializeObject(jumpConf);

                                conf.CreationDate = jumpConf.CreationDate;

                                await configurationRepository.UpdateAsync(conf.ID, conf);

                                plugin.CreationDate = jumpConf.CreationDate;
                                await executionPluginRepository.UpdateAsync(plugin.ID, plugin);

                                break;
                            }
                        }

                        // Unlike the earlier plugin block, no closing report at 1 follows this
                        // loop.
                        processed++;
                        progress?.Report(((float)processed / totalPlugins, "DataMigration", "Plugins"));
                    }
                }

                // Remaps symbol images in TextImage contents. The old path is replaced by the path
                // the embedded symbol map lists for it, prefixed with a fixed folder.
                if (oldVersion <= new Version("1.4.0.2"))
                {
                    result = UpdateStatus.Updating;
                    var allContents = await contentsRepository.GetAllAsync();
                    // specificsContents is a deferred LINQ query, so Count and each ElementAt(i)
                    // run the ContentType filter over allContents again.
                    var specificsContents = allContents.Where(c => c.ContentType.Contains("TextImage"));
                    // Inside the task, the symbol map is loaded and keyed by old path, ignoring
                    // case. Two entries whose old paths differ only in case make ToDictionary
                    // throw, which reaches the outer catch and ends the run as Failed.
                    await Task.Run(async () =>
                    {
                        //load in memory the table with old_path and new_path
                        var symbolMapItems = LoadSymbolMap();

                        //create a dictionary to make the IndexOf
                        Dictionary<string, string> dic = symbolMapItems.ToDictionary(
                            x => x.Item1,
                            x => x.Item2,
                            StringComparer.OrdinalIgnoreCase);

                        // The count is fixed before the loop. ReportProgress also uses it,
                        // together with the loop index, for its fraction.
                        var contentCount = specificsContents.Count();
                        for (int i = 0; i < contentCount; ++i)
                        {
                            TextImageConf textImageConfiguration;
                            var content = specificsContents.ElementAt(i);
                            // Contents whose JSON does not parse as TextImageConf, or that are not
                            // symbol images, are left untouched in storage.
                            if (!JsonHelper.TryDeserialize<TextImageConf>(content.Value, out textImageConfiguration))
                            {
                                ReportProgress();
                                continue;
                            }

                            //check if is a symbol image
                            if (!textImageConfiguration.IsSymbolImage)
                            {
                                ReportProgress();
                                continue;
                            }

                            //if the image is from symbolstix, modify the path
                            if (textImageConfiguration.SourceImagePath.Contains("SymbolStix"))
                            {
                                //find the match key into the dictionary
                                var CorrespondingPath = dic.FirstOrDefault(x => textImageConfiguration.SourceImagePath.Contains(x.Key));
                                // The lookup takes the first key, in dictionary order, that occurs
                                // anywhere inside SourceImagePath. string.Contains is ordinal and
                                // case-sensitive here, unlike the dictionary's comparer. With no
                                // match, FirstOrDefault returns a default pair whose Value is
                                // null, and this test catches it.
                                if (string.IsNullOrEmpty(CorrespondingPath.Value))
                                {
                                    //if the correspondingpath is empty, report the progress and goto the next element
                                    ReportProgress();
                                    continue;
                                }

                                // The new path is split on both separator kinds and empty pieces
                                // are dropped, so doubled or leading separators disappear.
                                var arrPathStringCorresponedPath = CorrespondingPath.Value.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

                                // customFolder is never empty here, so the conditional below
                                // always takes its first branch.
                                var customFolder = "SS\\" ;

                                // Example on Windows: a map value of a/b/c.png splits into a, b
                                // and c.png. Path.Combine with the folder then gives SS\a\b\c.png,
                                // and the folder's trailing backslash means no extra separator is
                                // added.
                                var correnspondedPath =
                                    !string.IsNullOrEmpty(customFolder)
                                        ? Path.Combine(new[] { customFolder }.Concat(arrPathStringCorresponedPath).ToArray())
                                        : Path.Combine(arrPathStringCorresponedPath);

                                //the source image path is in format correnspondedPath
                                textImageConfiguration.SourceImagePath = correnspondedPath;
                            }
                            //else ignore its path

                            var newContentValuePropertiesToMigrate = JsonConvert.SerializeObject(textImageConfiguration);

                            // Symbol images whose path lacks the marker reach this point too and
                            // are saved again with their path unchanged.
                            content.Value = newContentValuePropertiesToMigrate;

                            await contentsRepository.UpdateAsync(content.ID, content);

                            // Updated contents report progress on every item. Skipped ones report
                            // through ReportProgress only when i+1 is a multiple of 5, that is at
                            // i = 4, 9, 14 and so on.
                            var contentReport = ( ( (float) i ) / contentCount, "Data migration", "Content");
                            progress?.Report(contentReport);

                            // This local function is declared inside the loop body, so it reads
                            // the current iteration's i along with the shared contentCount and
                            // progress.
                            void ReportProgress()
                            {
                                var report = ( ( (float) i ) / contentCount, "Data migration", "Content");
                                if ((i + 1) % 5 == 0)
                                    progress?.Report(report);
                            }

                        }
                    });
                }


                // Reached only when no block threw past its own handling. Only the legacy import's
                // flag can still turn this result into Failed.
                result = configurationStepFailed ? UpdateStatus.Failed : UpdateStatus.Completed;
            }
            catch (Exception)
            {
                // An exception from any block after the first lands here, and every block after it
                // is skipped. Rows already updated by earlier steps stay updated.
                result = UpdateStatus.Failed;
            }

            return result;
        }

        /// <summary>
        /// Load the table with useful old_path and new_path.
        /// </summary>
        public static List<(string oldpath, string newpath)> LoadSymbolMap()
        {
            // Ottieni il tipo dell'assembly corretto
            Assembly uwpassembly = typeof(App).GetTypeInfo().Assembly;

            // The resource is looked up in the assembly of App. GetManifestResourceStream returns
            // null for an unknown name, which makes the StreamReader constructor throw.
            using (Stream stream = uwpassembly.GetManifestResourceStream("Matrix.Resources.Symbols.symbols_map.json"))
            using (StreamReader reader = new StreamReader(stream))
            {
                var symbolMapItems = JsonConvert.DeserializeObject<List<SymbolMapItem>>(reader.ReadToEnd());

                // Both sides go through NormalizePath, so stored paths use the platform separator;
                // for example a/b.png becomes a\b.png on Windows.
                return symbolMapItems.Select(x => (NormalizePath(x.ImagePath), NormalizePath(x.CryptPath))).ToList();
            }
        }

        /// <summary>
        /// Rebuilds a path from its non-empty segments joined with the platform separator. On
        /// Windows, img//x\y.png becomes img\x\y.png, and a leading separator is dropped, so /a/b
        /// comes back as the relative a\b. Null, empty or whitespace input is returned as it is.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;
            return Path.Combine(path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        #region Utilities

        /// <summary>
        /// Migrate an old database.
        /// </summary>
        /// <param name="structureSet"></param>
        private async Task migrateStructureDatabase(StructureSet structureSet)
        {
            // structureSet.Path is relative to the app folder. Each set has its own SQLite file,
            // which is opened once and read for every entity kind.
            var databasePath = Path.Combine(AppViewModel.Folder, structureSet.Path);
            string DB_ConnStr = "Data Source=" + databasePath;

            using (SQLiteConnection connection = new SQLiteConnection(DB_ConnStr))
            {
                try
                {
                    connection.Open();
                    // Structures are read before any ID change, so their ParentStructureSetId and
                    // ParentUserId carry the set's original ID and user.
                    var structuresToAdd = retrieveStructures(connection, structureSet.User_ID, structureSet.ID);
                    var configurationsToAdd = retrieveConfigurations(connection);
                    var contentsToAdd = retrieveContents(connection);

                    // The duplicate check must run before the insert below; once the set is
                    // inserted, its ID would always be found.
                    StructureSet duplicatedStructureSet = await structureSetRepository.GetByIdAsync(structureSet.ID);



                    // On an ID clash, the set gets a new GUID. retrieveStructures tagged every
                    // structure with the original ID, so all of them are repointed. Every
                    // configuration Value that contains the old ID as text has it replaced by the
                    // new one.
                    if (duplicatedStructureSet != null)
                    {
                        //migrate the new Structure
                        structureSet.ID = Guid.NewGuid().ToString();

                        structuresToAdd.Where(s => s.ParentStructureSetId == duplicatedStructureSet.ID)
                            .ForEach(s =>
                            {
                                s.ParentUserId = structureSet.User_ID;
                                s.ParentStructureSetId = structureSet.ID;
                            });

                        configurationsToAdd.ForEach(conf =>
                        {
                            if (conf.Value.Contains(duplicatedStructureSet.ID))
                            {
                                conf.Value = conf.Value.Replace(duplicatedStructureSet.ID, structureSet.ID);
                            }
                        });
                    }

                    // A set with an empty User_ID, or with a user not found in the repository, is
                    // dropped. Nothing of it is inserted, and the method returns before reading
                    // grids.
                    bool userExists = false;
                    if (!string.IsNullOrEmpty(structureSet.User_ID))
                        userExists = await userRepository.AnyAsync(x => x.ID == structureSet.User_ID);
                    if (!userExists)
                        return;

                    //Add the structureSet
                    await structureSetRepository.InsertAsync(structureSet);

                    var grids = retrieveGrids(connection);
                    var cellContainers = retrieveCellContainers(connection);
                    var cells = retrieveCells(connection);
                    var executionPlugins = retrieveExecutionPlugins(connection);
                    // The import service is resolved from the Autofac container at call time
                    // rather than injected.
                    var entityImportService = App.Container.Resolve<Matrix.Shared.Interfaces.Services.IEntityImportService>();
                    var inMemoryEntitiesContainer = new InMemoryEntitiesContainer()
                    {
                        Structures = structuresToAdd,
                        Grids = grids,
                        CellContainers = cellContainers,
                        Cells = cells,
                        Contents = contentsToAdd,
                        ExecutionPlugins = executionPlugins,
                        Configurations = configurationsToAdd,
                    };

                    // Hands every entity list to the import service in a single
                    // InMemoryEntitiesContainer. How the entities are linked and stored is decided
                    // by ImportStructuresAsync.
                    await entityImportService.ImportStructuresAsync(inMemoryEntitiesContainer, null, true);

                    // A plugin is inserted only when no plugin with the same ID exists, so sets
                    // that share plugin definitions add each one only once.
                    List<Plugin> plugins = retrievePlugins(connection);
                    foreach (var x in plugins)
                    {
                        var existsPlugin = await pluginRepository.AnyAsync(y => y.ID.Equals(x.ID));
                        if (!existsPlugin)
                            await pluginRepository.InsertAsync(x);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads every row of the legacy Users table into User objects. A row whose read or
        /// conversion throws is skipped, so the list can be shorter than the table.
        /// </summary>
        private List<User> retrieveUsers(SQLiteConnection connection)
        {
            List<User> result = new List<User>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, PreviewImage, ProfilePathID, UserSettings, IsFavoriteUser, StartingSetID
                FROM 'Users'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        // The indexer yields DBNull.Value, not null, for a NULL column, so the ??
                        // never applies. DBNull's ToString gives an empty string, and that becomes
                        // StartingSetID.
                        object startingSetID = reader[6] ?? "";

                        var user = new User()
                        {
                            ID = reader.GetString(0),
                            Name = reader.GetString(1),
                            PreviewImage = reader.GetString(2),
                            UserSettings = reader.GetString(4),
                            IsFavoriteUser = reader.GetBoolean(5),
                            StartingSetID = startingSetID.ToString()
                        };

                        result.Add(user);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the legacy StructureSets table. A row that throws while any of its seven columns
        /// is read is left out, and that set is never migrated.
        /// </summary>
        private List<StructureSet> retrieveStructureSets(SQLiteConnection connection)
        {
            List<StructureSet> result = new List<StructureSet>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, User_ID, Path, DBName, PreviewImage, IsStartingStructure
                FROM 'StructureSets'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader.GetString(1);
                        var User_ID = reader.GetString(2);
                        var Path = reader.GetString(3);
                        var DBName = reader.GetString(4);
                        var PreviewImage = reader.GetString(5);
                        var IsStartingStructure = reader.GetBoolean(6);

                        var structureSet = new StructureSet()
                        {
                            ID = ID,
                            Name = Name,
                            User_ID = User_ID,
                            Path = Path,
                            DBName = DBName,
                            PreviewImage = PreviewImage,
                            IsStartingStructure = IsStartingStructure
                        };

                        result.Add(structureSet);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads rows of the shared Entity table whose Discriminator is Structure. Owner user and
        /// set IDs are not selected; the caller passes them, and every structure gets the same
        /// pair.
        /// </summary>
        private List<Structure> retrieveStructures(SQLiteConnection connection, string userID, string structureSetID)
        {
            List<Structure> result = new List<Structure>();

            SQLiteCommand cmd = connection.CreateCommand();

            string query = $"SELECT ID, Name, StartingGridID, ControllerScanMode, ControllerSelectionType, PreviewImage, CreationDate, H, W, Y, X FROM 'Entity' WHERE Discriminator = 'Structure'";

            cmd.CommandText = query;

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        // Name is read through the indexer, so a NULL name becomes an empty string
                        // via DBNull's ToString. A throw from any typed getter below drops the
                        // row.
                        var Name = reader[1] ?? "";
                        var StartingGridID = reader[2];
                        var ControllerScanMode = reader.GetInt32(3);
                        var ControllerSelectionType = reader.GetInt32(4);
                        var PreviewImage = reader.GetString(5);
                        var CreationDate = reader.GetDateTime(6);
                        var H = reader.GetDouble(7);
                        var W = reader.GetDouble(8);
                        var Y = reader.GetDouble(9);
                        var X = reader.GetDouble(10);

                        // ControllerScanMode and ControllerSelectionType are cast straight from
                        // the stored integers, so those numbers must line up with the enum
                        // members.
                        var structure = new Structure()
                        {
                            ID = ID,
                            Name = Name.ToString(),
                            ControllerScanMode = (Structure.ScanMode)ControllerScanMode,
                            ControllerSelectionType = (Structure.SelectionType)ControllerSelectionType,
                            PreviewImage = PreviewImage,
                            CreationDate = CreationDate,
                            ParentUserId = userID,
                            ParentStructureSetId = structureSetID,
                            H = H,
                            W = W,
                            Y = Y,
                            X = X
                        };

                        result.Add(structure);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads Grid rows from the Entity table. CreationDate is stored as text and parsed with
        /// DateTime.Parse under the current culture.
        /// </summary>
        private List<Grid> retrieveGrids(SQLiteConnection connection)
        {
            List<Grid> result = new List<Grid>();

            SQLiteCommand cmd = connection.CreateCommand();
            cmd.CommandText = @"
                SELECT ID, Name, Structure_ID, CreationDate, PreviewImage, EntityBackgroundColor, EntityBackgroundImage, Rows, Columns, GridType, GridPosition, GridZoomFactor, GridZoomPercentage, IsStartingGrid, SpacingType
                FROM 'Entity'
                WHERE Discriminator = 'Grid'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader.GetString(1);
                        var Structure_ID = reader.GetString(2);
                        var CreationDate = reader.GetString(3);
                        // PreviewImage and the two background columns use the indexer, so a NULL
                        // becomes an empty string when ToString is called below.
                        var PreviewImage = reader[4] ?? "";
                        var EntityBackgroundColor = reader[5] ?? "";
                        var EntityBackgroundImage = reader[6] ?? "";
                        var Rows = reader.GetInt32(7);
                        var Columns = reader.GetInt32(8);
                        var GridType = reader.GetInt32(9);
                        // A NULL GridPosition falls back to TopLeft. Otherwise Convert.ToInt32
                        // turns the stored integer, which SQLite returns as a 64-bit value, into
                        // the enum.
                        var GridPosition = reader[10];
                        if (GridPosition.Equals(DBNull.Value))
                            GridPosition = (int)Shared.Enums.GridPosition.TopLeft;
                        var GridZoomFactor = (double)reader.GetDouble(11);
                        var GridZoomPercentage = reader.GetString(12);
                        var IsStartingGrid = reader.GetBoolean(13);
                        var SpacingType = reader.GetString(14);

                        var grid = new Grid()
                        {
                            ID = ID,
                            Name = Name,
                            Structure_ID = Structure_ID,
                            CreationDate = DateTime.Parse(CreationDate),
                            PreviewImage = PreviewImage.ToString(),
                            EntityBackgroundColor = EntityBackgroundColor.ToString(),
                            EntityBackgroundImage = EntityBackgroundImage.ToString(),
                            Rows = Rows,
                            Columns = Columns,
                            GridType = (Shared.Enums.GridType)GridType,
                            GridPosition = (Shared.Enums.GridPosition)Convert.ToInt32(GridPosition),
                            GridZoomFactor = GridZoomFactor,
                            GridZoomPercentage = GridZoomPercentage,
                            IsStartingGrid = IsStartingGrid,
                            SpacingType = SpacingType,
                        };

                        result.Add(grid);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads CellContainer rows. DBNull's ToString is empty, so the test below skips containers
        /// with either a NULL or an empty Grid_ID.
        /// </summary>
        private List<CellContainer> retrieveCellContainers(SQLiteConnection connection)
        {
            List<CellContainer> result = new List<CellContainer>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, Grid_ID, EntityBackgroundColor, EntityBackgroundImage, CanScan, IsSpecial, TypeOfCommand, GridPositionIndex, ColumnSpan, RowSpan, Column, Row, Style_ID
                FROM 'Entity'
                WHERE Discriminator = 'CellContainer'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader[1] ?? "";
                        var Grid_ID = reader[2] ?? "";
                        if (Grid_ID.Equals(DBNull.Value) || Grid_ID.ToString() == "")
                            continue;
                        var EntityBackgroundColor = reader[3] ?? "";
                        var EntityBackgroundImage = reader[4] ?? "";
                        var CanScan = reader.GetBoolean(5);
                        var IsSpecial = reader.GetBoolean(6);
                        // TypeOfCommand is read as a 16-bit value and then cast to the enum.
                        var TypeOfCommand = reader.GetInt16(7);
                        var GridPositionIndex = reader.GetInt32(8);
                        var ColumnSpan = reader.GetInt32(9);
                        var RowSpan = reader.GetInt32(10);
                        var Column = reader.GetInt32(11);
                        var Row = reader.GetInt32(12);

                        var cell = new CellContainer()
                        {
                            ID = ID,
                            Name = Name.ToString(),
                            Grid_ID = Grid_ID.ToString(),
                            EntityBackgroundColor = EntityBackgroundColor.ToString(),
                            EntityBackgroundImage = EntityBackgroundImage.ToString(),
                            CanScan = CanScan,
                            IsSpecial = IsSpecial,
                            TypeOfCommand = (CellContainer.TypeOfCommandToExecute)TypeOfCommand,
                            GridPositionIndex = GridPositionIndex,
                            ColumnSpan = ColumnSpan,
                            RowSpan = RowSpan,
                            Column = Column,
                            Row = Row,


                        };

                        result.Add(cell);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads Cell rows. CellContainer_ID comes from GetString, so the empty-string test is what
        /// skips a cell without a container. PluginTags is selected at ordinals 3 and 5, and the
        /// value from ordinal 5 is the one stored on the cell.
        /// </summary>
        private List<Cell> retrieveCells(SQLiteConnection connection)
        {
            List<Cell> result = new List<Cell>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, CellContainer_ID, PluginTags, CreationDate, PluginTags, ZIndex
                FROM 'Entity'
                WHERE Discriminator = 'Cell'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader.GetString(1);
                        var CellContainer_ID = reader.GetString(2);
                        if (CellContainer_ID.Equals(DBNull.Value) || CellContainer_ID.ToString() == "")
                            continue;
                        var PluginTags = reader.GetString(3);
                        var CreationDate = reader.GetString(4);
                        var AccessibilityText = reader.GetString(5);
                        var ZIndex = reader.GetInt32(6);

                        var cell = new Cell()
                        {
                            ID = ID,
                            Name = Name,
                            CellContainer_ID = CellContainer_ID.ToString(),
                            CreationDate = DateTime.Parse(CreationDate),
                            PluginTags = AccessibilityText,
                            ZIndex = ZIndex
                        };

                        result.Add(cell);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads ExecutionPlugin rows. An empty or NULL Entity_ID is stored as null rather than as
        /// an empty string.
        /// </summary>
        private List<ExecutionPlugin> retrieveExecutionPlugins(SQLiteConnection connection)
        {
            List<ExecutionPlugin> result = new List<ExecutionPlugin>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, Plugin_ID, Entity_ID, ExecutionPlugin_GridID, CreationDate, ExecutionPlugin_CellID
                FROM 'Entity'
                WHERE Discriminator = 'ExecutionPlugin'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader.GetString(1);
                        var Plugin_ID = reader.GetString(2);
                        var Entity_ID = reader[3] ?? "";
                        var CreationDate = reader.GetString(5);

                        var executionPluginSet = new ExecutionPlugin()
                        {
                            ID = ID,
                            Name = Name,
                            Plugin_ID = Plugin_ID,
                            Entity_ID = String.IsNullOrEmpty(Entity_ID.ToString()) ? null : Entity_ID.ToString(),
                            CreationDate = DateTime.Parse(CreationDate),

                        };

                        result.Add(executionPluginSet);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads Plugin rows as they are. The caller filters out plugins that already exist in the
        /// new store.
        /// </summary>
        private List<Plugin> retrievePlugins(SQLiteConnection connection)
        {
            List<Plugin> result = new List<Plugin>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Name, ConfigurationType
                FROM 'Entity'
                WHERE Discriminator = 'Plugin'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Name = reader.GetString(1);
                        var ConfigurationType = reader.GetString(2);

                        var plugin = new Plugin()
                        {
                            ID = ID,
                            Name = Name,
                            ConfigurationType = ConfigurationType,
                        };

                        result.Add(plugin);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads Configuration rows. A NULL ExecutionPlugin_ID or Value becomes an empty string,
        /// and Name is set empty because it is not selected.
        /// </summary>
        private List<Configuration> retrieveConfigurations(SQLiteConnection connection)
        {
            List<Configuration> result = new List<Configuration>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, ExecutionPlugin_ID, Value, PluginID
                FROM 'Entity'
                WHERE Discriminator = 'Configuration'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var ExecutionPlugin_ID = reader[1] ?? "";
                        var Value = reader[2] ?? "";
                        var PluginID = reader[3];

                        var configuration = new Configuration()
                        {
                            ID = ID,
                            Name = "",
                            ExecutionPlugin_ID = ExecutionPlugin_ID.ToString(),
                            Value = Value.ToString(),
                        };

                        result.Add(configuration);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads Content rows with typed getters. ContentType1 maps to ContentType and
        /// Content_Value to Value, and the CreationDate text goes through DateTime.Parse.
        /// </summary>
        private List<Content> retrieveContents(SQLiteConnection connection)
        {
            List<Content> result = new List<Content>();

            SQLiteCommand cmd = connection.CreateCommand();

            cmd.CommandText = @"
                SELECT ID, Cell_ID, ContentType1, CreationDate, Name, Content_Value
                FROM 'Entity'
                WHERE Discriminator = 'Content'
            ";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        var ID = reader.GetString(0);
                        var Cell_ID = reader.GetString(1);
                        var ContentType1 = reader.GetString(2);
                        var CreationDate = reader.GetString(3);
                        var Name = reader.GetString(4);
                        var Content_Value = reader.GetString(5);

                        var content = new Content()
                        {
                            ID = ID,
                            Cell_ID = Cell_ID,
                            ContentType = ContentType1,
                            CreationDate = DateTime.Parse(CreationDate),
                            Name = Name,
                            Value = Content_Value
                        };

                        result.Add(content);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches on substrings of the content type. TextImage is tested first, so a type
        /// containing both names gets only the TextImage update. Any other type returns the value
        /// unchanged.
        /// </summary>
        private string updateContentProperties(string contentType, string contentValue)
        {
            if (contentType.Contains("TextImage"))
            {
                contentValue = updateContentTextImageProperties(contentValue);
            }

            else if (contentType.Contains("DMonitor"))
            {
                contentValue = updateContentDMonitorProperties(contentValue);
            }

            return contentValue;
        }

        /// <summary>
        /// Folds the older text fields into the current ones, then enlarges the text.
        /// ContentTextColor replaces TextColor when it is non-blank and different, and
        /// TextSizePercentage replaces TextSize when it is above -1. Both older fields are then
        /// reset, to empty and to -1.
        /// </summary>
        private string updateContentTextImageProperties(string contentValue)
        {
            try
            {
                TextImageConf textImageConfiguration = JsonConvert.DeserializeObject<TextImageConf>(contentValue);

                if (!string.IsNullOrWhiteSpace(textImageConfiguration.ContentTextColor)
                    && textImageConfiguration.ContentTextColor != textImageConfiguration.TextColor
                    )
                {
                    textImageConfiguration.TextColor = textImageConfiguration.ContentTextColor;

                }

                if (textImageConfiguration.TextSizePercentage > -1
                    && textImageConfiguration.TextSizePercentage != textImageConfiguration.TextSize)
                {
                    textImageConfiguration.TextSize = textImageConfiguration.TextSizePercentage;
                }

                if (textImageConfiguration.ContentTextColor != "")
                {
                    textImageConfiguration.ContentTextColor = "";
                }

                if (textImageConfiguration.TextSizePercentage != -1)
                {
                    textImageConfiguration.TextSizePercentage = -1;
                }

                // Applichiamo il moltiplicatore
                double newSize = textImageConfiguration.TextSize * 1.25;

                // Assicuriamoci che non superi il limite di 100
                double cappedSize = newSize > 100 ? 100 : newSize;

                // Worked example: a TextSizePercentage of 40 sets TextSize to 40, which becomes
                // 50. A TextSize of 90 would give 112.5 and is capped to 100. Running this method
                // again on its own output multiplies by 1.25 again.
                textImageConfiguration.TextSize = cappedSize;

                contentValue = JsonConvert.SerializeObject(textImageConfiguration);


            }
            catch (Exception ex)
            {

            }


            // contentValue is reassigned only after serialization succeeds. Any exception,
            // including one caused by a null deserialization result, returns the input unchanged.
            return contentValue;
        }

        /// <summary>
        /// Sets IsBlocked on every DMonitor configuration that deserializes. On any exception, the
        /// original JSON string is returned.
        /// </summary>
        private string updateContentDMonitorProperties(string contentValue)
        {
            try
            {
                DMonitorConfiguration dMonitorConfiguration = JsonConvert.DeserializeObject<DMonitorConfiguration>(contentValue);
                dMonitorConfiguration.IsBlocked = true;
                contentValue = JsonConvert.SerializeObject(dMonitorConfiguration);
            }
            catch (Exception ex)
            {

            }

            return contentValue;
        }

        #endregion
    }
}
