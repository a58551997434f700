/*
 * Tracks a pointer drag over a Frame, with input passed in by the caller. OnPointerPressed records
 * the starting point and raises Pressed. OnPointerMoved updates the current point only while
 * pressed. OnPointerReleased clears the state and raises Released. Each point is kept in three
 * forms: absolute, relative to the frame, and opposite relative, which is the distance to the
 * right and bottom edges.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.CustomGrid.SelectionControls
{
    public class CentralArea : Frame
    {
        public event EventHandler Pressed;

        public event EventHandler Released;

        public bool IsPressed { get; set; }

        public Point PointerStartingAbsoluteCoordinates { get; set; }

        public Point PointerCurrentAbsoluteCoordinates { get; set; }

        public Point PointerStartingRelativeCoordinates { get; set; }

        public Point PointerCurrentRelativeCoordinates { get; set; }

        public Point PointerStartingOppositeRelativeCoordinates { get; set; }

        public Point PointerCurrentOppositeRelativeCoordinates { get; set; }

        public void OnPointerMoved(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            if (!IsPressed)
                return;

            PointerCurrentAbsoluteCoordinates = pointerAbsoluteCoordinates;
            PointerCurrentRelativeCoordinates = pointerRelativeCoordinates;
            // Example: Width 100, Height 50 and relative pointer (30, 10) give an opposite point
            // of (70, 40).
            PointerCurrentOppositeRelativeCoordinates = new Point(Width - pointerRelativeCoordinates.X, Height - pointerRelativeCoordinates.Y);
        }

        public void OnPointerPressed(Point pointerAbsoluteCoordinates, Point pointerRelativeCoordinates)
        {
            IsPressed = true;
            PointerStartingAbsoluteCoordinates = pointerAbsoluteCoordinates;
            PointerStartingRelativeCoordinates = pointerRelativeCoordinates;
            // All starting values are set before Pressed is raised, so handlers can read them.
            PointerStartingOppositeRelativeCoordinates = new Point(Width - pointerRelativeCoordinates.X, Height - pointerRelativeCoordinates.Y);
            Pressed?.Invoke(this, EventArgs.Empty);
        }

        public void OnPointerReleased()
        {
            IsPressed = false;
            Released?.Invoke(this, EventArgs.Empty);
        }
    }
}
