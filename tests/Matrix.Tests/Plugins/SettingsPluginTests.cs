using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>The alarm and the player's own settings, chosen for a cell and run by it in the player; the browser's home page from the settings page.</summary>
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
    }
}
