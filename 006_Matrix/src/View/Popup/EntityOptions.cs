/*
 * Actions offered for an entity, in declaration order starting at zero, with ShowGrids as the
 * default.
 */
namespace Matrix.View.Popup
{
    public enum EntityOptions
    {
        ShowGrids,
        EditGrid,
        Play,
        Rename,
        SetPreviewImage,
        Duplicate,
        CopyTo,
        Export,
        SetStartingGrid,
        Delete,
    }
}
