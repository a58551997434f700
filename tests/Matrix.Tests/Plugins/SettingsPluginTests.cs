using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>The alarm and the player's own settings, chosen for a cell and run by it in the player.</summary>
    [Collection("Process environment")]
    public class SettingsPluginTests
    {
        [Fact]
        public async Task Alarm_ChosenOnThePluginPage_RingsWhenItsCellRuns()
        {
            using var job = await PluginJob.Choosing("Alarms", "Ring", "Add");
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
            using var job = await PluginJob.Choosing("MatrixSettings", "MatrixSettings_SelectionPause", "Configure");
            var editor = PluginJob.Top;
            PluginJob.Tree(editor).OfType<Picker>().Single().SelectedItem = PluginExecutionModes.Activate;
            PluginJob.Tap(PluginJob.EditorButton(editor, "SetSelectionPauseCommand"));

            Assert.Equal(PluginExecutionModes.Activate, (await job.Configured<MatrixSettingsConfiguration>()).PluginExecutionMode);
            Assert.Contains("-MatrixSettings_SelectionPause_ManagePause-", job.Cell.PluginTags);
            await job.RunInPlayer();

            Assert.True(await PluginJob.Until(() => AppViewModel.App.PlayerVM.IsPauseActive));
        }
    }
}
