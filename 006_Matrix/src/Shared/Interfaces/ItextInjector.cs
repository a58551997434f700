using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Search targets that injected text can go to.
    /// </summary>
    public enum SearchType
    {
        Google,
        Youtube,
    }

    /// <summary>
    /// Offset and length mark the spoken word inside the text.
    /// </summary>
    public delegate void WordChangedHandler(int offset, int length);

    public delegate void PhraseChangedHandler();

    /// <summary>
    /// Sends text or key shortcuts into other applications.
    /// </summary>
    public interface ItextInjector
    {
        /// <summary>
        /// The action type chooses how the text is delivered.
        /// </summary>
        Task Inject(string text, string actionType);

        /// <summary>
        /// Keys are given as a sequence and pressed as one combination.
        /// </summary>
        Task PlatformBasedInjectShortcutAsync(string[] shortcut);

        /// <summary>
        /// Activates/deactivates text selection/highlighting mode. When activated it highlights the last spoken word.
        /// If text selection-mode was already activated the last highlighted word is simply updated,
        /// but the text selection-mode is not stopped as long as <see cref="StopTextSelection"/> is not called.
        /// </summary>
        /// <param name="activate">Flag if the text selection mode shall be activated.</param>
        /// <returns></returns>
        Task ManageTextSelection(bool activate);

        /// <summary>
        /// Stops the text selection mode.
        /// </summary>
        void StopTextSelection();
    }
}
