/*
 * Cell scan orders; Sequential is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum CellsScanModeEnum
    {
        Sequential,
        RowColumn,
        ColumnRow
    }
}
