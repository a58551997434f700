using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Matrix.View.Popup;
using Matrix.View.Popup.Settings.Views.Web;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Xunit;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>
    /// The alarm and the player's own settings, chosen for a cell and run by it in the player; the browser's home page, web settings
    /// and favorite websites from the settings page; the browser's search area typed into and searched.
    /// </summary>
    [Collection("Process environment")]
    public class SettingsPluginTests
    {
        [Fact]
        public async Task Alarm_ChosenOnThePluginPage_RingsWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("Alarms", "Ring", "Add");
            Assert.Equal(AlarmConfiguration.AlarmType.Ring, (await job.Configured<AlarmConfiguration>()).SelectedAlarmType);

            // The alarm sounds are downloaded into the app's folder.
            var sounds = Directory.CreateDirectory(Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "Alarms"));
            File.WriteAllText(Path.Combine(sounds.FullName, "ring.mp3"), "ring");
            var alarm = DependencyService.Get<IAlarm>();
            var sound = (Windows.Media.Playback.MediaPlayer)alarm.GetType().GetProperty("mediaPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(alarm);
            var played = false;
            sound.MediaOpened += (player, e) => played = true;

            await job.RunInPlayer();

            Assert.True(await PluginJob.Until(() => played));
        }

        [Fact]
        public async Task SelectionPause_ConfiguredToActivate_PausesThePlayerWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("MatrixSettings", "MatrixSettings_SelectionPause", "Configure");
            var editor = PluginJob.Top;
            PluginJob.Tree(editor).OfType<Picker>().Single().SelectedItem = PluginExecutionModes.Activate;
            PluginJob.Tap(PluginJob.EditorButton(editor, "SetSelectionPauseCommand"));

            Assert.Equal(PluginExecutionModes.Activate, (await job.Configured<MatrixSettingsConfiguration>()).PluginExecutionMode);
            Assert.Contains("-MatrixSettings_SelectionPause_ManagePause-", job.Cell.PluginTags);
            await job.RunInPlayer();

            Assert.True(await PluginJob.Until(() => AppViewModel.App.PlayerVM.IsPauseActive));
        }

        [Fact]
        public async Task HomePage_SavedOnTheSettingsWebTab_IsOpenedByItsCellInTheBrowser()
        {
            await using var job = await PluginJob.Choosing("Navigation", "BP_HomePage", "Add");
            await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
            // The settings page, as the editor's toolbar opens it: the address typed on its Web tab, saved as it closes.
            var settings = new SettingsPopup();
            await App.Container.Resolve<INavigationService>().ShowRGPopupAsync(settings);
            Assert.True(await PluginJob.Until(() => PluginJob.Top == settings && SettingsTests.Get(settings.BindingContext, "CurrentUserSettings") != null && SettingsTests.Idle));
            PluginJob.Tree(SettingsTests.Tab(settings, "Web")).OfType<Entry>()
                .Single(e => e.GetBinding(Entry.TextProperty) is Binding b && b.Path == "CurrentUserSettings.HomePage").Text = "https://example.org/home";
            SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            Assert.True(await PluginJob.Until(() => PluginJob.Top != settings));

            var player = await job.OpenPlayer();
            var browser = PluginJob.Tree(player).OfType<DBrowser>().Single();
            // The platform has given the browser shown its renderer, which prepares it once its web view has started.
            Assert.True(await PluginJob.Until(() => browser.LastPlatformRendererInstance != null && browser.UpperSearchBar.SearchCommand != null));
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://example.org/home"), "uri " + browser.BrowserVM.CurrentUri);
        }

        /// <summary>
        /// The settings page, as the editor's toolbar opens it: on its Web tab the filters' mode picked and each site added with an Add
        /// button (its address typed in the site's popup, Done); saved as it closes.
        /// </summary>
        static async Task WebTabSet(AccessMode mode, params (string add, string site)[] sites)
        {
            var settings = new SettingsPopup();
            await App.Container.Resolve<INavigationService>().ShowRGPopupAsync(settings);
            Assert.True(await PluginJob.Until(() => PluginJob.Top == settings && SettingsTests.Get(settings.BindingContext, "CurrentUserSettings") != null && SettingsTests.Idle));
            var web = SettingsTests.Tab(settings, "Web");
            SettingsTests.Named<Picker>(web, "WebFiltersAccessModePicker").SelectedItem = mode;
            foreach (var (add, site) in sites)
            {
                SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(web, add));
                var popup = await EditorTests.Popup<CreateWebsitePopup>(MatrixHost.Program.ShownPage(Application.Current));
                SettingsTests.Tree(popup).OfType<Entry>().Single(e => e.GetBinding(Entry.TextProperty) is Binding b && b.Path == "WebsiteUri").Text = site;
                SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(popup, "DoneReactiveLayout"));
                Assert.True(await PluginJob.Until(() => SettingsTests.Tree(web).Any(e => e.BindingContext is WebsitesInfo w && w.WebsiteUri == site)), site);
            }
            SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            Assert.True(await PluginJob.Until(() => PluginJob.Top != settings));
        }

        /// <summary>The browser of the job's player, once its renderer has prepared it.</summary>
        static async Task<DBrowser> Browser(PluginJob job)
        {
            var browser = PluginJob.Tree(await job.OpenPlayer()).OfType<DBrowser>().Single();
            Assert.True(await PluginJob.Until(() => browser.LastPlatformRendererInstance != null && browser.UpperSearchBar.SearchCommand != null));
            return browser;
        }

        /// <summary>The site typed in the browser's bar and the navigate cell touched: whether the browser then shows its access-denied view, or the site.</summary>
        static async Task<bool> Typed(PluginJob job, DBrowser browser, string site, bool denied)
        {
            browser.UpperSearchBar.Text = site;
            await job.SelectCell();
            return await PluginJob.Until(() => denied ? browser.ErrorView != null && browser.BrowserVM.CurrentUri == site
                : browser.ErrorView == null && browser.BrowserVM.CurrentUri == "https://" + site + "/");
        }

        /// <summary>The user agent of the web view the browser shows.</summary>
        static string Agent(DBrowser browser) =>
            ((Microsoft.UI.Xaml.Controls.WebView2)((NativeViewWrapper)browser.IControlView.Content).NativeElement).CoreWebView2.Settings.UserAgent;

        [Fact]
        public async Task WebFiltersAndMobileSites_SetOnTheSettingsWebTab_AreFollowedByTheBrowser()
        {
            await HeadTests.SharedApp.Value;
            var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Web " + Guid.NewGuid().ToString("N"), UserSettings = JsonConvert.SerializeObject(new UserSettings()) });
            await PluginJob.MakeFolders(user);
            // Block mode with one site listed (typed without its scheme); a mobile site (typed with it).
            await using (var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add", user: user))
            {
                await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
                await WebTabSet(AccessMode.Block, ("AddFilteredWebsiteButton", "www.example.com"), ("AddMobileWebsiteButton", "https://www.example.net/"));
                var browser = await Browser(job);
                Assert.True(await Typed(job, browser, "www.example.com", denied: true), "blocked " + browser.BrowserVM.CurrentUri);
                Assert.True(await Typed(job, browser, "www.example.net", denied: false), "mobile " + browser.BrowserVM.CurrentUri);
                Assert.Contains("Mobile", Agent(browser));
                Assert.True(await Typed(job, browser, "www.example.org", denied: false), "other " + browser.BrowserVM.CurrentUri);
                Assert.DoesNotContain("Mobile", Agent(browser));
            }
            // Allow mode: only the listed site.
            await using (var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add", user: user))
            {
                await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
                await WebTabSet(AccessMode.Allow);
                var browser = await Browser(job);
                Assert.True(await Typed(job, browser, "www.example.org", denied: true), "not listed " + browser.BrowserVM.CurrentUri);
                Assert.True(await Typed(job, browser, "www.example.com", denied: false), "listed " + browser.BrowserVM.CurrentUri);
            }
        }

        [Fact]
        public async Task FavoriteCells_ShowTheWebTabsFavorites_PagedByNextAndPrevious_AndTheOneTouchedOpensInTheBrowser()
        {
            await HeadTests.SharedApp.Value;
            const string Favorite = "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview";
            foreach (var sites in new[] { new[] { "www.example.com", "www.example.net", "www.example.org" }, new[] { "www.example.com", "www.example.net" } })
            {
                var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Web " + Guid.NewGuid().ToString("N"), UserSettings = JsonConvert.SerializeObject(new UserSettings()) });
                await PluginJob.MakeFolders(user);
                await using var job = await PluginJob.Choosing("Navigation", "ShowNextFavoriteWebsites", "Add", user: user);
                var previous = await job.AddPluginCell("Navigation", "ShowPreviousFavoriteWebsites");
                await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
                var favorites = new[] { await job.AddCell(Favorite, new FavoriteWebsitePreviewConfiguration()), await job.AddCell(Favorite, new FavoriteWebsitePreviewConfiguration()) };
                // Each favorite cell gets the default action the grid editor gives it as the control is put on it.
                foreach (var cell in favorites)
                    App.Container.Resolve<PluginsManager>().AddListItemIControlDefaultPlugin(cell, Favorite);
                await WebTabSet(AccessMode.Block, sites.Select(site => ("AddFavoriteWebsiteButton", site)).ToArray());
                var browser = await Browser(job);
                Func<string> shown = () => string.Join(" ", favorites.Select(c => (PluginJob.Tree(job.Player).Select(e => e.BindingContext).OfType<FavoriteWebsitePreviewViewModel>()
                    .FirstOrDefault(m => m.Current?.Cell_ID == c.ID)?.CurrentValue?.AssociatedItem as WebsitesInfo)?.WebsiteUri));
                var firstTwo = sites[0] + " " + sites[1];
                Assert.True(await PluginJob.Until(() => shown() == firstTwo), shown());
                // Three: Next shows the third, Previous the first two again; two: Previous, then Next, keep both shown.
                foreach (var (cell, expected) in sites.Length == 3 ? new[] { (job.Cell, sites[2] + " "), (previous, firstTwo) } : new[] { (previous, firstTwo), (job.Cell, firstTwo) })
                {
                    await job.SelectCell(cell);
                    Assert.True(await PluginJob.Until(() => shown() == expected), shown());
                }
                await job.SelectCell(favorites[1]);
                Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://" + sites[1] + "/"), "uri " + browser.BrowserVM.CurrentUri);
            }
        }

        [Fact]
        public async Task LetterCells_TypeIntoTheBrowsersSearchArea_WhoseTextTheYouTubeSearchCellSearches()
        {
            // A browser and a jump cell to a second grid (the content-types popup keeps a browser and a search area off one grid)
            // that holds the search area, the letter cells C, A, T and a YouTube search cell chosen on the plugin page.
            await using var job = await PluginJob.OnNewCell();
            var second = await App.Container.Resolve<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "S-" + job.Grid.ID, Name = "Search", Structure_ID = job.Structure.ID, Rows = 1, Columns = 10 });
            // The jump the JumpToGrid editor stores on the cell as its Done does (a grid chosen).
            var jump = App.Container.Resolve<IExecutionPluginService>().GenerateDefault("PL_Matrix.Shared.Plugins.Jump.JumpPlugin", job.Cell.ID);
            var editor = new JumpPluginConfigurationViewModel(App.Container.Resolve<INavigationService>(), App.Container.Resolve<IConfigurationService>());
            editor.Init();
            jump.Configurations.Add(await editor.SetConfiguration(jump, new PluginWorkItem { Name = "JumpToGrid", WorkItemType = PluginWorkItem.WorkItemTypeEnum.Config }, job.Cell));
            editor.CurrentValue.JumpInfo.JumpType = JumpType.ToGrid;
            editor.CurrentValue.JumpInfo.TargetIdsList["Grid"] = second.ID;
            editor.SendConfiguration();
            job.Created.Add(jump);
            await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
            await job.AddCell("Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea", new BrowserSearchAreaConfiguration(), second);
            var letters = new[] { await job.AddPluginCell("Writing", "Letters", "C", second), await job.AddPluginCell("Writing", "Letters", "A", second), await job.AddPluginCell("Writing", "Letters", "T", second) };
            var search = await job.AddPluginCell("Social", "YouTube", "YT_StartSearch", second);
            var symbols = new[] { await job.AddPluginCell("Writing", "Symbols", "&", second), await job.AddPluginCell("Writing", "Symbols", "#", second), await job.AddPluginCell("Writing", "Symbols", "+", second) };
            var browser = await Browser(job);

            var first = job.Player;
            await job.SelectCell();
            // The player shown for the second grid, once the search area's renderer has put its editor in it.
            Func<BrowserSearchArea> area = () => PluginJob.Tree(job.Player).OfType<BrowserSearchArea>().SingleOrDefault();
            Assert.True(await PluginJob.Until(() => (job.Player = (View.Player.PlayerPlayStructure)MatrixHost.Program.ShownPage(Application.Current)) != first && area()?.MainGrid.Children.Count > 0));
            foreach (var letter in letters)
                await job.SelectCell(letter);
            // Once each, in order; after the first letter the search area's shift is Normal: lower case.
            Assert.True(await PluginJob.Until(() => area().CurrentText == "cat"), area().CurrentText);
            await job.SelectCell(search);
            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.youtube.com/results?search_query=" + area().CurrentText), "uri " + browser.BrowserVM.CurrentUri);

            // & # + typed after it are kept in the query.
            foreach (var symbol in symbols)
                await job.SelectCell(symbol);
            Assert.True(await PluginJob.Until(() => area().CurrentText == "cat&#+"), area().CurrentText);
            await job.SelectCell(search);
            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.youtube.com/results?search_query=cat%26%23%2B"), "uri " + browser.BrowserVM.CurrentUri);
        }
    }
}
