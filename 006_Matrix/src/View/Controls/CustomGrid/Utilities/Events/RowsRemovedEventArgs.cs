using System.Collections.Generic;

namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    /// <summary>
    /// Row-specific name for the shared removal data; it adds no members of its own.
    /// </summary>
    public class RowsRemovedEventArgs : ColumnsRowsRemovedEventArgs
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CustomGrid.Utilities.Events.RowsRemovedEventArgs" /> class.
        /// </summary>
        /// <param name="intersectedCustomGridCells">An enumerable containing every custom grid cell intersecting the removed rows.</param>
        /// <param name="removedCustomGridCells">An enumerable containing every custom grid cell that fall in the removed rows.</param>
        /// <param name="intersectedItems">An enumerable containing every item intersecting the removed rows.</param>
        /// <param name="removedItems">An enumerable containing every item that fall in the removed rows.</param>
        public RowsRemovedEventArgs(IEnumerable<object> intersectedCustomGridCells, IEnumerable<object> removedCustomGridCells, IEnumerable<object> intersectedItems, IEnumerable<object> removedItems) : base(intersectedCustomGridCells, removedCustomGridCells, intersectedItems, removedItems)
        {
        }
        #endregion
    }
}
