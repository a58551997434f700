/*
 * Contract exposing the file path of an editor view.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IEditorViewProvider
    {
        string EditorViewFilePath { get; set; }
    }
}
