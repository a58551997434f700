/*
 * Editing status of an entity; None is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum EntityEditingStatus
    {
        None,
        Created,
        Deleted,
        Modified,
    }
}
