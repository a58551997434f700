namespace Matrix.Shared.Plugins.Shortcut
{
    /// <summary>
    /// Steps of a shortcut sequence.
    /// </summary>
    public enum DKeyAction
    {
        Sleep,
        KeyPress,
        KeyDown,
        KeyUp,
        TextEntry,
        ModifiedKeyStroke
    }

    /// <summary>
    /// Names of the standard clipboard shortcuts.
    /// </summary>
    public enum CommonShortcuts 
    {
        copy,
        paste,
        cut
    }
}
