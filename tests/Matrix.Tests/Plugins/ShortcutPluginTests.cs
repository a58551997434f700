/*
 * Drives the shortcut plugin's editor and then its player through the dispatcher of the current
 * thread's core window. PressControlC feeds accelerator-key events in, and the editor learns a
 * chord from them. The test then listens on that same dispatcher for the four events the
 * configured cell sends back when it runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Matrix.Shared.Plugins.Shortcut;
using Matrix.View.Plugins.Shortcut;
using Windows.Foundation;
using Windows.UI.Core;
using Xamarin.Forms;
using Xunit;
using VirtualKey = Windows.System.VirtualKey;

namespace Matrix.Tests.Plugins
{
    /// <summary>The keys a cell sends, learned in its editor from the keyboard.</summary>
    [Collection("Process environment")]
    public class ShortcutPluginTests
    {
        /// <summary>
        /// Read once for the class. Both PressControlC and the test's listener use this one
        /// dispatcher, so events raised here are the ones the editor and the listener see.
        /// </summary>
        static readonly CoreDispatcher Window = CoreWindow.GetForCurrentThread().Dispatcher;

        /// <summary>Control+C on the keyboard: the window's key events, as the keyboard raises them.</summary>
        static void PressControlC()
        {
            // The order matters: the modifier goes down before the letter and comes up after it,
            // so the editor sees Control held while C arrives. IsKeyReleased follows the event
            // type.
            foreach (var (type, key) in new[] { (CoreAcceleratorKeyEventType.KeyDown, VirtualKey.Control), (CoreAcceleratorKeyEventType.KeyDown, VirtualKey.C),
                (CoreAcceleratorKeyEventType.KeyUp, VirtualKey.C), (CoreAcceleratorKeyEventType.KeyUp, VirtualKey.Control) })
                Window.RaiseAcceleratorKey(new AcceleratorKeyEventArgs(type, key, new CorePhysicalKeyStatus { IsKeyReleased = type == CoreAcceleratorKeyEventType.KeyUp }));
        }

        [Fact]
        public async Task Shortcut_KeysPressedInItsEditor_AreSentWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("DeviceControl", "Shortcut", "Configure");
            var editor = Assert.IsType<ShortcutEditorView>(PluginJob.Top);
            PressControlC();
            Assert.Equal("Control+C", editor.FindByName<Label>("CurrentShortcutLabel").Text);
            PluginJob.Tap(PluginJob.EditorButton(editor, "AddShortcut"));
            Assert.Equal("Control+C", (await job.Configured<ShortcutConfiguration>()).PluginWorkItemData.ActionValue);

            var sent = new List<string>();
            TypedEventHandler<CoreDispatcher, AcceleratorKeyEventArgs> heard = (window, key) => sent.Add(key.EventType + " " + key.VirtualKey);
            // The handler is removed in the finally block, so later tests on the same dispatcher
            // see no leftover listener, even if the run fails.
            Window.AcceleratorKeyActivated += heard;
            try
            {
                await job.RunInPlayer();
                // Waits until exactly four events have been recorded, then compares them in order
                // with the chord the editor stored.
                await PluginJob.Until(() => sent.Count == 4);
            }
            finally { Window.AcceleratorKeyActivated -= heard; }
            Assert.Equal(new[] { "KeyDown Control", "KeyDown C", "KeyUp C", "KeyUp Control" }, sent);
        }
    }
}
