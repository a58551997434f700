/*
 * Draws a filled pie wedge as a closed figure. It runs from the control's center up to the top
 * middle, then along the inherited arc to the point for the current Angle, and closing brings it
 * back to the center.
 */
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.ProgressBars
{
    public class CakeProgressBar : EllipticalProgressBar
    {
        public CakeProgressBar()
        {
            StrokeThickness = 0;
            StrokeLineCap = PenLineCap.Flat;
            StrokeLineJoin = PenLineJoin.Miter;
        }

        public override void DrawPath(PathFigureCollection pathFigures)
        {
            // The center of the control, where the wedge starts and ends.
            StartPoint = new Xamarin.Forms.Point(Width / 2, Height / 2);

            // Past half a turn the large-arc flag is needed: Angle 270 sets it, and Angle 90
            // clears it.
            IsLargeArc = Angle > 180.0;

            // The base class always passes null on redraw, so the figure is rebuilt each time.
            if (pathFigures == null)
            {

                pathFigures = new PathFigureCollection
                {
                    new PathFigure
                    {
                        StartPoint = StartPoint,
                        IsClosed = true,
                        Segments = new PathSegmentCollection
                        {
                            new LineSegment
                             {
                                 Point = new Xamarin.Forms.Point(Width / 2, 0)
                            },
                            Arc
                        }

                    }
                };
            }
            base.DrawPath(pathFigures);
        }
    }
}
