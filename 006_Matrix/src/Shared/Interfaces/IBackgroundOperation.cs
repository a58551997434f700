namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Marks the controls that keep working in the background (audio, video, browser): the player
    /// keeps them loaded and disposes them together.
    /// </summary>
    public interface IBackgroundOperation
    {
    }
}
