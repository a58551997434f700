/*
 * Draws an open ring arc. It starts at the top of a circle centered at (Radius.Width,
 * Radius.Height) and sweeps through Angle degrees using the inherited arc.
 */
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.ProgressBars
{
    public class CircularProgressBar : EllipticalProgressBar
    {
        public CircularProgressBar()
        {
            StrokeLineCap = PenLineCap.Flat;
            StrokeThickness = 5;
        }


        public override void DrawPath(PathFigureCollection pathFigures)
        {
            StartPoint = new Xamarin.Forms.Point(Radius.Width, 0);

            // A negative X comes from a negative radius: Width 4 with StrokeThickness 5 gives 4 /
            // 2 - 5 / 2 = -0.5. The previous Data is then kept.
            if (StartPoint.X < 0 || StartPoint.Y < 0) { return; }

            // Angle 200 sets the large-arc flag, and 120 clears it.
            IsLargeArc = Angle > 180.0;

            if (pathFigures == null)
            {

                pathFigures = new PathFigureCollection
               {
                   new PathFigure
                   {
                       StartPoint = StartPoint,

                       IsClosed = false,

                       Segments = new PathSegmentCollection
                       {
                           Arc
                       }

                   }
               };
            }
            base.DrawPath(pathFigures);
        }
    }
}
