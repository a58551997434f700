using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins.Jump;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Xamarin.Forms;
using Xunit;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>Cells that move the player: to the structure's home grid, and the browser to the address typed (one of another app to that app).</summary>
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

        [Fact]
        public async Task NavigateTo_ChosenOnThePluginPage_TakesTheBrowserToTheAddressTyped_AndAMailAddressToTheLauncher()
        {
            await using var job = await PluginJob.Choosing("Navigation", "BP_NavigateTo", "Add");
            await job.AddCell("Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser", new DBrowserConf());
            await job.Configured<Matrix.Shared.Plugins.Browser.BrowserConfiguration>();

            var player = await job.OpenPlayer();
            // The platform has given the browser shown its renderer, which prepares it once its web view has started (the search
            // bar's command set, the plugins' messages subscribed); the address is typed in its bar.
            var browser = PluginJob.Tree(player).OfType<DBrowser>().Single();
            await PluginJob.Until(() => browser.LastPlatformRendererInstance != null);
            Assert.True(await PluginJob.Until(() => browser.UpperSearchBar.SearchCommand != null));
            browser.UpperSearchBar.Text = "www.example.org";
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => browser.BrowserVM.CurrentUri == "https://www.example.org/"), "uri " + browser.BrowserVM.CurrentUri);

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
