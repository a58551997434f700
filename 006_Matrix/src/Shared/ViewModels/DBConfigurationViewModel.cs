/*
 * Manages the current user's structure sets: loading them from the repository, creating, deleting,
 * searching, and importing or exporting them as archives. Load and SearchByName fill Items
 * filtered by the current user's ID, while Add and StructureSetImport add rows through the base
 * class. Add and StructureSetImport also tie each set to database folders, and Add creates a
 * companion Structure. OnCurrentChange pushes the selected set into the shared UserDB
 * configuration view model, reloads the app-wide StructureViewModel and reinitializes plugins.
 * Archive work goes to the ISetManager obtained from DependencyService, and results are shown as
 * alerts queued on the main thread.
 */
using Autofac;
using Matrix;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels {

    public partial class DBConfigurationViewModel : ViewModelBase<StructureSet> {
        /// <summary>
        /// Identity DataKey Class for struct
        /// </summary>
        public class IDdata {
            /// <summary>
            /// After an import, newID is read from Current, oldID comes from the matching JSON
            /// entry (or equals newID for a fresh import), and name is the imported structure name.
            /// </summary>
            public string newID;
            public string oldID;
            public string name;
        }

        /// <summary>
        /// The repository.
        /// </summary>
        private IGenericRepository<Structure> structureRepository;

        #region ICommand

        /// <summary>
        /// The setter returns early when the same instance is assigned, so no notification fires,
        /// and it passes the previous command object to OnPropertyChanged.
        /// </summary>
        private Command _setStartingStructureCommand;
        public Command SetStartingStructureCommand {
            get {
                return _setStartingStructureCommand;
            }
            set {
                if (_setStartingStructureCommand == value)
                    return;
                var old = _setStartingStructureCommand;
                _setStartingStructureCommand = value;
                OnPropertyChanged(old);
            }
        }

        private Command _searchCommand;
        public Command SearchCommand {
            get {
                return _searchCommand;
            }
            set {
                if (_searchCommand == value)
                    return;
                var old = _searchCommand;
                _searchCommand = value;
                OnPropertyChanged(old);
            }
        }

        private Command _openPlayerCommand;
        public Command OpenPlayerCommand {
            get {
                return _openPlayerCommand;
            }
            set {
                if (_openPlayerCommand == value)
                    return;
                var old = _openPlayerCommand;
                _openPlayerCommand = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification; they are assigned in
        /// InitStaticCommands.
        /// </summary>
        public Command ImportCommand { get; set; }
        public Command ExportCommand { get; set; }

        #endregion

        public DBConfigurationViewModel() : base() {
            // The Structure repository is resolved from the Autofac container, which must already
            // be built.
            structureRepository = App.Container.Resolve<IGenericRepository<Structure>>();
        }

        /// <summary>
        /// Consructor with query parameter
        /// </summary>
        /// <param name="query"></param>
        /// <param name="Includes"></param>
        public DBConfigurationViewModel(Expression<Func<StructureSet, bool>> query = null, Includes<StructureSet> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) {
            // Query, includes and NoSetCurrent go unchanged to the base class; only the repository
            // resolution is added here.
            structureRepository = App.Container.Resolve<IGenericRepository<Structure>>();
        }

        /// <summary>
        /// Init ICommand
        /// </summary>
        public override void InitStaticCommands() {
            base.InitStaticCommands();

            // Base
            SetStartingStructureCommand = null;
            // The command parameter is cast to EntityBase, so binding any other type throws an
            // InvalidCastException when the command runs.
            SetStartingStructureCommand = new Command((item) => SetStartingStructure((EntityBase)item));
            SearchCommand = new Command((text) => SearchByName((string)text));
            OpenPlayerCommand = new Command(n => OpenPlayer());
            // MTX
            ExportCommand = new Command(async (n) => await StructureSetExport(this.Current.DBName, this.Current.Name, false));
            // The parameter is the archive path; a null parameter takes the fresh-import branch of
            // StructureSetImport.
            ImportCommand = new Command(async (n) => await StructureSetImport((string)n));
        }

        private void OpenPlayer() {
        }

        /// <summary>
        /// The argument is only null-checked; Current, not the argument, becomes the starting
        /// structure.
        /// </summary>
        private void SetStartingStructure(EntityBase entityPlugin) {
            if (entityPlugin != null && this.Current != null) {
                // Clearing every flagged item first leaves at most one set marked when Current is
                // among Items.
                this.Items.Where(a => a.IsStartingStructure).ToList().ForEach(set => { set.IsStartingStructure = false; });
                this.Current.IsStartingStructure = true;
            }
        }

        /// <summary>
        /// Add new
        /// </summary>
        /// <returns></returns>
        public override StructureSet Add(object item = null) {
            // One generated name is reused for Name, DBName, the folder request and the database
            // path, while ID comes from a separate GenerateId call.
            string newDBname = $"Set_{GenerateId().ToString()}";
            ExtensionCommand.Call(Commands.DBFolderCreator, newDBname);
            // The path is relative and uses backslashes, e.g. name Set_7 gives
            // Set_7\Database\Set_7.db.
            var itm = base.Add(new StructureSet {
                Name = newDBname,
                DBName = newDBname,
                Path = $"{newDBname}\\Database\\{newDBname}.db",
                UserCreator = AppViewModel.App.UserDB.Current.Username,
                User_ID = AppViewModel.App.UserDB.Current.ID,
                PreviewImage = "AutoStructurePreview.png",
                ID = GenerateId()
        });

            //create a new SS here too
            Structure s = new Structure() {
                Name = itm.Name, ID = GenerateId(), CreationDate = DateTime.UtcNow, ParentUserId = AppViewModel.App.UserDB.Current.ID, ParentStructureSetId = itm.ID
            };

            // The new structure is added to the shared StructureViewModel, and the returned
            // structure's Name is then overwritten with this.Current's Name.
            AppViewModel.App.StructureViewModel.Add(s).Name = this.Current.Name;
            return itm;
        }

        /// <summary>
        /// OnCurrentChange event handler
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public override void OnCurrentChange(StructureSet oldValue, StructureSet newValue) {
            // This block tests Current, not newValue, so it is skipped while the current set has a
            // blank DBName.
            if (Current != null
                && !string.IsNullOrWhiteSpace(Current.DBName)
                && AppViewModel.App != null) {

                if (newValue != null
                        && AppViewModel.App != null
                        && AppViewModel.App.UserDB != null
                        && AppViewModel.App.UserDB.VMDBConfiguration != null)
                    AppViewModel.App.UserDB.VMDBConfiguration.Current = newValue;

                // The first time, a StructureViewModel with an always-true query is created; later
                // calls only reset its NoSetCurrent flag before reloading.
                if (AppViewModel.App.StructureViewModel == null) {
                    AppViewModel.App.StructureViewModel = new StructureViewModel(x => true, null, false);
                }
                else
                    AppViewModel.App.StructureViewModel.NoSetCurrent = false;

                AppViewModel.App.StructureViewModel.Load();
                // The default structure is numbered from the loaded count, e.g. 3 items give
                // "Struttura 4"; if Items is null the nullable sum is null and the name becomes
                // "Struttura ".
                AppViewModel.App.StructureViewModel.Default = new Matrix.Shared.Models.Structure { Name = $"Struttura {AppViewModel.App.StructureViewModel.Items?.Count + 1}", PreviewImage = "AutoStructurePreview.png" };
            }

            if (newValue != null
                && AppViewModel.App != null) {
                // Plugin initialization depends only on newValue being non-null, independent of
                // the DBName check above.
                AppViewModel.App.InitPluginViewModel();
            }

            // The same numbering is applied to this view model's own Default before the base
            // handler runs.
            Default.Name = $"Struttura {Items?.Count + 1}";
            base.OnCurrentChange(oldValue, newValue);
        }

        #region ICommand methods

        /// <summary>
        /// Delete Item
        /// </summary>
        /// <param name="item"></param>
        public override async void DeleteItem(object item = null) {
            // With no item, Current's ID is used, so a null item with a null Current throws here.
            string idStructureSet = (item != null) ? ((StructureSet)item).ID : this.Current.ID;

            // The repository delete is awaited before the base removal. Because the method is
            // async void, callers cannot await it and exceptions are not returned to them.
            await App.Container.Resolve<IGenericRepository<StructureSet>>().DeleteAsync(idStructureSet);
            base.DeleteItem(item);
        }

        /// <summary>
        /// Walks the tree depth-first and deletes only files, ignoring each failure; the
        /// directories themselves are left in place.
        /// </summary>
        void RecursiveDelete(string directoryPath) {
            foreach (var file in Directory.GetFiles(directoryPath)) {
                try { File.Delete(file); } catch (Exception) { }
            }

            foreach (var directory in Directory.GetDirectories(directoryPath)) {
                try { RecursiveDelete(directory); } catch (Exception) { }
            }
            
        }

        /// <summary>
        /// Load Items from row data
        /// </summary>
        /// <param name="item"></param>
        public override async void Load(object item = null, Action<object> OnCompleted = null) {
            // Items is replaced with an empty source before the query, so the list stays empty
            // when no set matches. OnCompleted is never invoked.
            Items = new TableSource<StructureSet>();
            string currentUserID = AppViewModel.App.UserDB.Current.ID;
            // Only sets whose User_ID equals the current user's ID are loaded, so UserDB.Current
            // must be set.
            var setList = await App.Container.Resolve<IGenericRepository<StructureSet>>().SearchAsync(s => s.User_ID.Equals(currentUserID));
            if (setList != null && setList.Count() > 0) {
                Items = new TableSource<StructureSet>(setList);
                Default.Name = $"Struttura {Items?.Count + 1}";
            };
        }

        /// <summary>
        /// Handler that define the behavior when item property change
        /// </summary>
        /// <param name="entity">type of the property</param>
        /// <param name="propertyName">property name</param>
        public override void OnItemPropertyChange(StructureSet entity, string propertyName) {
            base.OnItemPropertyChange(entity, propertyName);
            // A change of starting structure is saved immediately; other property changes are not
            // saved here.
            if (propertyName == "StartingStructureID")
                this.Save();
            // Renaming a set copies the name onto the first loaded structure, matching the
            // structure that Add creates with the set's name.
            if(propertyName=="Name" && AppViewModel.App.StructureViewModel!=null && AppViewModel.App.StructureViewModel.Items!=null) {
                var firstStructure = AppViewModel.App.StructureViewModel.Items.FirstOrDefault();
                if (firstStructure != null)
                    firstStructure.Name = entity.Name;
            }
        }

        /// <summary>
        /// Search items by name
        /// </summary>
        /// <param name="text"></param>
        public void SearchByName(string text) {
            // Matching is a case-insensitive substring test limited to the current user, e.g.
            // "set" matches "Set_7".
            if (!String.IsNullOrWhiteSpace(text)) {
                Search(x => x.Name.ToLowerInvariant().Contains(text.ToLowerInvariant()) && x.User_ID.Equals(AppViewModel.App.UserDB.Current.ID));
            }
            else {
                // Blank or null text restores the view model's original Query.
                Search(this.Query);
            }
        }

        public async Task StructureSetExport(string dbName, string structureName, bool saveInLocalState = false) {
            // Trim('.') removes leading and trailing dots only, e.g. ".db1." becomes "db1".
            string dbname = dbName.Trim('.');
            bool result = await DependencyService.Get<ISetManager>().StructureSetZipInMtx(dbname, structureName, saveInLocalState);
            // When saving to local state, no popup is closed, no alert is shown and the result is
            // ignored.
            if (!saveInLocalState) {
                if (result) {
                    var navigationPage = new NavigationInfo() { Command = Commands.PopupNavigationPop };
                    // The popup is closed in both outcomes before the alert is queued on the main
                    // thread.
                    PopupNavigationCommand.Execute(navigationPage);
                    Device.BeginInvokeOnMainThread(() => {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exported", $"StructureSetExport of {structureName} complete", "Ok");
                    });
                }
                else {
                    var navigationPage = new NavigationInfo() { Command = Commands.PopupNavigationPop };
                    PopupNavigationCommand.Execute(navigationPage);
                    Device.BeginInvokeOnMainThread(() => {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", $"Error during export", "Ok");
                    });
                }
            }
        }


        /// <summary>
        /// Import and unzip StructureSet from mtx
        /// </summary>
        /// <param name="filenamePath"></param>
        /// <returns>The old and new identifiers of the imported set, or null if the import failed</returns>
        public async Task<IDdata> StructureSetImport(string filenamePath = null) {
            IDdata IDdata = new IDdata();
            var structureDBData = await DependencyService.Get<ISetManager>().StructureSetUnzipFromMtx(filenamePath);
            // An empty or null OriginalDBSetName from the unzip is treated as failure and goes to
            // the final else branch.
            if (!String.IsNullOrEmpty(structureDBData.OriginalDBSetName)) {
                try {
                    //set import properties for db set
                    string newDBSetName = structureDBData.NewDBSetName;

                    if (filenamePath != null) {
                        //get things from json
                        var configFiles = Directory.GetFiles(AppViewModel.Folder, "*.json");
                        List<StructureSet> structureRows = new List<StructureSet>();
                        var structureSet = JsonConvert.DeserializeObject<List<StructureSet>>(File.ReadAllText(configFiles.FirstOrDefault()))
                                                .Where(x => x.DBName == structureDBData.OriginalDBSetName).FirstOrDefault();

                        // No ID is assigned on this row; newID below is read from Current after
                        // base.Add.
                        StructureSet row = new StructureSet() {
                            DBName = newDBSetName,
                            Name = structureDBData.NewStructureName,
                            Path = $"{newDBSetName}\\Database\\{newDBSetName}.db",
                            UserCreator = AppViewModel.App.UserDB.Current.Username,
                            User_ID = AppViewModel.App.UserDB.Current.ID,
                            PreviewImage = "AutoStructurePreview.png"
                        };

                        base.Add(row);

                        IDdata j = new IDdata();
                        // The old ID comes from the JSON entry, so a missing match throws here
                        // after the row has already been added.
                        j.oldID = structureSet.ID;
                        j.newID = this.Current.ID;
                        j.name = structureDBData.NewStructureName;

                        // The new row is saved before its ID mapping is returned.
                        this.Save();

                        return j;
                    }
                    else {
                        //fresh
                        base.Add(new StructureSet() {
                            DBName = newDBSetName,
                            Name = structureDBData.NewStructureName,
                            Path = $"{newDBSetName}\\Database\\{newDBSetName}.db",
                            UserCreator = AppViewModel.App.UserDB.Current.Username,
                            User_ID = AppViewModel.App.UserDB.Current.ID,
                            PreviewImage = "AutoStructurePreview.png"
                        });

                        this.Save();
                        string sname = structureDBData.NewStructureName;
                        Device.BeginInvokeOnMainThread(() => {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import", $"Import of {sname} completed", "Ok");
                        });
                    }
                    // Without an archive path there is no earlier ID, so both IDs are Current's.
                    return new IDdata { oldID = this.Current.ID, newID = this.Current.ID, name = structureDBData.NewStructureName };
                }
                catch {
                    Device.BeginInvokeOnMainThread(() => {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import", $"Error importing {structureDBData.NewStructureName}", "Ok");
                    });
                    return null;
                }
                
            }
            else {
                Device.BeginInvokeOnMainThread(() => {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import", $"Error importing", "Ok");
                });
                return null;
            }
        }

        #endregion
    }
}
