/*
 * Runs the plugin picker for a single cell or grid. It loads plugin categories and their action
 * lists from one PluginResources dictionary, keeps the selected category, visible list and bottom
 * tab index in sync, and marks each listed item active or inactive for the selected entity.
 * Setting SelectedCategory calls SetPlugin, then SetPluginsOfSelectedCategory, then
 * AssignIsActiveToPluginsOfSelectedCategory. Choosing an item creates a configuration view model
 * by reflection and builds an ExecutionPlugin through it. That object is kept in
 * executionPluginCreated, extended by the configuration view model's callbacks and announced
 * through the static events. Static helpers also add and strip dash-wrapped plugin tags on a cell.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Resources;
using Matrix.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Most paths read AppViewModel.App.PluginViewModel and its Current item, so that app-wide
    /// plugin view model must exist before categories are selected or plugins created.
    /// </summary>
    public class PluginManagementViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// These events are static, so a handler registered by any code receives plugins raised by
        /// every instance; the sender argument identifies the raising view model.
        /// </summary>
        public static EventHandler<ExecutionPlugin> ExecutionPluginCreatedForSelectedCell;
        public static EventHandler<ExecutionPlugin> ExecutionPluginCreatedForSelectedGrid;

        private readonly INavigationService navigationService;
        private readonly IGenericRepository<Grid> gridRepository;
        private readonly IGenericRepository<Cell> cellRepository;

        public readonly ICellService CellService;
        private readonly IExecutionPluginService executionPluginService;
        private readonly IConfigurationService configurationService;
        private readonly ICurrentStateService currentStateService;

        private List<PluginWorkItem> pluginCategories;
        /// <summary>
        /// Usually holds the same list object that is stored in plResources, not a copy, so
        /// IsActive flags written on its items stay on the shared items; only Search assigns a
        /// fresh list.
        /// </summary>
        private List<PluginWorkItem> pluginsOfSelectedCategory;

        private PluginWorkItem selectedCategory;
        private PluginWorkItem selectedPlugin;
        private string _pluginCallingEntity;

        /// <summary>
        /// Shared between the create and editor paths and the configuration callbacks: each path
        /// replaces it with a new default plugin, and the callbacks append configurations to
        /// whichever plugin is current.
        /// </summary>
        private ExecutionPlugin executionPluginCreated;

        public ObservableCollection<RemoteControl> UserRemoteControls { get; set; }

        /// <summary>
        /// Expected to be a Cell or a Grid; it decides which suitability flag marks items active
        /// and which static event is raised.
        /// </summary>
        public object SelectedEntity;

        private int selectedCategoryTabIndex;
        private bool canBack;
        /// <summary>
        /// Created lazily on the first SetPluginCategories call and reused afterwards, so in-place
        /// edits to its lists last for this instance's lifetime.
        /// </summary>
        private PluginResources plResources;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Resolves the service from the container on every read rather than using the injected
        /// currentStateService.
        /// </summary>
        public UserSettings UsrSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

        public List<PluginWorkItem> PluginCategories
        {
            get => this.pluginCategories;
            set
            {
                if (this.pluginCategories == value)
                    return;

                this.pluginCategories = value;
                this.OnPropertyChanged(nameof(this.PluginCategories));
            }
        }

        public List<PluginWorkItem> PluginsOfSelectedCategory
        {
            get => this.pluginsOfSelectedCategory;
            set
            {
                if (this.pluginsOfSelectedCategory == value)
                    return;

                this.pluginsOfSelectedCategory = value;
                this.OnPropertyChanged(nameof(this.PluginsOfSelectedCategory));
            }
        }

        public PluginWorkItem SelectedCategory
        {
            get => this.selectedCategory;
            set
            {
                if (this.selectedCategory == value)
                    return;

                this.selectedCategory = value;

                // SetPlugin runs before the change notification, so listeners already see the
                // matching tab index and plugin list. A null category makes SetPlugin return early
                // and leaves the visible list unchanged.
                SetPlugin();

                this.OnPropertyChanged(nameof(this.SelectedCategory));
            }
        }

        public PluginWorkItem SelectedPlugin
        {
            get => this.selectedPlugin;
            set
            {
                if (this.selectedPlugin == value)
                    return;

                this.selectedPlugin = value;
                this.OnPropertyChanged(nameof(this.SelectedPlugin));
            }
        }

        public string PluginCallingEntity
        {
            get => this._pluginCallingEntity;
            set
            {
                var oldValue = this._pluginCallingEntity;

                // Null is ignored, so once a value is set it can only be replaced by another
                // non-null value.
                if (value != null && oldValue != value)
                {
                    this._pluginCallingEntity = value;
                    this.OnPropertyChanged(nameof(this.PluginCallingEntity));
                }
            }
        }

        public ICommand SetExecutionPluginCommand { get; set; }
        public ICommand ShowPluginEditorCommand { get; set; }

        public ICommand CloseCommand { get; set; }
        public ICommand SearchCommand { get; set; }

        public ICommand ShowPluginsCommand { get; set; }

        public int SelectedCategoryTabIndex
        {
            get => this.selectedCategoryTabIndex;
            set
            {
                if (value == this.selectedCategoryTabIndex)
                {
                    return;
                }

                // -1 is ignored. That is the value FindIndex returns when a category is missing,
                // so a failed lookup never overwrites the stored tab.
                if (value == -1)
                {
                    return;
                }

                this.selectedCategoryTabIndex = value;
                // Persisting the index lets InitializeAsync reopen the page on the last visited
                // tab.
                this.currentStateService.SetCurrentPluginManagementPageTabIndex(this.selectedCategoryTabIndex);

                this.OnPropertyChanged(nameof(this.SelectedCategoryTabIndex));
            }
        }

        public bool CanBack
        {
            get => this.canBack;
            set
            {
                if (value == this.canBack)
                {
                    return;
                }

                this.canBack = value;
                this.OnPropertyChanged(nameof(this.CanBack));
            }
        }
        #endregion Properties

        #region Constructor

        public PluginManagementViewModel(INavigationService navigationService, IGenericRepository<Grid> gridRepository, IGenericRepository<Cell> cellRepository,
            ICellService cellService, IExecutionPluginService executionPluginService, IConfigurationService configurationService, ICurrentStateService currentStateService)
        {
            this.navigationService = navigationService;
            this.gridRepository = gridRepository;
            this.cellRepository = cellRepository;
            this.CellService = cellService;
            this.executionPluginService = executionPluginService;
            this.configurationService = configurationService;
            this.currentStateService = currentStateService;

            // The command discards the Task returned by SetNewExecutionPlugin; callers that need
            // the created plugin must use the static events.
            this.SetExecutionPluginCommand = new Command((par) =>
            {
                this.SetNewExecutionPlugin(par);
            });

            this.ShowPluginEditorCommand = new Command((par) =>
            {
                this.loadPluginConfigurationEditor(par);
            });

            this.CloseCommand = new Command((par) =>
            {
                this.close(par);
            });

            this.SearchCommand = new Command((par) =>
            {
                // The parameter is cast directly, so a non-string argument throws
                // InvalidCastException, while null reaches Search as an empty query.
                this.Search((string)par);
            });

            this.ShowPluginsCommand = new Command((par) =>
            {
                this.ShowPlugins(par);
            });

            // At construction the property is still unset, so this always starts with an empty
            // collection.
            this.UserRemoteControls = UserRemoteControls ?? new ObservableCollection<RemoteControl>();
        }


        #endregion Constructor

        #region Methods

        /// <summary>
        /// Contains no await, so it completes synchronously. Categories must be loaded before the
        /// stored tab index is used to pick one.
        /// </summary>
        public async Task InitializeAsync(object entity)
        {
            SetPluginCategories();
            // restituisce il valore dell'ultima tab visitata
            SelectedCategoryTabIndex = this.currentStateService.CurrentPluginManagementPageTabIndex;
            // The entity is set before SelectedCategory because the setter chain ends in
            // AssignIsActiveToPluginsOfSelectedCategory, which reads SelectedEntity.
            SelectedEntity = entity;
            // ElementAt throws ArgumentOutOfRangeException if the stored index is not below the
            // category count; a null category list yields a null selection instead.
            SelectedCategory = this.PluginCategories?.ElementAt(SelectedCategoryTabIndex);
        }

        public void SetPluginCategories()
        {
            // Reused once created, so a second call reads the same lists, including any items
            // already removed from them.
            this.plResources ??= new PluginResources();
            // valorizzo la collection che inizializza la bottom_tab con i valori delle 
            // successive pagine (collection di collection)
            this.plResources.TryGetValue("PluginCategories", out object bscList);
            // The as cast gives null when the key is missing or holds another type; later ?. calls
            // tolerate that.
            this.PluginCategories = bscList as List<PluginWorkItem>;
            // rimuovo dalla visualizzazione le azioni specifiche per le condizioni
            this.RemoveConditionSpecificPlugins();
        }

        // metodo per eliminare dalla collection che viene valorizzata nelle pagine
        // le azioni specifiche per le condizioni
        // (ad esempio le azioni grammaticali specifiche per la lingua russa
        // che non possono essere utilizzate con le altre lingue)
        private void RemoveConditionSpecificPlugins()
        {
            // Items are removed only when the prediction language is not Language.Русский; with
            // that language the grammar items stay visible.
            if (currentStateService.CurrentUserSettings.UserPredictionLanguage != Language.Русский)
            {
                // RemoveAll edits the stored list in place, so the items are gone from every later
                // view and search for this instance, and nothing adds them back.
                if (this.plResources.TryGetValue("PluginResourcesMainTextList", out object sourceList))
                {
                    (sourceList as List<PluginWorkItem>)?
                        .RemoveAll(x => x.ActionValue == "Grammar_DynamicNoun" ||
                            x.ActionValue == "Grammar_SetCase" || x.ActionValue == "Grammar_SetPlural");
                }
            }
        }


        private void Search(string pluginName)
        {
            // An empty query clears the visible list without touching the selected category or
            // CanBack.
            if (string.IsNullOrEmpty(pluginName))
            {
                this.PluginsOfSelectedCategory = new List<PluginWorkItem>();
                return;
            }

            // Trova tutte le chiavi dei valori che partono con la lettera digitata
            var keys = FindKeyTranslatedByValue(pluginName);

            // Raccoglie tutti i plugin che matchano le chiavi
            var workItems = new List<PluginWorkItem>();

            // The keys list begins with the raw query, so items are matched both by the text typed
            // and by the resource keys whose translated values start with it.
            foreach (var key in keys)
            {
                // Each key is matched as a case-insensitive substring of item names across every
                // action list except categories and fast actions.
                workItems.AddRange(this.FindKeyByValue(this.plResources, key));
            }

            // The same item can match several keys, for example both the raw text and a translated
            // key, so duplicates are dropped before display.
            workItems = workItems.Distinct().ToList();

            if (workItems != null)
            {
                // Clearing the category detaches the results from any tab; SetPlugin returns on
                // null, so the tab index is left as it was.
                this.SelectedCategory = null;
                // A new list is built here so that result items are never added to a list stored
                // in plResources.
                this.PluginsOfSelectedCategory = new List<PluginWorkItem>(workItems);

                this.AssignIsActiveToPluginsOfSelectedCategory();
                return;
            }
            this.SelectedCategory = null;
            this.PluginsOfSelectedCategory = new List<PluginWorkItem>();
        }

        /// <summary>
        /// The argument is compared by reference, first with SelectedPlugin and then with
        /// SelectedCategory, so the subcategory path wins when both refer to the same item.
        /// </summary>
        private void ShowPlugins(object par)
        {
            // ritorna dalla lista dei plugins di una certa categoria alla lista delle categorie
            if (par == this.SelectedPlugin)
            {
                this.SetPluginsOfSelectedSubcategory(this.SelectedPlugin);
            }
            else if (par == this.SelectedCategory)
            {
                this.SetPluginsOfSelectedCategory(this.SelectedCategory);
            }
        }
        /// <summary>
        /// Opens a second-level list (letters, numbers, symbols or one social app). CanBack is set
        /// to true so the view can return to the parent category.
        /// </summary>
        public void SetPluginsOfSelectedSubcategory(PluginWorkItem pluginWorkItem)
        {
            if (pluginWorkItem is null)
            {
                return;
            }

            switch (pluginWorkItem.Name)
            {
                case "Letters":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesLettersList"];
                    break;
                case "Numbers":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesNumbersList"];
                    break;
                case "Symbols":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesSymbolsList"];
                    break;
                case "WhatsApp":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesWhatsAppActionList"];
                    break;
                case "Telegram":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesTelegramActionList"];
                    break;
                case "Facebook":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesFacebookActionList"];
                    break;
                case "Instagram":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesInstagramActionList"];
                    break;
                case "Twitter":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesTwitterActionList"];
                    break;
                case "YouTube":
                    this.CanBack = true;
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesYoutubeActionList"];
                    break;
                // An unknown name clears CanBack but keeps the current list, whose active flags
                // are still recalculated below.
                default:
                    this.CanBack = false;
                    break;
            }

            this.AssignIsActiveToPluginsOfSelectedCategory();
        }

        /// <summary>
        /// Opens a category's top-level list. CanBack is cleared first, even for null input,
        /// because a category list is never a sub-list.
        /// </summary>
        public void SetPluginsOfSelectedCategory(PluginWorkItem pluginWorkItem)
        {
            this.CanBack = false;

            if (pluginWorkItem is null)
            {
                return;
            }

            switch (pluginWorkItem.Name)
            {
                case "FastActions":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginFastActions"];
                    break;
                case "Writing":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesMainTextList"];
                    break;
                case "TextToSpeech":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesTextToSpeechList"];
                    break;
                case "Photo and Media":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesMultimediaList"];
                    break;
                case "Jumps":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesJumpActionsList"];
                    break;
                case "Social":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesSocialActionsList"];
                    break;
                case "DeviceControl":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesShortcutActionsList"];
                    break;
                case "Phone":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesPhoneList"];
                    break;
                case "MatrixSettings":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesMatrixSettingsList"];
                    break;
                case "HomeAutomation":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesHomeDevicesList"];
                    break;
                case "Alarms":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesAlarmActionsList"];
                    break;
                case "EyeTracker":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesEyeTrackerList"];
                    break;

                case "Contacts":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesContactsList"];
                    break;

                case "Navigation":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesNavigationList"];
                    break;
                case "Email":
                    this.PluginsOfSelectedCategory = (List<PluginWorkItem>)this.plResources["PluginResourcesEmailList"];
                    break;
            }
            // Runs even when the name matched no case, refreshing flags on the list that was
            // already shown.
            this.AssignIsActiveToPluginsOfSelectedCategory();

        }

        /// <summary>
        /// Sets IsActive from the item's own suitability flag for the current entity. It assumes
        /// PluginsOfSelectedCategory is non-null whenever the entity is a Cell or a Grid; entities
        /// of any other type leave all flags untouched.
        /// </summary>
        private void AssignIsActiveToPluginsOfSelectedCategory()
        {
            if (this.SelectedEntity is Grid)
            {
                foreach (var pluginWorkItem in this.PluginsOfSelectedCategory)
                {
                    pluginWorkItem.IsActive = pluginWorkItem.IsGridSuitable;
                }
            }
            else if (this.SelectedEntity is Cell cell)
            {
                // A cell with no container is skipped entirely, so items keep whatever IsActive
                // values they had before.
                if (cell.CellContainer is null)
                {
                    return;
                }
                // A container with more than one cell uses the folder flag; for example, a
                // container of 3 cells marks items by IsCellFolderSuitable, while a single cell
                // uses IsCellSuitable.
                if (cell.CellContainer.Cells.Count() > 1)
                {
                    foreach (var pluginWorkItem in this.PluginsOfSelectedCategory)
                    {
                        pluginWorkItem.IsActive = pluginWorkItem.IsCellFolderSuitable;
                    }
                }
                else
                {
                    foreach (var pluginWorkItem in this.PluginsOfSelectedCategory)
                    {
                        pluginWorkItem.IsActive = pluginWorkItem.IsCellSuitable;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a resource list key back to the category name used in PluginCategories. Letters,
        /// numbers and symbols map to Writing; unknown keys, including PluginCategories and
        /// PluginFastActions, give string.Empty.
        /// </summary>
        private string GetCategoryFromActionNameList(string pluginNameList)
        {
            string pluginCategoryName = string.Empty;
            switch (pluginNameList)
            {
                case "PluginResourcesMainTextList":
                case "PluginResourcesLettersList":
                case "PluginResourcesNumbersList":
                case "PluginResourcesSymbolsList":
                    pluginCategoryName = "Writing";
                    break;
                case "PluginResourcesTextToSpeechList":
                    pluginCategoryName = "TextToSpeech";
                    break;
                case "PluginResourcesMultimediaList":
                    pluginCategoryName = "Photo and Media";
                    break;
                case "PluginResourcesJumpActionsList":
                    pluginCategoryName = "Jumps";
                    break;
                case "PluginResourcesSocialActionsList":
                    pluginCategoryName = "Social";
                    break;
                case "PluginResourcesShortcutActionsList":
                    pluginCategoryName = "DeviceControl";
                    break;
                case "PluginResourcesPhoneList":
                    pluginCategoryName = "Phone";
                    break;
                case "PluginResourcesMatrixSettingsList":
                    pluginCategoryName = "MatrixSettings";
                    break;
                case "PluginResourcesHomeDevicesList":
                    pluginCategoryName = "HomeAutomation";
                    break;
                case "PluginResourcesAlarmActionsList":
                    pluginCategoryName = "Alarms";
                    break;
                case "PluginResourcesEyeTrackerList":
                    pluginCategoryName = "EyeTracker";
                    break;
                case "PluginResourcesContactsList":
                    pluginCategoryName = "Contacts";
                    break;
                // The navigation list and all the social app sub-lists map to Navigation here,
                // even though the social sub-lists are opened from the Social category.
                case "PluginResourcesNavigationList":
                case "PluginResourcesTwitterActionList":
                case "PluginResourcesYoutubeActionList":
                case "PluginResourcesInstagramActionList":
                case "PluginResourcesWhatsAppActionList":
                case "PluginResourcesTelegramActionList":
                case "PluginResourcesFacebookActionList":
                    pluginCategoryName = "Navigation";
                    break;
                case "PluginResourcesEmailList":
                    pluginCategoryName = "Email";
                    break;
            }
            return pluginCategoryName;
        }

        /// <summary>
        /// Assegna le tab all'action plugin che è stato inizializzato dal back
        /// </summary>
        /// <param name="selectedPlugin"></param>
        private void AssignSelectedCategory(PluginWorkItem selectedPlugin)
        {
            // The item is saved first so that SelectedPlugin ends as the item passed in, even if
            // changing SelectedCategory altered the selection shown by the view.
            PluginWorkItem tempPlugin = selectedPlugin;

            // Finds the first dictionary list that holds the item; an item found in no list leaves
            // both selections unchanged.
            string categoryList = this.GetKeyOfItem(this.plResources, selectedPlugin);
            if (categoryList is null)
            {
                return;
            }

            string categoryName = GetCategoryFromActionNameList(categoryList);
            // Goes through the SelectedCategory setter, so the plugin's Current item, the tab
            // index and the visible list all switch to that category.
            this.SelectedCategory = this.PluginCategories?.FirstOrDefault(cat => cat.Name == categoryName);
            this.SelectedPlugin = tempPlugin;
        }

        /// <summary>
        /// For the listed home-device names, loads the user's remote controls for the device whose
        /// name matches case-insensitively; if no device matches, the result is null.
        /// </summary>
        private void CheckPluginWorkItemHeader()
        {
            switch (this.SelectedPlugin.Name)
            {
                case "TV":
                case "Decoder":
                case "DVD Player":
                case "Hi-Fi":
                case "Air Conditioning":
                    this.UserRemoteControls = this.UsrSettings.UserHomeDevices.FirstOrDefault(hd=> hd.Name.Equals(this.SelectedPlugin.Name, 
                        StringComparison.InvariantCultureIgnoreCase))?.DeviceRemotesList;
                    break;
                default:
                    break;
            }
        }

        public ObservableCollection<RemoteControl> GetRemoteControls(PluginWorkItem pwi)
        {
            // A null item passes a null name to Equals, which never matches, so the result is
            // null.
            var res = this.UsrSettings.UserHomeDevices.FirstOrDefault(hd => hd.Name.Equals(pwi?.Name, 
            StringComparison.InvariantCultureIgnoreCase))?.DeviceRemotesList;

            var list1 = res;

            // The field and the return value are the same collection reference.
            this.UserRemoteControls = res;

            return list1;
        }
        private void SetPlugin()
        {
            // This returns whenever no category is selected, whatever its PluginNamespace.
            if (this.SelectedCategory == null && this.SelectedCategory?.PluginNamespace == null)
            {
                return;
            }

            // Throws InvalidOperationException when the app plugin view model or its Items is
            // null; otherwise a category whose namespace matches no plugin name stops here.
            var plugin = (AppViewModel.App.PluginViewModel?.Items ?? throw new InvalidOperationException())
                                  .FirstOrDefault(a => a.Name == this.SelectedCategory.PluginNamespace);

            if (plugin is null)
            {
                return;
            }

            if (AppViewModel.App.PluginViewModel != null)
            {
                AppViewModel.App.PluginViewModel.Current = plugin;
            }

            // Keeps the bottom tab aligned with a category chosen in code, for example by
            // AssignSelectedCategory.
            this.SelectedCategoryTabIndex = this.PluginCategories.FindIndex(pc => pc.Name == this.SelectedCategory.Name);

            this.SetPluginsOfSelectedCategory(this.SelectedCategory);
        }

        /// <summary>
        /// Opens the editor only for Config items. As an async void method, any exception it throws
        /// cannot be caught by the command that calls it.
        /// </summary>
        private async void loadPluginConfigurationEditor(object currentBindingContext)
        {
            this.AssignSelectedCategory(this.SelectedPlugin);

            // Other item types do nothing here; they are handled by SetNewExecutionPlugin.
            if (this.SelectedPlugin.WorkItemType == PluginWorkItem.WorkItemTypeEnum.Config)
            {
                if (AppViewModel.App.PluginViewModel.Current is null)
                {
                    return;
                }
                if (currentBindingContext is null)
                {
                    return;
                }

                if (currentBindingContext is not PluginManagementViewModel pluginManagementVM)
                {
                    return;
                }

                // An item with its own configuration view model type becomes the selected
                // category, so the type name below is read from the item rather than from its
                // parent category.
                if (this.SelectedPlugin.PluginConfigurationViewModel != null &&
                    this.SelectedCategory.PluginConfigurationViewModel != this.SelectedPlugin.PluginConfigurationViewModel)
                {
                    this.SelectedCategory = this.SelectedPlugin;
                }

                // Type.GetType resolves the stored type name, and the type needs a constructor
                // taking the navigation and configuration services. A fresh view model and fresh
                // handlers are created on each call.
                var confVM = Activator.CreateInstance(Type.GetType(this.SelectedCategory.PluginConfigurationViewModel), this.navigationService, this.configurationService);
                (confVM as ConfigurationViewModel).ConfigurationAdded += this.ConfigurationVM_ConfAdded;
                (confVM as ConfigurationViewModel).CreateNewExecutionWithConfiguration += this.ConfigurationVM_CreateNewExecutionWithConfiguration;

                // The entity is read from the binding-context view model, not from this instance,
                // and decides the owner ID given to the default execution plugin.
                if (pluginManagementVM.SelectedEntity is Cell cell)
                {
                    this.executionPluginCreated = this.executionPluginService.GenerateDefault(AppViewModel.App.PluginViewModel.Current.ID, cell.ID);
                    await ((dynamic)confVM).ShowPluginEditor(this.executionPluginCreated, this.SelectedPlugin, cell);
                }
                else if (pluginManagementVM.SelectedEntity is Grid grid)
                {
                    this.executionPluginCreated = this.executionPluginService.GenerateDefault(AppViewModel.App.PluginViewModel.Current.ID, grid.ID);
                    await ((dynamic)confVM).ShowPluginEditor(this.executionPluginCreated, this.SelectedPlugin, grid);
                }
            }
        }

        private async void ConfigurationVM_CreateNewExecutionWithConfiguration(object sender, (object Target, Configuration Configuration) e)
        {
            if (e.Target is Cell cell)
            {
                // If the stored plugin was built for another cell, a new default plugin is made
                // for this cell. The incoming configuration's Value is then copied into a new
                // configuration owned by that plugin.
                if (this.executionPluginCreated.Entity_ID != cell.ID)
                {
                    this.executionPluginCreated = this.executionPluginService.GenerateDefault(AppViewModel.App.PluginViewModel.Current.ID, cell.ID);

                    if (e.Configuration != null)
                    {
                        // The service is resolved from the container here instead of using the
                        // injected configurationService; the new configuration is tied to the new
                        // plugin's ID.
                        var confNew = App.Container.Resolve<IConfigurationService>().GenerateDefault(this.executionPluginCreated.ID);
                        confNew.Value = e.Configuration.Value;

                        this.executionPluginCreated.Configurations.Add(confNew);

                        ExecutionPluginCreatedForSelectedCell?.Invoke(this, this.executionPluginCreated);
                    }

                }
                else
                {
                    // For the same cell the incoming configuration object is added as it is; a
                    // null configuration adds nothing and raises no event.
                    if (e.Configuration != null)
                    {
                        this.executionPluginCreated.Configurations.Add(e.Configuration);

                        ExecutionPluginCreatedForSelectedCell?.Invoke(this, this.executionPluginCreated);
                    }
                }
            }
        }

        private void ConfigurationVM_ConfAdded(object sender, (Configuration configuration, string source, string flag) configuration)
        {
            // Needs executionPluginCreated to have been set by the editor path first, because the
            // configuration is appended to it.
            if (configuration.configuration != null)
            {
                this.executionPluginCreated.Configurations.Add(configuration.configuration);
                // The event is chosen by this instance's SelectedEntity; an entity that is neither
                // a Cell nor a Grid adds the configuration without raising either event.
                if (this.SelectedEntity is Cell)
                {
                    ExecutionPluginCreatedForSelectedCell?.Invoke(this, this.executionPluginCreated);
                }
                else if (this.SelectedEntity is Grid)
                {
                    ExecutionPluginCreatedForSelectedGrid?.Invoke(this, this.executionPluginCreated);
                }
            }
        }


        /// <summary>
        /// SubList, Hybrid, Action and Auto items all go through the same path. Any other type, a missing
        /// current plugin, a wrong binding context, or any exception yields null.
        /// </summary>
        public async Task<ExecutionPlugin> SetNewExecutionPlugin(object currentBindingContext)
        {
            try
            {
                // Aligning the category first matters because SendExecutionPluginInfo reads
                // SelectedCategory's configuration view model type name.
                this.AssignSelectedCategory(this.SelectedPlugin);
                if (AppViewModel.App.PluginViewModel.Current is null)
                {
                    return null;
                }

                if (currentBindingContext is null)
                {
                    return null;
                }

                if (currentBindingContext is not PluginManagementViewModel pluginManagementVM)
                {
                    return null;
                }

                if (this.SelectedPlugin.WorkItemType is PluginWorkItem.WorkItemTypeEnum.SubList)
                {
                    return await this.SendExecutionPluginInfo(pluginManagementVM, this.SelectedPlugin);
                }
                else if (this.SelectedPlugin.WorkItemType is PluginWorkItem.WorkItemTypeEnum.Hybrid or PluginWorkItem.WorkItemTypeEnum.Action or PluginWorkItem.WorkItemTypeEnum.Auto)
                {
                    return await this.SendExecutionPluginInfo(pluginManagementVM, this.SelectedPlugin);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                
            }

            return null;
        }

        /// <summary>
        /// Builds a default execution plugin for the entity and asks the configuration view model,
        /// through dynamic dispatch, for its configuration. A null configuration returns null but
        /// leaves the new default plugin in executionPluginCreated.
        /// </summary>
        private async Task<ExecutionPlugin> SendExecutionPluginInfo(PluginManagementViewModel pluginManagementVM, PluginWorkItem pluginWorkItem)
        {
            if (this.SelectedPlugin.PluginConfigurationViewModel != null &&
                                    this.SelectedCategory.PluginConfigurationViewModel != this.SelectedPlugin.PluginConfigurationViewModel)
            {
                this.SelectedCategory = this.SelectedPlugin;
            }

            // Created the same way as in the editor path, but without event subscriptions, because
            // this path finishes without user editing.
            var confVM = Activator.CreateInstance(Type.GetType(this.SelectedCategory.PluginConfigurationViewModel), this.navigationService, this.configurationService);

            // Funzionamento "back-end"
            if (pluginManagementVM.SelectedEntity is Cell selCell)
            {
                this.executionPluginCreated = this.executionPluginService.GenerateDefault(AppViewModel.App.PluginViewModel.Current.ID, selCell.ID);

                // Resolved at run time, so the view model type must have a SetConfiguration method
                // that accepts these arguments.
                var plugin = await ((dynamic)confVM).SetConfiguration(this.executionPluginCreated, pluginWorkItem, selCell);

                if (plugin != null)
                {
                    this.executionPluginCreated.Configurations.Add(plugin);

                    // Tags are added only for cells; the grid branch below has no tag step.
                    if (!string.IsNullOrWhiteSpace(pluginWorkItem.Tags))
                    {
                        this.AddCellPluginTags(selCell, pluginWorkItem.Tags);
                    }

                    ExecutionPluginCreatedForSelectedCell?.Invoke(this, this.executionPluginCreated);

                    return this.executionPluginCreated;
                }
            }
            else if (pluginManagementVM.SelectedEntity is Grid selGrid)
            {
                this.executionPluginCreated = this.executionPluginService.GenerateDefault(AppViewModel.App.PluginViewModel.Current.ID, selGrid.ID);

                var plugin = await ((dynamic)confVM).SetConfiguration(this.executionPluginCreated, pluginWorkItem, selGrid);

                if (plugin != null)
                {
                    this.executionPluginCreated.Configurations.Add(plugin);

                    ExecutionPluginCreatedForSelectedGrid?.Invoke(this, this.executionPluginCreated);
                    return this.executionPluginCreated;
                }
            }

            // Reached when SetConfiguration returns null or when the entity is neither a Cell nor
            // a Grid.
            return null;
        }

        /// <summary>
        /// Appends each dash-separated tag wrapped in dashes. For example, "A-B" added to "-X-"
        /// gives "-X--A--B-". Empty segments are skipped, and a tag already present is appended
        /// again.
        /// </summary>
        public void AddCellPluginTags(Cell cell, string pluginTags)
        {
            if (cell is null || string.IsNullOrWhiteSpace(pluginTags))
            {
                return;
            }
            var newTags = pluginTags.Split(new char[] { '-' });
            if (newTags != null && newTags.Count() > 0)
            {
                // If the cell has no tags yet, concatenating onto null yields just the new tags,
                // for example "-A--B-".
                var currentTags = cell.PluginTags;
                foreach (var item in newTags)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        var newTag = $"-{item}-";
                        currentTags += newTag;
                    }
                }
                cell.PluginTags = currentTags;
            }
        }
        /// <summary>
        /// Returns null when the cell is null or has no tags; otherwise it edits the cell in place
        /// and returns it.
        /// </summary>
        public static Cell RemoveCellPluginTags(Cell cell, string pluginTags)
        {
            if (cell is null || string.IsNullOrWhiteSpace(cell.PluginTags))
            {
                return null;
            }

            // Removing empty entries means "A--B" yields only A and B, each searched as "-A-" and
            // "-B-".
            var tags = pluginTags.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            var currentTags = cell.PluginTags;

            foreach (var tag in tags)
            {
                var tagToRemove = $"-{tag}-";

                // Only the first occurrence is removed, so a tag added twice by AddCellPluginTags
                // needs two removals.
                currentTags = RemoveTag(currentTags, tagToRemove);

                // Some tags carry companion tags that are removed with them. For example, removing
                // Writing_Shift_ManageShift from
                // "-Writing_Shift_ManageShift--Writing_Shift_Highlight-" leaves an empty string.
                if (additionalTags.TryGetValue(tagToRemove, out List<string> value))
                {
                    foreach (var item in value)
                    {
                        currentTags = RemoveTag(currentTags, item);
                    }
                }
            }

            cell.PluginTags = currentTags;
            return cell;
        }

        private static string RemoveTag(string currentTags, string tagToRemove)
        {
            // Ordinal matching means case and culture never make two different tags compare equal.
            var index = currentTags.IndexOf(tagToRemove, StringComparison.Ordinal);
            if (index >= 0)
            {
                return currentTags.Remove(index, tagToRemove.Length);
            }
            return currentTags;
        }

        /// <summary>
        /// Keys and values are stored in the dash-wrapped form so they match the strings that
        /// RemoveCellPluginTags builds.
        /// </summary>
        private static readonly Dictionary<string, List<string>> additionalTags = new Dictionary<string, List<string>>
        {
            { "-Writing_Shift_ManageShift-", new List<string> { "-Writing_Shift_Highlight-" } },
            { "-MatrixSettings_SelectionPause_ManagePause-", new List<string> { "-MatrixSettings_SelectionPause_Highlight-" } },
            { "-DeviceControl_SimulateClick_PerformClick-", new List<string> { "-DeviceControl_SimulateClick_Highlight-" } },
        };


        #region Navigation

        private void close(object par)
        {
            // The returned task is not awaited, so the command returns before the popup finishes
            // closing.
            this.navigationService.PopRGPopupAsync();
        }

        #endregion Navigation

        /// <summary>
        /// Returns the query followed by every resource key whose translated value starts with the
        /// query, ignoring case. For example, if "te" is typed and some value begins with "Te",
        /// that value's key is added.
        /// </summary>
        private List<string> FindKeyTranslatedByValue(string valueToFind)
        {
            // Reads the resource set for the current UI culture; the create and parent flags let
            // it load the resources and fall back to parent cultures.
            ResourceSet resourceSet = new ResourceManager("Matrix.Resources.Resource",
                Assembly.GetExecutingAssembly()).GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            var list = new List<string>() { valueToFind };
            if (resourceSet != null)
            {

                foreach (var resource in resourceSet.Cast<DictionaryEntry>())
                {
                    if (resource.Value.ToString().ToLower().StartsWith(valueToFind.ToLower()))
                    {
                        list.Add(resource.Key.ToString());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Flattens every list-valued entry except categories and fast actions, then keeps the
        /// items whose Name contains the search value, ignoring case; entries that are not item
        /// lists contribute nothing.
        /// </summary>
        private List<PluginWorkItem> FindKeyByValue(PluginResources resourceDictionary, string searchValue)
        {
            if (resourceDictionary == null || string.IsNullOrWhiteSpace(searchValue))
            {
                return new List<PluginWorkItem>();
            }

            return resourceDictionary
                 .Where(kv => kv.Key != "PluginCategories" && kv.Key != "PluginFastActions")
                 .SelectMany(kv => (kv.Value as List<PluginWorkItem>) ?? new List<PluginWorkItem>())
                 .Where(p => p.Name.ToLower().Contains(searchValue.ToLower())) // filtro
                 .ToList();
        }

        /// <summary>
        /// Scans keys in dictionary order and returns the first key whose enumerable value contains
        /// the item by reference or Equals; it returns null if none does.
        /// </summary>
        private string GetKeyOfItem(PluginResources dictionary, object item)
        {
            foreach (var key in dictionary.Keys)
            {
                if (dictionary[key] is System.Collections.IEnumerable list)
                {
                    foreach (var element in list)
                    {
                        if (element == item || object.Equals(element, item))
                            return key;
                    }
                }
            }

            return null;
        }

        #endregion Methods
    }
}
