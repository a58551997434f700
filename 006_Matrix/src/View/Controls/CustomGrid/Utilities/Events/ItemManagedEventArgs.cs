using System;
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    /// <summary>
    /// Wraps a single item of any type; no null check is made on it.
    /// </summary>
    public class ItemManagedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the managed item.
        /// </summary>
        public virtual object Item { get; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Matrix.View.Controls.CustomGrid.Utilities.Events.ItemManagedEventArgs" /> class.
        /// </summary>
        /// <param name="item">The managed item.</param>
        public ItemManagedEventArgs(object item)
        {
            Item = item;
        }
        #endregion
    }
}
