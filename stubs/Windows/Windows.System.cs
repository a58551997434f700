// Stand-in for the UWP host API (Windows.System): virtual keys and the display request (no display to keep on here).
namespace Windows.System
{
    public enum VirtualKey
    {
        None = 0, LeftButton = 1, RightButton = 2, Cancel = 3, MiddleButton = 4, Back = 8, Tab = 9, Clear = 12, Enter = 13, Shift = 16, Control = 17, Menu = 18,
        Pause = 19, CapitalLock = 20, Escape = 27, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        Insert = 45, Delete = 46, Number0 = 48, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftWindows = 91, RightWindows = 92,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}

namespace Windows.System.Display
{
    public sealed class DisplayRequest
    {
        public void RequestActive() { }
        public void RequestRelease() { }
    }
}
