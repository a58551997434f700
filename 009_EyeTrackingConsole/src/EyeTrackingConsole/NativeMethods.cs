// Stand-in for the Win32 user32 calls (cursor, mouse input, window handles), which Mono lacks: each action is recorded in Calls; the cursor is read through WinForms.
// Stand-in too for the host's sound, screen and power settings: no sound device or screen panel here, so the master volume and the
// brightness are levels kept in percent; a shutdown or restart is recorded, not done.
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace EyeTrackingConsole
{
    internal static class NativeMethods
    {
        public const uint MOUSEEVENTF_LEFTDOWN = 0x02, MOUSEEVENTF_LEFTUP = 0x04, MOUSEEVENTF_RIGHTDOWN = 0x08, MOUSEEVENTF_RIGHTUP = 0x10;

        public static ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

        public static bool GetCursorPos(ref POINT point)
        {
            var position = Cursor.Position;
            point = new POINT(position.X, position.Y);
            return true;
        }

        public static void mouse_event(uint dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo) => Calls.Enqueue($"mouse_event({dwFlags:X2})");

        /// <summary>No window of Windows stands here, so none is found.</summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            Calls.Enqueue($"FindWindow({lpWindowName})");
            return IntPtr.Zero;
        }

        public static IntPtr GetForegroundWindow() => IntPtr.Zero;

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Calls.Enqueue($"ShowWindow({hWnd}, {nCmdShow})");
            return false;
        }

        public static void UnMinimizeApp(string windowTitle) => Calls.Enqueue($"UnMinimizeApp({windowTitle})");

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Calls.Enqueue($"SetForegroundWindow({hWnd})");
            return false;
        }

        public static bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint)
        {
            Calls.Enqueue($"MoveWindow({hWnd}, {x}, {y}, {width}, {height})");
            return false;
        }

        public static int MasterVolume = 50, Brightness = 100;
        public static bool Muted;

        public static void ExitWindows(string powerOption) => Calls.Enqueue($"ExitWindows({powerOption})");
    }
}
