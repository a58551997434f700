using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.View.Plugins.Jump;
using Matrix.View.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>Cells that move the player: to the structure's home grid, to a grid or set chosen in the jump editors, and the browser to the address typed (one of another app to that app).</summary>
    [Collection("Process environment")]
    public class NavigationPluginTests
    {
        [Fact]
        public async Task JumpToHome_ChosenOnThePluginPage_TakesThePlayerToTheStartingGrid()
        {
            await using var job = await PluginJob.Choosing("Jumps", "JumpToHome", "Add");
            var home = await App.Container.Resolve<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "H-" + job.Grid.ID, Name = "Home", Structure_ID = job.Structure.ID, IsStartingGrid = true });
            Assert.Equal("JumpToHome", (await job.Configured<JumpConfiguration>()).PluginWorkItemData.ActionType);

            await job.RunInPlayer();

            Assert.True(await PluginJob.Until(() => App.Container.Resolve<ICurrentStateService>().CurrentGrid?.ID == home.ID));
        }

        /// <summary>What a person sees of the popup: a hidden view, and all in it, count as absent.</summary>
        static IEnumerable<Element> Seen(Element root) => root is VisualElement view && !view.IsVisible ? Enumerable.Empty<Element>()
            : new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Seen));

        /// <summary>The tile the popup shows for the grid or set of that name, once it shows it.</summary>
        static async Task<Xamarin.Forms.View> Tile(PopupPage editor, string name)
        {
            Func<Xamarin.Forms.View> tile = () => Seen(editor).OfType<Xamarin.Forms.View>().FirstOrDefault(v => v.GestureRecognizers.Any()
                && ((v.BindingContext as Grid)?.Name ?? (v.BindingContext as StructureSet)?.Name) == name);
            Assert.True(await PluginJob.Until(() => tile() != null), name + " not shown");
            return tile();
        }

        /// <summary>Taps the button the popup shows with that text, once it is enabled.</summary>
        static async Task Press(PopupPage editor, string text)
        {
            var button = Seen(editor).OfType<ReactiveLayout>().Single(b => b.Text == text);
            Assert.True(await PluginJob.Until(() => button.IsEnabled), text + " disabled");
            PluginJob.Tap(button);
        }

        /// <summary>
        /// On a new cell of the grid in the editor, the plugin's editor opened with Configure from the plugin page's Jumps list and
        /// closed with Cancel, which stores nothing; then opened again.
        /// </summary>
        static async Task<PluginJob> ConfigureAfterCancel<T>(GridEditorView editor, string plugin) where T : PopupPage
        {
            var job = await TextEditorTests.OpenPluginPageOnNewCell(editor, 0);
            var cell = ((Matrix.ViewModels.GridEditorViewModel)editor.BindingContext).SelectedCell;
            for (int i = 0; ; i++)
            {
                await job.Choose("Jumps", plugin);
                job.Press("Configure");
                T opened = null;
                Assert.True(await PluginJob.Until(() => (opened = PluginJob.Top as T) != null && SettingsTests.Idle));
                if (i == 1) return job;
                await Press(opened, "Cancel");
                Assert.True(await PluginJob.Until(() => PluginJob.Top == job.Page && SettingsTests.Idle));
                Assert.Empty(cell.ExecutionPlugins);
            }
        }

        /// <summary>The jump stored on the cell, the grid saved with the editor's button and played from it, and the cell touched there.</summary>
        /// <summary>Once the editor is idle with no popup, its save button, then its play button.</summary>
        internal static async Task SaveAndPlay(GridEditorView editor)
        {
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle && !PopupNavigation.Instance.PopupStack.Any()));
            PluginJob.Tap(editor.FindByName<ReactiveLayout>("SaveButton"));
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle && !PopupNavigation.Instance.PopupStack.Any()));
            PluginJob.Tap(EditorTests.Button(editor, editor, "PlayCurrentGrid"));
        }

        static async Task<PluginJob> SaveAndTouchInThePlayer(GridEditorView editor, PluginJob job)
        {
            var model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            // As a person does, the plugin page, if still open, is closed once the editor has gone.
            Assert.True(await PluginJob.Until(() => model.SelectedCell?.ExecutionPlugins?.Count == 1 && SettingsTests.Idle
                && !PopupNavigation.Instance.PopupStack.Any(p => p.BindingContext is JumpPluginConfigurationViewModel)));
            var container = model.SelectedCellContainer;
            if (PopupNavigation.Instance.PopupStack.Contains(job.Page))
                job.Press("Close");
            await SaveAndPlay(editor);
            var player = new PluginJob { Container = container, Cell = new Cell { ID = container.DisplayedCellID, CellContainer_ID = container.ID } };
            Assert.True(await PluginJob.Until(() => (player.Player = MatrixHost.Program.ShownPage(Application.Current) as PlayerPlayStructure) != null
                && PluginJob.Tree(player.Player).OfType<ShapeContainer>().Any(s => (s.BindingContext as CellContainer)?.ID == container.ID)));
            await player.SelectCell();
            return player;
        }

        [Fact]
        public async Task JumpToGrid_ShowsTheSetsGrids_TheOneTappedIsStoredByDone_AndTheCellsTouchShowsIt()
        {
            var grids = await EditorTests.OpenGridsPage();
            PluginJob.Tap(grids.FindByName<ReactiveLayout>("AddGridButton"));
            var add = await EditorTests.Popup<AddGridPopup>(grids);
            add.FindByName<Entry>("NameTextBox").Text = "Second";
            PluginJob.Tap(add.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            var editor = await EditorTests.Edit(grids, "Grid 1");
            await using var job = await ConfigureAfterCancel<JumpToGridEditorView>(editor, "JumpToGrid");
            var jump = PluginJob.Top;

            PluginJob.Tap(await Tile(jump, "Second"));
            await Press(jump, "Done");

            await using var player = await SaveAndTouchInThePlayer(editor, job);
            Assert.True(await PluginJob.Until(() => App.Container.Resolve<ICurrentStateService>().CurrentGrid?.Name == "Second"));
        }

        [Fact]
        public async Task JumpToStructure_ListsTheOtherSets_TheOneTappedIsStoredByForwardDirectAndDone_EditedShowsItChosen_AndTheCellsTouchOpensIt()
        {
            var sets = await EditorTests.OpenSetsPage();
            await EditorTests.AddSet(sets, "Set");
            await EditorTests.AddSet(sets, "Other");
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(sets), "Grid 1");
            await using var job = await ConfigureAfterCancel<JumpToStructureEditorView>(editor, "JumpToStructure");
            var jump = PluginJob.Top;

            var other = await Tile(jump, "Other");
            PluginJob.Tap(other);
            await Press(jump, "Forward");
            // Direct checked: the platform hands a tap to each of the box's tap recognizers.
            var box = Seen(jump).OfType<DCheckBox>().Single().FindByName<ThicknedFrame>("CheckBox");
            foreach (var tap in box.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(box);
            await Press(jump, "Done");

            // The jump's row in the cell's actions list clicked, as the platform reports a row click, and its edit button pressed: its
            // editor shows the set chosen.
            var set = (StructureSet)other.BindingContext;
            var model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            Assert.True(await PluginJob.Until(() => model.SelectedCell?.ExecutionPlugins?.Count == 1 && SettingsTests.Idle && PluginJob.Top == job.Page));
            job.Press("Close");
            var actions = editor.FindByName<CustomListView>("CellPluginsListView");
            var row = (ViewCell)actions.TemplatedItems[0];
            ((IListViewController)actions).NotifyRowTapped(0, row);
            PluginJob.Tap(PluginJob.Tree(row.View).OfType<ReactiveLayout>().Single(b => b.IsVisible && b.TapCommand == model.ShowExecutionPluginConfigInfoCommand));
            JumpToStructureEditorView edit = null;
            Assert.True(await PluginJob.Until(() => (edit = PluginJob.Top as JumpToStructureEditorView) != null && SettingsTests.Idle));
            var list = Seen(edit).OfType<DListView>().Single();
            await PluginJob.Until(() => (list.SelectedItem as StructureSet)?.ID == set.ID);
            Assert.Equal("Other", (list.SelectedItem as StructureSet)?.Name);
            await Press(edit, "Cancel");
            Assert.True(await PluginJob.Until(() => PluginJob.Top == null && SettingsTests.Idle));

            await using var player = await SaveAndTouchInThePlayer(editor, job);
            Assert.True(await PluginJob.Until(() => App.Container.Resolve<ICurrentStateService>().CurrentStructureSet?.ID == set.ID));
        }

        [Fact]
        public async Task NavigateTo_ChosenOnThePluginPage_TakesTheBrowserToTheAddressTyped_AndAMailAddressToTheLauncher()
        {
            await using var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add");
            await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
            await job.Configured<Matrix.Shared.Plugins.Browser.BrowserConfiguration>();
            var search = await job.AddPluginCell("Navigation", "BP_SearchFromSearchBar");

            var player = await job.OpenPlayer();
            // The platform has given the browser shown its renderer, which prepares it once its web view has started (the search
            // bar's command set, the plugins' messages subscribed); the address is typed in its bar.
            var browser = PluginJob.Tree(player).OfType<DBrowser>().Single();
            await PluginJob.Until(() => browser.LastPlatformRendererInstance != null);
            Assert.True(await PluginJob.Until(() => browser.UpperSearchBar.SearchCommand != null));
            browser.UpperSearchBar.Text = "www.example.org";
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.example.org/"), "uri " + browser.BrowserVM.CurrentUri);

            // Text that is no address is searched, by this cell and by a search cell, its & # + kept in the query.
            browser.UpperSearchBar.Text = "a&b #c+d";
            await job.SelectCell();
            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri.EndsWith("?q=a%26b+%23c%2Bd")), "uri " + browser.BrowserVM.CurrentUri);
            browser.UpperSearchBar.Text = "c# & c++";
            await job.SelectCell(search);
            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri.EndsWith("?q=c%23+%26+c%2B%2B")), "uri " + browser.BrowserVM.CurrentUri);

            // A mail address is handed to the system's launcher, which opens it in the default browser (BROWSER).
            var launched = AppWithConsole.NewRecorder();
            Environment.SetEnvironmentVariable("BROWSER", launched);
            try
            {
                browser.UpperSearchBar.Text = "mailto:someone@example.org";
                await job.SelectCell();
                Assert.True(await PluginJob.Until(() => File.Exists(launched + ".log") && File.ReadAllText(launched + ".log").EndsWith("\n")));
                Assert.Equal("mailto:someone@example.org\n", File.ReadAllText(launched + ".log"));
            }
            finally { Environment.SetEnvironmentVariable("BROWSER", null); }
        }

        [Fact]
        public async Task GoToSearchBar_FocusesTheBrowsersBar_AndABrowserInTheNextPlayerNavigates()
        {
            await using (var job = await PluginJob.Choosing("Navigation", "BP_GoToSearchBar", "Add"))
            {
                await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
                var player = await job.OpenPlayer();
                var browser = PluginJob.Tree(player).OfType<DBrowser>().Single();
                await PluginJob.Until(() => browser.LastPlatformRendererInstance != null);
                Assert.False(browser.UpperSearchBar.IsFocused);
                await job.SelectCell();
                Assert.True(await PluginJob.Until(() => browser.UpperSearchBar.IsFocused));
            }

            // The player is closed; the next one has a browser of its own.
            await using (var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add"))
            {
                await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
                var browser = PluginJob.Tree(await job.OpenPlayer()).OfType<DBrowser>().Single();
                Assert.True(await PluginJob.Until(() => browser.LastPlatformRendererInstance != null), "no renderer");
                browser.UpperSearchBar.Text = "www.example.net";
                // The new web view takes a moment to start: until it has, a person sees nothing happen and touches the cell again.
                for (int i = 0; browser.BrowserVM.CurrentUri != "https://www.example.net/" && i < 5; i++)
                {
                    await job.SelectCell();
                    await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.example.net/", 3);
                }
                Assert.Equal("https://www.example.net/", browser.BrowserVM.CurrentUri);
            }
        }
    }
}
