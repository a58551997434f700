/*
 * Declares a single readable and writable current word.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IWordsCollection
    {
        string CurrentWord { get; set; }
    }
}
