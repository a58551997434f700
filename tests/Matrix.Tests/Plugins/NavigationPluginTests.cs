using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins.Jump;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Xunit;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>Cells that move the player: to the structure's home grid, and the browser to the address typed.</summary>
    [Collection("Process environment")]
    public class NavigationPluginTests
    {
        [Fact]
        public async Task JumpToHome_ChosenOnThePluginPage_TakesThePlayerToTheStartingGrid()
        {
            using var job = await PluginJob.Choosing("Jumps", "JumpToHome", "Add");
            var home = await App.Container.Resolve<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "H-" + job.Grid.ID, Name = "Home", Structure_ID = job.Structure.ID, IsStartingGrid = true });
            Assert.Equal("JumpToHome", (await job.Configured<JumpConfiguration>()).PluginWorkItemData.ActionType);

            await job.RunInPlayer();

            Assert.True(await PluginJob.Until(() => App.Container.Resolve<ICurrentStateService>().CurrentGrid?.ID == home.ID));
        }

        [Fact]
        public async Task NavigateTo_ChosenOnThePluginPage_TakesTheBrowserToTheAddressTyped()
        {
            using var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add");
            await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
            await job.Configured<Matrix.Shared.Plugins.Browser.BrowserConfiguration>();

            var player = await job.OpenPlayer();
            // The platform gives the browser shown its renderer; the address is typed in its bar.
            var browser = PluginJob.Tree(player).OfType<DBrowser>().Single();
            Assert.NotNull(browser.GetOrCreateRenderer());
            await PluginJob.Until(() => browser.LastPlatformRendererInstance != null);
            browser.UpperSearchBar.Text = "www.example.org";
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.example.org/"), "uri " + browser.BrowserVM.CurrentUri);
        }

        [Fact]
        public async Task HomePage_SavedOnTheSettingsWebTab_IsOpenedByItsCellInTheBrowser()
        {
            using var job = await PluginJob.Choosing("Navigation", "BP_HomePage", "Add");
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
            Assert.NotNull(browser.GetOrCreateRenderer());
            await PluginJob.Until(() => browser.LastPlatformRendererInstance != null);
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://example.org/home"), "uri " + browser.BrowserVM.CurrentUri);
        }
    }
}
