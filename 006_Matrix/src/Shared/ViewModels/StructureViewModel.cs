/*
 * Edits and plays structures. Load fetches the structures of the current database configuration
 * into Items and selects the first one. Each change of Current re-scopes the nested VMGrids list
 * to that structure's grids and prepares default names for the next structure and grid. Init must
 * build VMGrids before base.Init, because OnCurrentChange and Add use it without a null check. Add
 * and DeleteItem keep grids in step with structures by creating a starting grid or deleting all
 * grids first. NavigateAsync sets app-wide player or editor state for the target view, saves when
 * needed, then always hands over to the base navigation.
 */
using Matrix.Shared.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using Grid = Matrix.Shared.Models.Grid;
using Style = Matrix.Shared.Models.Style;

namespace Matrix.Shared.ViewModels
{
    public class StructureViewModel : ViewModelBase<Structure>
    {
        #region FIELDS
        Command _setStartingGridCommand;
        Command _setDefaultStyleCommand;
        Command _removeDefaultStyleCommand;
        /// <summary>
        /// Grid list of the current structure. It is created once in Init, re-queried in
        /// OnCurrentChange and handed to the app-wide structure view model when navigating to the
        /// player.
        /// </summary>
        GridViewModel _VMGrids;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Like the other setters here, an identical reference returns early without a
        /// notification. Otherwise the previous value goes to OnPropertyChanged, whose property
        /// name comes from the calling member.
        /// </summary>
        public Command SetStartingGridCommand
        {
            get { return _setStartingGridCommand; }
            set
            {
                if (_setStartingGridCommand == value) { return; }
                var oldValue = _setStartingGridCommand;
                _setStartingGridCommand = value;
                OnPropertyChanged(oldValue);
            }
        }
        public Command SetDefaultStyleCommand
        {
            get { return _setDefaultStyleCommand; }
            set
            {
                if (_setDefaultStyleCommand == value) { return; }
                var oldValue = _setDefaultStyleCommand;
                _setDefaultStyleCommand = value;
                OnPropertyChanged(oldValue);
            }
        }
        public Command RemoveDefaultStyleCommand
        {
            get { return _removeDefaultStyleCommand; }
            set
            {
                if (_removeDefaultStyleCommand == value) { return; }
                var oldValue = _removeDefaultStyleCommand;
                _removeDefaultStyleCommand = value;
                OnPropertyChanged(oldValue);
            }
        }
        public GridViewModel VMGrids
        {
            get { return _VMGrids; }
            set
            {
                if (_VMGrids == value) { return; }
                var oldValue = _VMGrids;
                _VMGrids = value;
                OnPropertyChanged(oldValue);
            }
        }
        #endregion

        #region METHODS

        public StructureViewModel()
            : base()
        {
        }

        /// <summary>
        /// NoSetCurrent defaults to true here, while the Plugin and Style view models default it to
        /// false.
        /// </summary>
        public StructureViewModel(
            Expression<Func<Structure, bool>> query = null,
            Includes<Structure> Includes = null,
            bool NoSetCurrent = true)
            : base(query, Includes, NoSetCurrent: NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another view model.
        /// </summary>
        public StructureViewModel(ViewModelBaseIplugin<Structure> ViewModel)
        : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            Debug.WriteLine("StructureViewModel - Init() - INIZIO - " + DateTime.Now);
            // Runs only on the first Init, so later calls keep the existing grid list and its
            // ParentNotify subscription.
            if (VMGrids == null)
            {
                // Takes the NoSetCurrent flag of the app-wide structure view model's grid list
                // when that chain exists, and this instance's flag otherwise. The x => false query
                // matches no grid until OnCurrentChange sets a real filter.
                var noSetCurrent = AppViewModel.App.StructureViewModel?.VMGrids?.NoSetCurrent;
                VMGrids = new GridViewModel(x => false, null,
                    NoSetCurrent: noSetCurrent.HasValue ? noSetCurrent.Value : NoSetCurrent);
                VMGrids.ParentNotify += VMGrids_ParentNotify;
            }

            // base.Init comes after VMGrids is built, so anything it triggers that reaches
            // OnCurrentChange already finds the grid list.
            base.Init();
            Debug.WriteLine("StructureViewModel - Init() - FINE - " + DateTime.Now);
        }

        public override void InitStaticCommands()
        {
            base.InitStaticCommands();

            // Setting null first means bindings receive two notifications on every call, one for
            // null and one for the new command.
            SetStartingGridCommand = null;
            SetStartingGridCommand = new Command((item) =>
            {
                // The command parameter is cast directly, so a parameter that is not a Grid throws
                // InvalidCastException; the same holds for Style below.
                this.SetStartingGrid((Grid)item);
            });

            SetDefaultStyleCommand = null;
            SetDefaultStyleCommand = new Command((item) =>
            {
                this.SetDefaultStyle((Style)item);
            });

            RemoveDefaultStyleCommand = null;
            RemoveDefaultStyleCommand = new Command((item) =>
            {
                // The command parameter is ignored, and the current structure's style reference is
                // cleared.
                this.RemoveDefaultStyle();
            });
        }

        /// <summary>
        /// Both style methods change only Style_ID of the current structure and do nothing when no
        /// structure is current.
        /// </summary>
        private void RemoveDefaultStyle()
        {
            if (Current != null)
            {
                Current.Style_ID = null;
            }
        }

        private void SetDefaultStyle(Style style)
        {
            if (Current != null)
            {
                Current.Style_ID = style.ID;
            }
        }

        /// <summary>
        /// Makes item the only starting grid, but only when a grid with the same ID is already in
        /// VMGrids.Items. For example, with A flagged and B passed in, A is cleared and B is
        /// flagged, while an unknown grid changes nothing.
        /// </summary>
        public void SetStartingGrid(Grid item)
        {
            if (VMGrids != null)
            {
                if (VMGrids?.Items != null && VMGrids.Items.Any(element => element.ID == item.ID))
                {
                    // ToList takes a snapshot of the flagged grids before ForEach clears them, so
                    // the query is not enumerated while it is being changed.
                    VMGrids.Items.Where(a => a.IsStartingGrid).ToList().ForEach(grid => grid.IsStartingGrid = false);
                    // The flag is set on the passed object itself, not on the list element found
                    // by ID.
                    item.IsStartingGrid = true;
                }
            }
        }

        public override void OnCurrentChange(Structure oldValue, Structure newValue)
        {
            // With a null structure only the base handler runs, and the grid list keeps its
            // previous scope.
            if (newValue != null)
            {
                Debug.WriteLine("StructureViewModel - OnCurrentChange() - INIZIO - " + DateTime.Now);
                // Names the template for the next new structure: with 2 loaded structures it
                // becomes "Struttura 3".
                Default.Name = $"Struttura {Items?.Count + 1}";
                Default.PreviewImage = "AutoStructurePreview.png";

                // The filter is set before Load so that the reload returns only the grids of the
                // new structure.
                VMGrids.Query = x => x.Structure_ID == newValue.ID;
                VMGrids.Load();

                // Built after Load so that the name counts the loaded grids: 3 grids give "Griglia
                // 4". New grids belong to the new structure and start at 4 rows by 5 columns.
                VMGrids.Default = new Grid()
                {
                    Structure_ID = newValue.ID,
                    Name = $"Griglia {VMGrids.Items?.Count + 1}",
                    PreviewImage = "AutoGridPreview.jpg",
                    EntityBackgroundColor = "#475577",
                    Rows = 4,
                    Columns = 5,
                };

                Debug.WriteLine("StructureViewModel - OnCurrentChange() - FINE - " + DateTime.Now);
            }

            base.OnCurrentChange(oldValue, newValue);
        }

        /// <summary>
        /// Fetches through gar the structures whose ParentStructureSetId equals the ID of the
        /// current database configuration, so that configuration must be set. A null or empty
        /// result returns early and keeps the previous Items and Current.
        /// </summary>
        public override async void Load(object item = null, Action<object> OnCompleted = null)
        {
            Debug.WriteLine("StructureViewModel - Load() - INIZIO - " + DateTime.Now);
            var parrentStructureSetID = AppViewModel.App.UserDB.VMDBConfiguration.Current.ID;

            var structures = await gar.SearchAsync(x => x.ParentStructureSetId.Equals(parrentStructureSetID));

            if (structures == null || structures.Count() == 0)
            {
                return;
            }

            Items = new TableSource<Structure>(structures);

            Current = Items.FirstOrDefault();

            Debug.WriteLine("StructureViewModel - Load() - FINE - " + DateTime.Now);
        }

        public override async void NavigateAsync(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            // Only a NavigationInfo argument selects a case, matched by the full type name of its
            // NavigationTarget. Any other argument goes straight to the base navigation.
            if (all is NavigationInfo && all != null)
            {
                NavigationInfo navInfo = all as NavigationInfo;

                switch (navInfo.NavigationTarget.ToString())
                {
                    // Entering the player: the configuration and app-wide structure view models
                    // are reused when present and created otherwise. The app-wide one then
                    // receives this instance's grid list.
                    case "Matrix.View.Player.PlayerPlayStructure":
                        AppViewModel.App.IsPlayer = true;
                        if (AppViewModel.App.UserDB.VMDBConfiguration == null)
                        {
                            AppViewModel.App.UserDB.VMDBConfiguration = new DBConfigurationViewModel(query: x => false, NoSetCurrent: false)
                            {
                                Current = AppViewModel.App.UserDB.VMDBConfiguration?.Current
                            };
                        }
                        else
                        {
                            // The existing configuration list is filtered to the current user's
                            // configurations.
                            AppViewModel.App.UserDB.VMDBConfiguration.Query = x => x.User_ID == AppViewModel.App.UserDB.Current.ID;
                            AppViewModel.App.UserDB.VMDBConfiguration.NoSetCurrent = false;
                            AppViewModel.App.UserDB.VMDBConfiguration.Current = AppViewModel.App.UserDB.VMDBConfiguration.Current;
                        }

                        if (AppViewModel.App.StructureViewModel == null)
                        {
                            AppViewModel.App.StructureViewModel = new StructureViewModel(x => false, NoSetCurrent: true)
                            {
                                VMGrids = VMGrids,
                            };
                        }
                        else
                        {
                            // The x => false query keeps the app-wide structure list from matching
                            // any structure.
                            AppViewModel.App.StructureViewModel.Query = x => false;
                            AppViewModel.App.StructureViewModel.NoSetCurrent = true;
                            AppViewModel.App.StructureViewModel.VMGrids = VMGrids;
                            AppViewModel.App.IsPlayer = true;
                        }

                        // The flagged starting grid, if there is one, becomes the current grid.
                        // The cell container selection is then cleared.
                        var startingGrid = AppViewModel.App.StructureViewModel.VMGrids.Items
                            .Where(element => element.IsStartingGrid).FirstOrDefault();

                        if (startingGrid != null)
                        {
                            AppViewModel.App.StructureViewModel.VMGrids.Current = startingGrid;
                        }
                        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current = null;
                        break;
                    // Leaving for the structure set list asks about unsaved changes through an
                    // alert rather than saving at once.
                    case "Matrix.View.Editor.StructureSetsView":
                        AppViewModel.App.IsPlayer = false;


                        if (this.CanSave())
                        {
                            SaveAlert = true;
                            await ShowSaveAlert();
                        }
                        
                        break;
                    // Both grid views save pending structure changes directly, without asking.
                    case "Matrix.View.Editor.GridsView":
                        AppViewModel.App.IsPlayer = false;
                        if (this.CanSave())
                        {
                            this.Save();
                        }
                        break;
                    case "Matrix.View.Editor.GridEditorView":
                        AppViewModel.App.IsPlayer = false;
                        if (this.CanSave())
                        {
                            this.Save();
                        }
                        break;
                    default:
                        break;
                }

            }

            // Runs for every target, including targets that have no case above.
            base.NavigateAsync(key, parent, bindingContext, back, all);
        }

        public override bool CanClone(object item)
        {
            return true;
        }

        private void VMGrids_ParentNotify(object sender, ParentNotifierEventargs args)
        {
        }

        /// <summary>
        /// Adds the structure through the base, then one grid through VMGrids, and flags the grid
        /// VMGrids then holds as Current as the starting grid. Each structure created here
        /// therefore begins with one starting grid.
        /// </summary>
        public override Structure Add(object item = null)
        {
            var structure = base.Add(item);

            VMGrids.Add();
            VMGrids.Current.IsStartingGrid = true;

            return structure;

        }

        public override void DeleteItem(object item = null)
        {
            // With no item the current structure is deleted; an item that is not a Structure
            // throws on the cast.
            var entity = item != null ? (Structure)item : Current;

            // All grids of the structure are loaded and deleted first, and the structure is
            // deleted last.
            this.VMGrids.Load(x => x.Structure_ID == entity.ID);
            var items = this.VMGrids.Items.ToList();
            this.VMGrids.DeleteItems(itemsToDelete: items);
            base.DeleteItem(entity);

        }

        #region Dispose
        /// <summary>
        /// Removes the ParentNotify handler added in Init before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (VMGrids != null)
            {
                VMGrids.ParentNotify -= VMGrids_ParentNotify;
            }

            base.Dispose();
        }
        #endregion
        #endregion
    }
}
