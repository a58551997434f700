using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins.HomeAutomation;
using Matrix.Shared.Plugins.PcControl;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.Phone.Calls.CallContactHint;
using Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad;
using Windows.Foundation.Collections;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>Cells whose work the console does: the infrared remote, the browser it opens, and the AI, whose server it starts.</summary>
    [Collection("Process environment")]
    public class DevicePluginTests : IClassFixture<AppWithConsole>
    {
        /// <summary>
        /// Sent by the simulated remote while learning and expected back from the receiver; it is
        /// only compared as text, so the same string is used on both sides.
        /// </summary>
        internal const string PowerCode = "0000 006D 0022 0002";
        /// <summary>
        /// The console fixture; its Recorder path plus ".log" is where the browser test looks for
        /// the opened address.
        /// </summary>
        readonly AppWithConsole console;

        public DevicePluginTests(AppWithConsole console) { this.console = console; }

        /// <summary>What the console does when asked, sent as the app sends it, to the console the app talks to.</summary>
        internal static Task<ValueSet> Ask(ValueSet message) =>
            ConsoleLinker.Instance.Connection.SendMessageAsync(message).AsTask().ContinueWith(response => response.Result.Message);

        /// <summary>The app talks to the console that connected last: the one that stays connected.</summary>
        internal static async Task ConsoleSettled()
        {
            // Samples the connection, waits two seconds and compares. Any change starts another
            // round with the new connection, so it returns only after a full two-second window
            // with no reconnection, and it has no time limit of its own.
            for (var connection = ConsoleLinker.Instance.Connection; ; connection = ConsoleLinker.Instance.Connection)
            {
                await Task.Delay(2000);
                if (connection == ConsoleLinker.Instance.Connection) return;
            }
        }

        [Fact]
        public async Task HomeAutomation_CodeLearnedInTheEditorForTheButtonChosen_IsSentByTheInfraredWhenItsCellRuns()
        {
            var power = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Power" };
            var remote = new RemoteControl { Id = "living-room", Name = "Living room", DeviceType = HomeDevicesEnum.Tv, RemoteButtons = new ObservableCollection<GenericDeviceItem> { power } };
            // The settings hold one TV with exactly one remote, which has exactly one button, so
            // the Single calls on the editor's lists below each find one item.
            await using var job = await PluginJob.Choosing("HomeAutomation", "TV", "Configure", settings => settings.UserHomeDevices =
                new ObservableCollection<HomeDevice> { new HomeDevice { DeviceType = HomeDevicesEnum.Tv, Name = "TV", DeviceRemotesList = new ObservableCollection<RemoteControl> { remote } } });
            // Without this wait, the Ask calls below could go to a connection the app is about to
            // replace.
            await ConsoleSettled();
            var editor = PluginJob.Top;
            var remotes = PluginJob.Tree(editor).OfType<ExtendedCollectionView>().Single();
            // Selecting the only remote fills the button list; selecting its only button sets the
            // CurrentValue whose IrCode the learning fills.
            remotes.SelectedItem = remotes.ItemsSource.Single();
            var buttons = PluginJob.Tree(editor).OfType<DListView>().Single();
            buttons.SelectedItem = buttons.ItemsSource.Cast<object>().Single();

            // Learning the button's code: the remote is pointed at the receiver and pressed until the code comes (learning again
            // when it ended without one).
            var learning = (HomeAutomationViewModel)editor.BindingContext;
            // Ends once learning has stopped with the expected code, or after 50 rounds. Each
            // round lasts at least 200 ms and at most about a second, so the whole loop takes
            // roughly 10 to 50 seconds at most.
            for (int i = 0; (learning.Learning || learning.CurrentValue.IrCode != PowerCode) && i < 50; i++)
            {
                // Tapping only when not learning restarts a session that ended without a code
                // instead of interrupting one that is still running.
                if (!learning.Learning)
                    PluginJob.Tap(PluginJob.EditorButton(editor, "AcquireIrCodeCommand"));
                // A press of the remote a fifth of a second (the answer waited for a second at most).
                await Task.WhenAll(Task.WhenAny(Ask(new ValueSet { ["action"] = "transmitUirt", ["code"] = PowerCode }), Task.Delay(1000)), Task.Delay(200));
            }
            // Sending the configuration completes the job's Configured task, which is awaited for
            // the saved values.
            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));
            var configuration = await job.Configured<HomeAutomationConfiguration>();
            Assert.Equal(PowerCode, configuration.SelectedRemoteButton.Code);

            // A receiver listens while the cell runs.
            var heard = Ask(new ValueSet { ["action"] = "acquireUirt" });
            // The receiver request is already pending before the player opens, so it listens from
            // the cell's first run.
            await job.OpenPlayer();
            // Runs the cell again once a second, up to ten times, in case a send came before the
            // receiver was ready; the code is then read from the receiver's response.
            for (int i = 0; !heard.IsCompleted && i < 10; i++)
            {
                await job.SelectCell();
                await Task.WhenAny(heard, Task.Delay(1000));
            }
            Assert.Equal(PowerCode, (await heard)["code"]);
        }

        [Fact]
        public async Task Phone_SwitchedOnInTheSettings_ANumberTypedOnTheKeypadOrAContactIsCalledByItsCell_SwitchedOffNothingIs()
        {
            // NoContacts starts the user with no contacts, so the contacts saved later are the
            // only ones.
            await using var job = await PluginJob.Choosing("Contacts", "CO_AddContact", "Add", ContactsPluginTests.NoContacts);
            await ConsoleSettled();
            await job.AddCell(ContactsPluginTests.EditorType, new ContactEditorConfiguration());
            var save = await job.AddPluginCell("Contacts", "CO_SaveContact");
            var callContact = await job.AddPluginCell("Contacts", "CO_Call");
            await job.AddCell("Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad.NumericKeypad", new NumericKeypadConfiguration());
            var five = await job.AddPluginCell("Phone", "DM_5");
            var call = await job.AddPluginCell("Phone", "PM_Call");
            // If adding cells left the grid page on the popup stack, Close removes it before the
            // player opens.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(job.Page))
                job.Press("Close");

            // The numbers the phone link reports waiting to be called (no phone service connects here).
            var waiting = new ConcurrentQueue<string>();
            // Null reports are skipped, so the queue holds only the numbers actually queued for
            // calling, in order.
            EventHandler<string> reported = (helper, number) => { if (number != null) waiting.Enqueue(number); };
            try
            {
                // The user switches the phone on in the settings page; the player opened then has the phone.
                await SettingsTests.PhoneSwitched(job.User, true);
                await job.OpenPlayer();
                // Subscribed after OpenPlayer because the helper belongs to the newly opened
                // player; the first press of call, with nothing typed, must add nothing.
                AppViewModel.App.PlayerService.CurrentPhoneCallsHelper.NumberToCallOnConnectChanged += reported;
                // Nothing typed yet: the call cell sends nothing; then a number typed by the keypad's key cell is called.
                await job.SelectCell(call);
                await job.SelectCell(five);
                await job.SelectCell(five);
                await job.SelectCell(call);
                // Two presses of the 5 key build "55", which the following call press reports.
                Assert.True(await PluginJob.Until(() => waiting.Contains("55")), "reported: " + string.Join(",", waiting));
                await ContactsPluginTests.TypeContact(job, save, "Carla", "5550003", "");
                await job.SelectCell(callContact);
                Assert.True(await PluginJob.Until(() => waiting.Contains("5550003")), "reported: " + string.Join(",", waiting));

                // Switched off, neither the keypad's number nor the contact's call cell sends anything.
                await SettingsTests.PhoneSwitched(job.User, false);
                await job.OpenPlayer();
                // With the phone off the helper can be null; it is subscribed only when it exists,
                // so any call it did report would still be caught.
                if (AppViewModel.App.PlayerService.CurrentPhoneCallsHelper is { } phone)
                    phone.NumberToCallOnConnectChanged += reported;
                await job.SelectCell(five);
                await job.SelectCell(call);
                await job.SelectCell(callContact);
                // A fixed three-second pause gives any unwanted call time to be reported before
                // the final check.
                await Task.Delay(3000);
            }
            finally
            {
                // Reset in finally so later tests start with the phone off even when an assertion
                // fails.
                App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.UsePhone = false;
            }
            // The exact sequence shows that the empty first call press and every press after
            // switching off reported nothing.
            Assert.Equal(new[] { "55", "5550003" }, waiting);
        }

        [Fact]
        public async Task Phone_TheContactsCallCell_CallsTheCurrentContact_NotTheHintChosenForTheNumberTyped()
        {
            await using var job = await PluginJob.Choosing("Contacts", "CO_AddContact", "Add", ContactsPluginTests.NoContacts);
            await ConsoleSettled();
            await job.AddCell(ContactsPluginTests.EditorType, new ContactEditorConfiguration());
            var save = await job.AddPluginCell("Contacts", "CO_SaveContact");
            var callContact = await job.AddPluginCell("Contacts", "CO_Call");
            await job.AddCell("Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad.NumericKeypad", new NumericKeypadConfiguration());
            var three = await job.AddPluginCell("Phone", "DM_3");
            var hint = await job.AddCell("Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint", new CallContactHintConfiguration());
            // Gives the hint cell the list-item action that chooses a hint, so selecting it sets
            // SelectedCallContact.
            await job.AddListItemAction(hint, "SelectCallContactHint");
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(job.Page))
                job.Press("Close");
            var waiting = new ConcurrentQueue<string>();
            try
            {
                await SettingsTests.PhoneSwitched(job.User, true);
                await job.OpenPlayer();
                var phone = AppViewModel.App.PlayerService.CurrentPhoneCallsHelper;
                phone.NumberToCallOnConnectChanged += (helper, number) => { if (number != null) waiting.Enqueue(number); };
                await ContactsPluginTests.TypeContact(job, save, "Carla", "5550003", "");
                await ContactsPluginTests.TypeContact(job, save, "Dario", "5550004", "");
                // A 3 typed on the keypad: the hint shows Carla, and its cell chooses her.
                await job.SelectCell(three);
                await job.SelectCell(hint);
                // The typed 3 matches the first saved contact's number, and the hint cell chooses
                // that contact.
                Assert.True(await PluginJob.Until(() => phone.SelectedCallContact?.Number == "5550003"));
                // The contacts' call cell calls Dario, the contact last saved.
                await job.SelectCell(callContact);
                // Waits for the first report only; the check after finally requires it to be the
                // contact saved last, not the hint's.
                Assert.True(await PluginJob.Until(() => waiting.Any()));
            }
            finally
            {
                App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.UsePhone = false;
            }
            Assert.Equal(new[] { "5550004" }, waiting);
        }

        [Fact]
        public async Task RunBrowser_AddressTypedInItsEditor_IsOpenedWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("DeviceControl", "AWM_RunBrowser", "Configure");
            var editor = PluginJob.Top;
            // The editor's only text field takes the address, and the command stores it as the
            // configuration's Param.
            PluginJob.Tree(editor).OfType<Editor>().Single().Text = "https://example.org/plugin";
            PluginJob.Tap(PluginJob.EditorButton(editor, "SetRunBrowserPluginCommand"));
            Assert.Equal("https://example.org/plugin", (await job.Configured<PcControlConfiguration>()).Param);

            await job.RunInPlayer();

            // The console appends each address it opens as a line of this log; the test polls
            // until the file exists and holds the line.
            var log = console.Recorder + ".log";
            Assert.True(await PluginJob.Until(() => File.Exists(log) && File.ReadAllLines(log).Contains("https://example.org/plugin")));
        }

        /// <summary>
        /// A local server answering the Ollama API the app calls (on its own address, this machine's): the models it has, and a
        /// chat answered with the reply set, streamed a word at a time. It keeps the text of each chat's last message.
        /// </summary>
        sealed class OllamaServer : IDisposable
        {
            /// <summary>
            /// Bound only to localhost, so requests come from this machine.
            /// </summary>
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Locked when written because requests are answered concurrently on pool threads.
            /// </summary>
            public readonly List<string> Queries = new List<string>();
            /// <summary>
            /// Read when each chat is answered, so it must be set before the cell runs.
            /// </summary>
            public string Reply;

            public OllamaServer()
            {
                listener.Prefixes.Add("http://localhost:11434/");
                listener.Start();
                // Each context is answered without awaiting, so requests overlap. Exceptions,
                // including the one thrown when Dispose closes the listener, are swallowed, and
                // the loop ends once the listener stops listening.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                        try { _ = Answer(await listener.GetContextAsync()); }
                        catch (Exception) { }
                });
            }

            async Task Answer(HttpListenerContext context)
            {
                // Disposing the response at the end of Answer closes the output, which ends the
                // chunked stream.
                using var response = context.Response;
                var write = new StreamWriter(response.OutputStream) { AutoFlush = true };
                var time = "\"created_at\":\"2025-01-01T00:00:00Z\"";
                // The tags route answers with three models and fixed metadata; other paths get
                // 404.
                if (context.Request.Url.AbsolutePath == "/api/tags")
                    await write.WriteAsync("{\"models\":[" + string.Join(",", new[] { "gemma3:1b", "granite3.3:2b", "gemma3:4b" }.Select(model =>
                        $"{{\"name\":\"{model}\",\"model\":\"{model}\",\"modified_at\":\"2025-01-01T00:00:00Z\",\"size\":1,\"digest\":\"0\"}}")) + "]}");
                else if (context.Request.Url.AbsolutePath == "/api/chat")
                {
                    var chat = Newtonsoft.Json.Linq.JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                    // Only the last message's content is kept: the text the cell asked about.
                    lock (Queries) Queries.Add((string)chat["messages"].Last["content"]);
                    response.SendChunked = true;
                    // As a model does: it thinks, then writes quickly.
                    await Task.Delay(1200);
                    // The split looks ahead to whitespace, so each space stays with the following
                    // word and the chunks join back into Reply; "a b" becomes "a" and " b".
                    foreach (var word in System.Text.RegularExpressions.Regex.Split(Reply, @"(?=\s)"))
                    {
                        await Task.Delay(10);
                        // JsonConvert.ToString quotes and escapes each word; each chunk is one
                        // JSON object per line with done false.
                        await write.WriteAsync($"{{\"model\":\"{chat["model"]}\",{time},\"message\":{{\"role\":\"assistant\",\"content\":{Newtonsoft.Json.JsonConvert.ToString(word)}}},\"done\":false}}\n");
                    }
                    // An empty final message with done true tells the client that the reply is
                    // complete.
                    await write.WriteAsync($"{{\"model\":\"{chat["model"]}\",{time},\"message\":{{\"role\":\"assistant\",\"content\":\"\"}},\"done\":true,\"done_reason\":\"stop\"}}\n");
                }
                else
                    response.StatusCode = 404;
            }

            public void Dispose() => listener.Close();
        }

        [Fact]
        public async Task AICells_TranslateAndFixTheTextBar_WithTheRepliesOfTheLocalAIServer()
        {
            // Serves both AI cells below and is disposed when the test ends.
            using var ollama = new OllamaServer();
            // The user has turned the AI on in the settings.
            await using (var translate = await PluginJob.Choosing("Writing", "AI_Translate", "Configure", settings => settings.MatrixAIIsActive = true))
            {
                // The text bar added here is where the AI cell's reply appears.
                await translate.AddCell("Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", new DSymbolAreaConfiguration());
                PluginJob.Tap(PluginJob.EditorButton(PluginJob.Top, "SendConfigurationCommand"));
                ollama.Reply = "buongiorno a tutti voi che siete qui oggi con noi a parlare";
                var player = await translate.RunInPlayer();
                var entry = PluginJob.Tree(player).OfType<DSymbolArea>().Single().FindByName<Entry>("TextInputEntry");
                // Compared after trimming, with a longer limit passed to Until because the server
                // pauses before answering.
                Assert.True(await PluginJob.Until(() => entry.Text?.Trim() == "buongiorno a tutti voi che siete qui oggi con noi a parlare", 30), entry.Text);
            }
            await using (var fix = await PluginJob.Choosing("Writing", "AI_FixText", "Add"))
            {
                await fix.AddCell("Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", new DSymbolAreaConfiguration());
                ollama.Reply = "Buongiorno a tutti voi, che siete qui oggi con noi a parlare.";
                var player = await fix.RunInPlayer();
                var entry = PluginJob.Tree(player).OfType<DSymbolArea>().Single().FindByName<Entry>("TextInputEntry");
                Assert.True(await PluginJob.Until(() => entry.Text?.Trim() == "Buongiorno a tutti voi, che siete qui oggi con noi a parlare.", 30), entry.Text);
            }
            // Exactly one chat per AI cell run: the translate cell and the fix cell each sent one
            // request.
            Assert.Equal(2, ollama.Queries.Count);
        }
    }
}
