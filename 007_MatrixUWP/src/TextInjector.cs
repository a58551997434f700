using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Windows.System;
using Windows.UI.Input.Preview.Injection;

namespace Matrix.UWP
{
    /// <summary>
    /// Types into the window that has the focus: text as characters, edit commands ("CursorRight", "Enter") and shortcuts
    /// ("Control", "C") as keys; a Shift cell's "&lt;mode&gt;Shift" ("ChangeShift", "ActivateShift", "BlockShift", "DeactivateShift")
    /// sets the player's shift state and types nothing. Injection
    /// needs the input-injection capability; without it (InputInjector.TryCreate gives null) nothing is typed.
    /// </summary>
    public class TextInjector : ItextInjector
    {
        static readonly Dictionary<string, VirtualKey> EditKeys = new Dictionary<string, VirtualKey>
        {
            ["CursorLeft"] = VirtualKey.Left, ["CursorRight"] = VirtualKey.Right, ["CursorUp"] = VirtualKey.Up, ["CursorDown"] = VirtualKey.Down,
            ["Backspace"] = VirtualKey.Back, ["Del"] = VirtualKey.Delete, ["Ctrl"] = VirtualKey.Control, ["Alt"] = VirtualKey.Menu, ["Win"] = VirtualKey.LeftWindows,
        };

        readonly InputInjector injector = InputInjector.TryCreate();

        public PluginExecutionState CurrentShiftKeyState => AppViewModel.App.PlayerService.CurrentShiftKeyState;

        public Task Inject(string text, string actionType)
        {
            if (text.EndsWith("Shift") && Enum.TryParse(text.Substring(0, text.Length - 5), out AdvancedPluginExecutionModes shift))
            {
                if (shift == AdvancedPluginExecutionModes.Change) AppViewModel.App.PlayerService.IncrementCurrentShiftKeyState();
                else AppViewModel.App.PlayerService.SetCurrentShiftKeyState(shift == AdvancedPluginExecutionModes.Activate ? PluginExecutionState.OneTime
                    : shift == AdvancedPluginExecutionModes.Block ? PluginExecutionState.Blocked : PluginExecutionState.Disabled);
            }
            else if (actionType == "EditText" && Key(text) is VirtualKey key)
                Send(Down(key), Up(key));
            else
                Send(text.SelectMany(c => new[] { Character(c, false), Character(c, true) }).ToArray());
            return Task.CompletedTask;
        }

        /// <summary>Presses the keys in order and releases them in reverse, as a chord; an unknown key name sends nothing.</summary>
        public Task PlatformBasedInjectShortcutAsync(string[] shortcut)
        {
            var keys = shortcut.Select(k => Key(k.Trim())).ToList();
            if (keys.All(k => k != null))
                Send(keys.Select(k => Down(k.Value)).Concat(keys.AsEnumerable().Reverse().Select(k => Up(k.Value))).ToArray());
            return Task.CompletedTask;
        }

        /// <summary>Selection follows the cursor while Shift is held.</summary>
        public Task ManageTextSelection(bool activate)
        {
            Send(activate ? Down(VirtualKey.Shift) : Up(VirtualKey.Shift));
            return Task.CompletedTask;
        }

        public void StopTextSelection() => Send(Up(VirtualKey.Shift));

        static VirtualKey? Key(string name) =>
            EditKeys.TryGetValue(name, out var key) || Enum.TryParse(name, true, out key) ? key : (VirtualKey?)null;

        static InjectedInputKeyboardInfo Down(VirtualKey key) => new InjectedInputKeyboardInfo { VirtualKey = (ushort)key };

        static InjectedInputKeyboardInfo Up(VirtualKey key) => new InjectedInputKeyboardInfo { VirtualKey = (ushort)key, KeyOptions = InjectedInputKeyOptions.KeyUp };

        static InjectedInputKeyboardInfo Character(char c, bool up) =>
            new InjectedInputKeyboardInfo { ScanCode = c, KeyOptions = InjectedInputKeyOptions.Unicode | (up ? InjectedInputKeyOptions.KeyUp : InjectedInputKeyOptions.None) };

        void Send(params InjectedInputKeyboardInfo[] keys) => injector?.InjectKeyboardInput(keys);
    }
}
