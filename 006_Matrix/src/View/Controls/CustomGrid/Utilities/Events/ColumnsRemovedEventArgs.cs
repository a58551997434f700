using System.Collections.Generic;

namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    /// <summary>
    /// Column-specific name for the shared removal data; it adds no members of its own.
    /// </summary>
    public class ColumnsRemovedEventArgs : ColumnsRowsRemovedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CustomGrid.Utilities.Events.ColumnsRemovedEventArgs" /> class.
        /// </summary>
        /// <param name="intersectedCustomGridCells">An enumerable containing every custom grid cell intersecting the removed columns.</param>
        /// <param name="removedCustomGridCells">An enumerable containing every custom grid cell that fall in the removed columns.</param>
        /// <param name="intersectedItems">An enumerable containing every item intersecting the removed columns.</param>
        /// <param name="removedItems">An enumerable containing every item that fall in the removed columns.</param>
        public ColumnsRemovedEventArgs(IEnumerable<object> intersectedCustomGridCells, IEnumerable<object> removedCustomGridCells, IEnumerable<object> intersectedItems, IEnumerable<object> removedItems) : base(intersectedCustomGridCells, removedCustomGridCells, intersectedItems, removedItems)
        {
        }
    }
}
