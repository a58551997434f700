using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.Enums;
using Matrix.Shared.Plugins.HomeAutomation;
using Matrix.Shared.Plugins.PcControl;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Windows.Foundation.Collections;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>Cells that drive devices: the infrared remote through the console, and the player's special controls.</summary>
    [Collection("Process environment")]
    public class DevicePluginTests
    {
        const string PowerCode = "0000 006D 0022 0002";

        /// <summary>
        /// The console the head starts (MATRIX_FULLTRUST_PROCESS) on a free port, connected to the app; disposing ends it and
        /// lets the head's listener go.
        /// </summary>
        sealed class Console : IDisposable
        {
            readonly TcpListener listener;
            readonly string program = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../009_EyeTrackingConsole/bin",
                new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48/EyeTrackingConsole.exe"));

            public Console()
            {
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", HeadTests.FreePort());
                Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", program);
                listener = MatrixHost.Program.StartHead();
            }

            public async Task Connected()
            {
                // A console that found the display busy (Xvfb between clients) is started again.
                for (int i = 0; i < 3 && !await PluginJob.Until(() => ConsoleLinker.Instance.Connection != null); i++)
                    await Windows.ApplicationModel.FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
                // The app talks to the console that connected last: the one that stays connected.
                for (var connection = ConsoleLinker.Instance.Connection; ; connection = ConsoleLinker.Instance.Connection)
                {
                    await Task.Delay(2000);
                    if (connection == ConsoleLinker.Instance.Connection) break;
                }
                Assert.NotNull(ConsoleLinker.Instance.Connection);
            }

            /// <summary>What the console does when the app asks it, sent as the app sends it.</summary>
            public Task<ValueSet> Ask(ValueSet message) =>
                ConsoleLinker.Instance.Connection.SendMessageAsync(message).AsTask().ContinueWith(response => response.Result.Message);

            public void Dispose()
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", null);
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", null);
                foreach (var process in Process.GetProcesses().Where(p => File.Exists($"/proc/{p.Id}/cmdline") && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(program)))
                    process.Kill();
                PluginJob.Until(() => ConsoleLinker.Instance.Connection == null).Wait();
            }
        }

        [Fact]
        public async Task HomeAutomation_ButtonChosenAndLearnedInTheEditor_IsSentByTheInfraredWhenItsCellRuns()
        {
            var power = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Power", Code = PowerCode };
            var remote = new RemoteControl { Id = "living-room", Name = "Living room", DeviceType = HomeDevicesEnum.Tv, RemoteButtons = new ObservableCollection<GenericDeviceItem> { power } };
            using var job = await PluginJob.Choosing("HomeAutomation", "TV", "Configure", settings => settings.UserHomeDevices =
                new ObservableCollection<HomeDevice> { new HomeDevice { DeviceType = HomeDevicesEnum.Tv, Name = "TV", DeviceRemotesList = new ObservableCollection<RemoteControl> { remote } } });
            using var console = new Console();
            await console.Connected();
            var editor = PluginJob.Top;
            var remotes = PluginJob.Tree(editor).OfType<ExtendedCollectionView>().Single();
            remotes.SelectedItem = remotes.ItemsSource.Single();
            var buttons = PluginJob.Tree(editor).OfType<DListView>().Single();
            buttons.SelectedItem = buttons.ItemsSource.Cast<object>().Single();

            // Learning the button's code: the remote is pointed at the receiver and pressed until the code comes (learning again
            // when it ended without one).
            var learning = (HomeAutomationViewModel)editor.BindingContext;
            for (int i = 0; (learning.Learning || learning.CurrentValue.IrCode != PowerCode) && i < 50; i++)
            {
                if (!learning.Learning)
                    PluginJob.Tap(PluginJob.EditorButton(editor, "AcquireIrCodeCommand"));
                await Task.WhenAny(console.Ask(new ValueSet { ["action"] = "transmitUirt", ["code"] = PowerCode }), Task.Delay(200));
            }
            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));
            var configuration = await job.Configured<HomeAutomationConfiguration>();
            Assert.Equal(PowerCode, configuration.IrCode);
            Assert.Equal(PowerCode, configuration.SelectedRemoteButton.Code);

            // A receiver listens while the cell runs.
            var heard = console.Ask(new ValueSet { ["action"] = "acquireUirt" });
            await job.OpenPlayer();
            for (int i = 0; !heard.IsCompleted && i < 10; i++)
            {
                await job.SelectCell();
                await Task.WhenAny(heard, Task.Delay(1000));
            }
            Assert.Equal(PowerCode, (await heard)["code"]);
        }

        [Fact]
        public async Task AllowAccessToSpecialControls_ChosenOnThePluginPage_OpensThemToInputWhenItsCellRuns()
        {
            using var job = await PluginJob.Choosing("EyeTracker", "ET_AllowAccessToSpecialIControls", "Add");
            Assert.Equal("ET_AllowAccessToSpecialIControls", (await job.Configured<PcControlConfiguration>()).PluginWorkItemData.ActionValue);

            await job.OpenPlayer();
            var closed = AppViewModel.App.PlayerVM.SpecialIControlsInputTransparent;
            await job.SelectCell();

            Assert.True(await PluginJob.Until(() => AppViewModel.App.PlayerVM.SpecialIControlsInputTransparent != closed));
        }
    }
}
