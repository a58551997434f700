/*
 * A box used as a drag handle inside a SelectionBorder. The caller forwards pointer input to
 * OnHandlePressed, OnHandleMoved and OnHandleReleased. Each raises the matching event with a
 * HandleRoutedEventArgs that bundles the starting and current pointer, the handle's position on
 * the grid, the pointer's offset from it, and the handle size. Moves raise events only between
 * press and release. UpdateCoordinates passes the handle's AutomationId and a point to the parent
 * border's OLDResize, so AutomationId names the corner being dragged.
 */
using Matrix.View.Controls.CustomGrid.Utilities.Events;
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.CustomGrid.SelectionControls
{
    public class Handle : BoxView
    {
        Point _pointerActualCoordinates;
        public event HandleRoutedEventHandler HandlePressed;

        public event HandleRoutedEventHandler HandleMoved;

        public event HandleRoutedEventHandler HandleReleased;

        public event EventHandler PointerExited;

        public bool IsPressed { get; set; }

        /// <summary>
        /// Adds the parent's offset to the handle's own X, giving a position in the grid. This
        /// requires the parent to be a SelectionBorder; the same holds for OnGridRealY.
        /// </summary>
        public double OnGridRealX => X + (Parent as SelectionBorder).X;

        public double OnGridRealY => Y + (Parent as SelectionBorder).Y;

        public Point PointerStartingAbsoluteCoordinates { get; set; }

        public Point PointerStartingRelativeCoordinates { get; set; }

        /// <summary>
        /// Assigning a value equal to the current one returns without storing it.
        /// </summary>
        public Point PointerActualCoordinates { get => _pointerActualCoordinates; set
            {
                if (value == _pointerActualCoordinates)
                    return;
                _pointerActualCoordinates = value; } }

        public void UpdateCoordinates(Point newCoordinates)
        {
            // Does nothing unless the handle sits directly in a SelectionBorder.
            if (Parent == null || !(Parent is SelectionBorder))
                return;

            var currentBorder = Parent as SelectionBorder;

            currentBorder.OLDResize(AutomationId, newCoordinates);
        }

        void MooveHandle()
        {
            var startingPointerRelativeCoordinates = PointerStartingRelativeCoordinates;
            switch (AutomationId)
            {
                case "TopLeft":
                    var firstXShift = PointerStartingRelativeCoordinates.X - PointerActualCoordinates.X;                    
                    var firstYShift = PointerStartingRelativeCoordinates.X - PointerActualCoordinates.X;                   
                    break;
                case "TopRight":

                    break;
                case "BottomLeft":

                    break;
                case "BottomRight":

                    break;
                default:

                    break;
            }

        }

        private Point GetHandleActualCoordinates()
        {
            return new Point() { X = OnGridRealX, Y = OnGridRealY };
        }

        /// <summary>
        /// Subtracts the handle's grid position from the pointer point. Example: pointer (120, 80)
        /// and handle at (100, 70) give (20, 10). GetHandleRouted passes the absolute pointer here.
        /// </summary>
        private Point GetHandleDistanceFromPointer(Point pointerActualCoordinates)
        {
            Point handleDistanceFromPointer;
            handleDistanceFromPointer = new Point();

            var handleActualCoordinatesX = GetHandleActualCoordinates().X;

            var distanceFromPointerX = pointerActualCoordinates.X - handleActualCoordinatesX;

            var handleActualCoordinatesY = GetHandleActualCoordinates().Y;

            var distanceFromPointerY = pointerActualCoordinates.Y - handleActualCoordinatesY;

            handleDistanceFromPointer.X = distanceFromPointerX;
            handleDistanceFromPointer.Y = distanceFromPointerY;

            return handleDistanceFromPointer;
        }

        private HandleRoutedEventArgs GetHandleRouted(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            // Builds the arguments from the current pointer, the stored starting pointer, the
            // handle's live position and its current Width and Height.
            return new HandleRoutedEventArgs(PointerStartingAbsoluteCoordinates, PointerStartingRelativeCoordinates, pointerAbsoluteCoordinates, pointerRelativeCoordinates, GetHandleActualCoordinates(), GetHandleDistanceFromPointer(pointerAbsoluteCoordinates), new Size(Width, Height));
        }

        public void OnHandlePressed(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            IsPressed = true;
            PointerStartingAbsoluteCoordinates = pointerAbsoluteCoordinates;
            PointerStartingRelativeCoordinates = pointerRelativeCoordinates;
            // The starting point is stored before the arguments are built, so on press the
            // starting and current pointer values are the same.
            HandlePressed?.Invoke(this, GetHandleRouted(pointerAbsoluteCoordinates, pointerRelativeCoordinates));
        }

        public void OnHandleMoved(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            if (!IsPressed)
                return;

            HandleMoved?.Invoke(this, GetHandleRouted(pointerAbsoluteCoordinates, pointerRelativeCoordinates));
        }

        public void OnHandleReleased(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            // IsPressed is cleared before the event, so handlers see the handle as released, and
            // later moves raise nothing.
            IsPressed = false;
            HandleReleased?.Invoke(this, GetHandleRouted(pointerAbsoluteCoordinates, pointerRelativeCoordinates));
        }

        public void OnPointerExited()
        {
        }
    }
}
