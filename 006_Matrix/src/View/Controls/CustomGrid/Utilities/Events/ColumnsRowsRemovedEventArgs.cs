using System;
using System.Collections.Generic;

namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    /// <summary>
    /// Carries four sets, cells and items, each split into those only intersecting the removed
    /// range and those lying wholly inside it. Elements are typed as object, so receivers must
    /// cast.
    /// </summary>
    public class ColumnsRowsRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets an enumerable containing every custom grid cell intersecting the removed columns or rows.
        /// </summary>
        public virtual IEnumerable<object> IntersectedCustomGridCells { get; }

        /// <summary>
        /// Gets an enumerable containing every custom grid cell that fall in the removed columns or rows.    
        /// </summary>
        public virtual IEnumerable<object> RemovedCustomGridCells { get; }

        /// <summary>
        /// Gets an enumerable containing every item intersecting the removed columns or rows.
        /// </summary>
        public virtual IEnumerable<object> IntersectedItems { get; }

        /// <summary>
        /// Gets an enumerable containing every item that fall in the removed columns or rows.    
        /// </summary>
        public virtual IEnumerable<object> RemovedItems { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CustomGrid.Utilities.Events.ColumnsRowsRemovedEventArgs" /> class.
        /// </summary>
        /// <param name="intersectedCustomGridCells">An enumerable containing every custom grid cell intersecting the removed columns or rows.</param>
        /// <param name="removedCustomGridCells">An enumerable containing every custom grid cell that fall in the removed columns or rows.</param>
        /// <param name="intersectedItems">An enumerable containing every item intersecting the removed columns or rows.</param>
        /// <param name="removedItems">An enumerable containing every item that fall in the removed columns or rows.</param>
        public ColumnsRowsRemovedEventArgs(IEnumerable<object> intersectedCustomGridCells, IEnumerable<object> removedCustomGridCells, IEnumerable<object> intersectedItems, IEnumerable<object> removedItems)
        {
            // The enumerables are stored as passed, not copied; a lazy sequence is evaluated each
            // time a receiver enumerates it.
            IntersectedCustomGridCells = intersectedCustomGridCells;
            RemovedCustomGridCells = removedCustomGridCells;
            IntersectedItems = intersectedItems;
            RemovedItems = removedItems;
        }
    }
}
