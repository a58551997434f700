/*
 * Carries an immutable snapshot of a handle drag from Handle to its subscribers: where the pointer
 * started, where it is now (absolute and relative), where the handle sits on the grid, how far the
 * pointer is from the handle, and the handle's size.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public class HandleRoutedEventArgs : EventArgs
    {
        public virtual Point PointerStartingAbsoluteCoordinates { get; }
        public virtual Point PointerStartingRelativeCoordinates { get; }
        public virtual Point PointerAbsoluteCoordinates { get; }
        public virtual Point PointerRelativeCoordinates { get; }
        /// <summary>
        /// This property is nullable, but the constructor always gives it a value.
        /// </summary>
        public virtual Point? HandleActualCoordinates { get; }
        public virtual Point HandleDistanceFromPointer { get; }
        public virtual Size HandleSize { get; }

        public HandleRoutedEventArgs(Point pointerStartingAbsoluteCoordinates, Point pointerStartingRelativeCoordinates, Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates, Point handleActualCoordinates, Point handleFutureCoordinates, Size handleSize)
        {
            PointerStartingAbsoluteCoordinates = pointerStartingAbsoluteCoordinates;
            PointerStartingRelativeCoordinates = pointerStartingRelativeCoordinates;
            PointerAbsoluteCoordinates = pointerAbsoluteCoordinates;
            PointerRelativeCoordinates = pointerRelativeCoordinates;
            HandleActualCoordinates = handleActualCoordinates;
            // The constructor parameter named handleFutureCoordinates is stored here; Handle
            // passes the pointer's offset from the handle.
            HandleDistanceFromPointer = handleFutureCoordinates;
            HandleSize = handleSize;
        }
    }
}
