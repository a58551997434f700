/*
 * Migration kind: Add is value 0 and Modify is value 1.
 */
namespace Matrix.Shared.Enums
{
    public enum MigrationTypeEnum
    {
        Add,
        Modify
    }
}
