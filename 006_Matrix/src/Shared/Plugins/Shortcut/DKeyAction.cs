/*
 * Enums for keyboard shortcut steps: the action a step performs, three named common shortcuts, and
 * the keys a step can press.
 */
namespace Matrix.Shared.Plugins.Shortcut
{
    public enum DKeyAction
    {
        Sleep,
        KeyPress,
        KeyDown,
        KeyUp,
        TextEntry,
        ModifiedKeyStroke
    }

    public enum CommonShortcuts 
    {
        copy,
        paste,
        cut
    }

    /// <summary>
    /// The keys a shortcut step can press.
    /// </summary>
    public enum VirtualKey
    {
        /// <summary>
        /// The values are positions in this list, not platform key codes: None is 0, Number0 is 19,
        /// A is 29 and F12 is 66.
        /// </summary>
        None, Back, Tab, Enter, Shift, Control, Menu, Escape, Space, PageUp, PageDown, End, Home,
        Left, Up, Right, Down, Insert, Delete,
        Number0, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}
