/*
 * Update progress states; None is declared last, with value 5.
 */
namespace Matrix.Shared.Enums
{
    public enum UpdateStatus
    {
        Loading,
        Updating,
        Failed,
        Aborted,
        Completed,
        None
    }
}
