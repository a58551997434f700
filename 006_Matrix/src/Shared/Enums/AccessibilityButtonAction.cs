/*
 * Button actions: none, select, or moving by cell, column or row in either direction.
 */
namespace Matrix.Shared.Enums
{
    public enum AccessibilityButtonAction
    {
        None,
        Select,

        #region Navigation

        CellForward,
        CellBackward,
        CellUpward,
        CellDownward,
        ColumnForward,
        ColumnBackward,
        RowForward,
        RowBackward

        #endregion
    }

}
