using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.SelectionLayer;
using Matrix.View.Player;
using Matrix.View.Popup;
using Matrix.View.Popup.WaitingPopups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>
    /// A signed-in user's grid with one cell, made through the app's services; the plugin page opened on the cell as the grid
    /// editor opens it, its controls pressed as the platform presses them; the execution plugin the page makes kept as the
    /// grid editor keeps it, and saved as the editor saves it.
    /// </summary>
    internal sealed class PluginJob : IAsyncDisposable
    {
        public User User;
        public StructureSet Set;
        public Structure Structure;
        public Grid Grid;
        public CellContainer Container;
        public Cell Cell;
        public PluginManagementView Page;
        public readonly List<ExecutionPlugin> Created = new List<ExecutionPlugin>();

        PluginManagementViewModel Model => (PluginManagementViewModel)Page.BindingContext;

        static T Service<T>() => App.Container.Resolve<T>();

        /// <summary>The user of these tests, made as the app makes a user (with its folders).</summary>
        static readonly Lazy<Task<User>> TheUser = new Lazy<Task<User>>(async () =>
        {
            var user = await Service<IGenericRepository<User>>().InsertAsync(new User { ID = "U-plugins", Name = "Plugins", UserSettings = JsonConvert.SerializeObject(new UserSettings()) });
            await MakeFolders(user);
            return user;
        });

        /// <summary>
        /// The folders the app makes for a user it makes (the users page's CreateUserFolders): the profile folder with its custom
        /// symbols, and the user's folder in each library.
        /// </summary>
        internal static async Task MakeFolders(User user)
        {
            UtilityMethods.CreateProfileFolder(user.ID);
            UtilityMethods.CreateProfileFolder(System.IO.Path.Combine(user.ID, "CustomSymbols"));
            var folders = DependencyService.Get<IFolderManager>();
            foreach (var library in new[] { folders.GetDocumentsMatrixProfilesFolderPath(), folders.GetPicturesMatrixProfilesFolderPath(), folders.GetVideosMatrixProfilesFolderPath(), folders.GetMusicMatrixProfilesFolderPath() })
                Assert.True(await folders.CreateFolderAsync(library, user.Name), library);
        }

        /// <summary>A new cell of the user's (the user of these tests, else the one given).</summary>
        public static async Task<PluginJob> OnNewCell(Action<UserSettings> settingsOfTheUser = null, User user = null)
        {
            // The shared app, the current one again (another test may have created an application since).
            Application.Current = await HeadTests.SharedApp.Value;
            var job = new PluginJob { User = user ?? await TheUser.Value };
            var state = Service<ICurrentStateService>();
            if (state.CurrentUser?.ID != job.User.ID)
            {
                // As the user page does, the user changes once the last change has ended: the app has reset the player and
                // cleared its navigation under its loading popup, and moved the user's browser data.
                Func<bool> changed = () => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any() && AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted;
                await Until(changed);
                await state.SetCurrentUser(job.User);
                await Until(changed);
            }
            // The user's settings, as the settings page sets them.
            settingsOfTheUser?.Invoke(state.CurrentUserSettings);
            var name = Guid.NewGuid().ToString("N");
            job.Set = await Service<IGenericRepository<StructureSet>>().InsertAsync(new StructureSet { ID = "SS-" + name, Name = name, DBName = "Set_" + name, User_ID = job.User.ID });
            job.Structure = await Service<IGenericRepository<Structure>>().InsertAsync(new Structure { ID = "S-" + name, Name = "Home", ParentStructureSetId = job.Set.ID, ParentUserId = job.User.ID });
            job.Grid = await Service<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "G-" + name, Name = "Main", Structure_ID = job.Structure.ID, Rows = 1, Columns = 3 });
            job.Container = await Service<IGenericRepository<CellContainer>>().InsertAsync(new CellContainer { ID = "C-" + name, Name = "Box", Grid_ID = job.Grid.ID, RowSpan = 1, ColumnSpan = 1, DisplayedCellID = "X-" + name });
            job.Cell = await Service<IGenericRepository<Cell>>().InsertAsync(new Cell { ID = "X-" + name, Name = "cell", CellContainer_ID = job.Container.ID });
            await Service<IGenericRepository<Content>>().InsertAsync(new Content { ID = "O-" + name, Name = "cell", Cell_ID = job.Cell.ID, ContentType = "Matrix.View.Controls.IControls.TextImage.TextImage", Value = JsonConvert.SerializeObject(new TextImageConf { ContentText = "cell" }) });
            job.Container.Cells = new TableSource<Cell> { job.Cell };
            await state.SetCurrentStructureSetAndStructure(job.Set, job.Structure);
            await state.SetCurrentGrid(job.Grid);
            return job;
        }

        /// <summary>On a new cell, the plugin page opened, a category's plugin chosen and one of the page's buttons pressed.</summary>
        public static async Task<PluginJob> Choosing(string category, string plugin, string button, Action<UserSettings> settingsOfTheUser = null, User user = null)
        {
            var job = await OnNewCell(settingsOfTheUser, user);
            await job.OpenPluginPage();
            await job.Choose(category, plugin);
            job.Press(button);
            return job;
        }

        void Keep(object sender, ExecutionPlugin plugin) => Created.Add(plugin);

        readonly List<ExecutionPlugin> saved = new List<ExecutionPlugin>();

        /// <summary>A cell beside the first one (or on the grid given), showing a control (its content type and configuration).</summary>
        public async Task<Cell> AddCell(string contentType, object configuration, Grid grid = null)
        {
            var id = Guid.NewGuid().ToString("N");
            var container = await Service<IGenericRepository<CellContainer>>().InsertAsync(new CellContainer { ID = "C-" + id, Name = "Box", Grid_ID = (grid ?? Grid).ID, Column = ++columns, RowSpan = 1, ColumnSpan = 1, DisplayedCellID = "X-" + id });
            var cell = await Service<IGenericRepository<Cell>>().InsertAsync(new Cell { ID = "X-" + id, Name = "control", CellContainer_ID = container.ID });
            await Service<IGenericRepository<Content>>().InsertAsync(new Content { ID = "O-" + id, Name = "control", Cell_ID = cell.ID, ContentType = contentType, Value = JsonConvert.SerializeObject(configuration) });
            return cell;
        }

        int columns;

        /// <summary>
        /// The action the grid editor gives a cell showing a list control's item (its default action, a writing action of the
        /// name given), kept with the plugins made.
        /// </summary>
        public async Task AddListItemAction(Cell cell, string action)
        {
            var plugin = Service<IExecutionPluginService>().GenerateDefault("PL_Matrix.Shared.Plugins.Text.TextPlugin", cell.ID);
            var editor = new Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel(Service<INavigationService>(), Service<IConfigurationService>());
            editor.Init();
            plugin.Configurations.Add(await editor.SetConfiguration(plugin, new PluginWorkItem { Name = action, ActionType = action, ActionValue = action, Erasable = false }, cell));
            Created.Add(plugin);
        }

        /// <summary>
        /// A cell beside the others (or on the grid given) whose plugin is chosen on its plugin page: a category's plugin added (or
        /// the page's other button given pressed), or the item of the plugin's list (opened) given.
        /// </summary>
        public async Task<Cell> AddPluginCell(string category, string plugin, string item = null, Grid grid = null, string button = "Add")
        {
            var cell = await AddCell("Matrix.View.Controls.IControls.TextImage.TextImage", new TextImageConf { ContentText = item ?? plugin }, grid);
            cell.CellContainer = await Service<IGenericRepository<CellContainer>>().GetByIdAsync(cell.CellContainer_ID);
            if (PopupNavigation.Instance.PopupStack.Contains(Page))
                Press("Close");
            await OpenPluginPage(cell);
            await Choose(category, plugin);
            if (item != null)
            {
                Press("Open");
                await Pick(item);
            }
            Press(button);
            return cell;
        }

        /// <summary>The plugin page on the cell, as the grid editor opens it (the cell with its container).</summary>
        public Task OpenPluginPage()
        {
            Cell.CellContainer = Container;
            return OpenPluginPage(Cell);
        }

        async Task OpenPluginPage(Cell cell)
        {
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell -= Keep;
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell += Keep;
            Page = new PluginManagementView(cell);
            // As a person does, the page is opened once the app's loading popup has gone (the app has started); a popup still
            // opening makes the navigation drop the request: ask again.
            await Until(() => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any());
            for (int i = 0; await Service<INavigationService>().ShowRGPopupAsync(Page) == null && i < 100; i++)
                await Task.Delay(100);
        }

        /// <summary>Taps a category, then one of its plugins.</summary>
        public async Task Choose(string category, string plugin)
        {
            await TapItem(0, category);
            await Pick(plugin);
        }

        public void Search(string text)
        {
            var bar = Tree(Page).OfType<SearchBar>().Single();
            bar.Text = text;
            bar.SearchCommand.Execute(bar.SearchCommandParameter);
        }

        public IEnumerable<string> Shown => Model.PluginsOfSelectedCategory.Select(p => p.Name);

        public Task Pick(string plugin) => TapItem(1, plugin);

        /// <summary>Taps the view of the item of that name in one of the page's lists (categories, plugins), once the list shows it.</summary>
        async Task TapItem(int list, string name)
        {
            Func<Xamarin.Forms.View> view = () => ((IElementController)Lists(Page)[list]).LogicalChildren.OfType<Xamarin.Forms.View>()
                .FirstOrDefault(v => v.BindingContext is PluginWorkItem item && item.Name == name);
            Assert.True(await Until(() => view() != null), name);
            Tap(view());
        }

        /// <summary>Presses a button of the plugin page.</summary>
        public void Press(string button) => ((IButtonController)Tree(Page).OfType<Button>().Single(b => b.Text == button)).SendClicked();

        /// <summary>The popup on top: the plugin's editor once Configure has opened it.</summary>
        public static PopupPage Top => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>Taps a control of the page as the platform does (its tap gesture).</summary>
        public static void Tap(Xamarin.Forms.View control) =>
            control.GestureRecognizers.OfType<TapGestureRecognizer>().First(g => g.NumberOfTapsRequired == 1).SendTapped(control);

        /// <summary>The editor's button whose bound command is the one named.</summary>
        public static ReactiveLayout EditorButton(Page editor, string command) =>
            Tree(editor).OfType<ReactiveLayout>().Single(r => r.GetBinding(ReactiveLayout.TapCommandProperty) is Binding b && b.Path.EndsWith(command));

        public static IEnumerable<Element> Tree(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Tree));

        static CollectionView[] Lists(Page page) => Tree(page).OfType<CollectionView>().ToArray();

        /// <summary>The configuration the plugin page made, once it has made it.</summary>
        public async Task<T> Configured<T>()
        {
            for (int i = 0; Created.Count == 0 && i < 100; i++) await Task.Delay(50);
            return JsonConvert.DeserializeObject<T>(Created.Single().Configurations.Single().Value);
        }

        /// <summary>Saves the plugins made since the last save, as the grid editor saves the cell's new plugins.</summary>
        public async Task Save()
        {
            var work = Service<IUnitOfWork>();
            foreach (var plugin in Created.Except(saved).ToList())
            {
                saved.Add(plugin);
                var configurations = plugin.Configurations.ToList();
                plugin.Cell = null;
                plugin.Configurations = new TableSource<Configuration>();
                await work.ExecutionPluginRepository.InsertAsync(plugin);
                foreach (var configuration in configurations)
                    await work.ConfigurationRepository.InsertAsync(configuration);
            }
            await work.CompleteAsync();
        }

        /// <summary>
        /// Saves the cell's plugins as the grid editor does, opens the player on the grid as the grids page opens it, and selects
        /// the cell there as a pointer does: it enters the cell, and the selection layer selects the cell it marks.
        /// </summary>
        public async Task<PlayerPlayStructure> RunInPlayer()
        {
            await OpenPlayer();
            await SelectCell();
            return Player;
        }

        /// <summary>Saves the cell's plugins as the grid editor does and opens the player on the grid as the grids page opens it.</summary>
        public async Task<PlayerPlayStructure> OpenPlayer()
        {
            if (PopupNavigation.Instance.PopupStack.Contains(Page))
                Press("Close");
            await Save();
            await Service<INavigationService>().NavigateTo(() => new PlayerPlayStructure(Grid.ID), Grid.ID);
            Player = (PlayerPlayStructure)MatrixHost.Program.ShownPage(Application.Current);
            await Until(() => Shape != null && Tree(Player).OfType<SelectionLayer>().Single().ItemsSource != null);
            return Player;
        }

        ShapeContainer Shape => ShapeOf(Cell);

        ShapeContainer ShapeOf(Cell cell) => Tree(Player).OfType<ShapeContainer>().FirstOrDefault(s => (s.BindingContext as CellContainer)?.ID == cell.CellContainer_ID);

        /// <summary>
        /// Touches the cell (the first one, else the one given) in the player, as the platform reports a touch to the cell's shape:
        /// the pointer enters, presses, releases.
        /// </summary>
        public async Task SelectCell(Cell cell = null)
        {
            cell ??= Cell;
            var state = Service<ICurrentStateService>();
            await state.SetCurrentCell(null);
            // The player takes no touch while it is busy (loading the grid, running a cell): a person touches the cell again.
            for (int i = 0; state.CurrentCell?.ID != cell.ID && i < 3; i++)
            {
                await Until(() => !((PlayerViewModel)Player.BindingContext).IsBusy);
                ShapeOf(cell).OnPointerEntered();
                ShapeOf(cell).OnPointerPressed();
                ShapeOf(cell).OnPointerReleased();
                await Until(() => state.CurrentCell?.ID == cell.ID, 3);
            }
        }

        public PlayerPlayStructure Player;

        /// <summary>Waits for a condition the run brings about.</summary>
        public static async Task<bool> Until(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; !condition() && i < seconds * 10; i++) await Task.Delay(100);
            return condition();
        }

        public async ValueTask DisposeAsync()
        {
            if (Player != null)
            {
                // Leaving the player, as its toolbar does, once it has appeared: a person's touch comes after the main thread's current work.
                await MatrixHost.Program.OnMainThread(() => { });
                AppViewModel.App.IsPlayer = false;
                for (int i = 0; MatrixHost.Program.ShownPage(Application.Current) is PlayerPlayStructure && i < 5; i++)
                    await Service<INavigationService>().PopAsync();
                // The player lets its controls go (the browser, the media players) in work it sends to the main thread as it
                // leaves; a person's next touch comes after that work, and so does the next job.
                await MatrixHost.Program.OnMainThread(() => { });
            }
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell -= Keep;
            foreach (var popup in PopupNavigation.Instance.PopupStack.Where(p => p == Page || p.BindingContext is ConfigurationViewModel).ToList())
                await PopupNavigation.Instance.RemovePageAsync(popup, false);
        }
    }

    [Collection("Process environment")]
    public class PluginPageTests
    {
        [Fact]
        public async Task Search_ListsThePluginsNamedSo_AndAddsTheOneChosenWithItsPlugin()
        {
            await using var job = await PluginJob.OnNewCell();
            await job.OpenPluginPage();

            job.Search("bell");
            Assert.Equal(new[] { "Bell" }, job.Shown);
            await job.Pick("Bell");
            job.Press("Add");

            // The plugin found is the one of its own category.
            Assert.Equal(AlarmConfiguration.AlarmType.Bell, (await job.Configured<AlarmConfiguration>()).SelectedAlarmType);
            Assert.Equal("PL_Matrix.Shared.Plugins.Alarm.AlarmPlugin", job.Created.Single().Plugin_ID);
        }

        [Fact]
        public async Task Multimedia_RootFolderEditor_RefusesToSaveWithNoFolder_TheFolderPickedReachesThePlayer()
        {
            await using var job = await PluginJob.Choosing("Photo and Media", "ChangeMultimediaRootFolder", "Configure");
            var editor = PluginJob.Top;
            Assert.IsType<Matrix.View.Plugins.Multimedia.ChangeMultimediaRootFolderEditorView>(editor);

            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));
            Assert.Empty(job.Created);
            Assert.Same(editor, PluginJob.Top);

            var folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("PICK_FOLDER", folder);
            try { PluginJob.Tap(PluginJob.EditorButton(editor, "ChooseFolderPickerCommand")); }
            finally { Environment.SetEnvironmentVariable("PICK_FOLDER", null); }
            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));

            Assert.Equal(folder, (await job.Configured<MultimediaConfiguration>()).RootFolder);
            Assert.NotSame(editor, PluginJob.Top);

            // The media controls take the new root folder from the plugin.
            string rootFolder = null;
            MessagingCenter.Subscribe<MultimediaPlugin, string>(this, "ChangeMultimediaRootFolder", (plugin, root) => rootFolder = root);
            try
            {
                await job.RunInPlayer();
                Assert.True(await PluginJob.Until(() => rootFolder == folder));
            }
            finally { MessagingCenter.Unsubscribe<MultimediaPlugin, string>(this, "ChangeMultimediaRootFolder"); }
        }
    }
}
