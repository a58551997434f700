/*
 * Records an item being moved on the grid together with where it started, where it is now and
 * where it will end; every value may be null.
 */
using Matrix.View.Controls.CustomGrid.Utilities.Generics;

namespace Matrix.View.Controls.IControls
{
    /// <Summary>  
    /// ItemMove
    /// </Summary>
    public class ItemMove
    {
        #region Properties
        public object Item { get; set; }
        public GridPosition ItemStartingPosition { get; set; }
        public GridPosition ItemCurrentPosition { get; set; }
        public GridPosition ItemEndingPosition { get; set; }
        #endregion


        #region (De)Constructor

        public ItemMove()
        {
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor; either way unset
        /// properties stay null.
        /// </summary>
        public ItemMove(object item = null, GridPosition itemStartingPosition = null, GridPosition itemCurrentPosition = null, GridPosition itemEndingPosition = null)
        {
            Item = item;
            ItemStartingPosition = itemStartingPosition;
            ItemCurrentPosition = itemCurrentPosition;
            ItemEndingPosition = itemEndingPosition;
        }
        #endregion
    }
}
