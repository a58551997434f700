namespace Matrix.View.Controls.IControls
{
    /// <summary>
    /// Marks an IControl helper whose list items the user can edit (contacts, favourite websites).
    /// </summary>
    public interface IEditableListItemsHelper
    {
    }
}
