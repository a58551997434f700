namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Marks a view shown as an IControl's preview in the editor.
    /// </summary>
    public interface IEditorIControlPreview
    {
    }
}
