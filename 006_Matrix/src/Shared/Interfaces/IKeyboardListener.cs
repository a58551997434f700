namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// The host that sends the keys pressed to the app, as "KeyboardListener" messages.
    /// </summary>
    public interface IKeyboardListener
    {
    }
}
