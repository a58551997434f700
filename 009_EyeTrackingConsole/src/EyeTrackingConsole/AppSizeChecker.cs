/*
 * Hit-tests screen points against the app's window rectangle, which Program's
 * SetMatrixWindowSizeAndPosition message stores in UWPSize and UWPOffset. One test covers the
 * whole window. The other covers only a strip along its top edge, whose height scales with the
 * tracker helper's DPI.
 */
using System.Drawing;

namespace EyeTrackingConsole
{
    internal static class AppSizeChecker
    {
        /*get matrix uwp size and offset*/
        public static Size UWPSize { get; set; }
        public static Point UWPOffset { get; set; }

        public static bool IsInsideUWPTitleBar(Point point)
        {
            // The strip is 32 pixels at 96 DPI, scaled to the current DPI: at 144 DPI it is 32 *
            // 144 / 96 = 48 pixels.
            var togglebarHeight = 32 * Program.eyeTrackerHelper.Dpi / 96;
            var rightEdge = UWPOffset.X + UWPSize.Width;
            var leftEdge = UWPOffset.X;
            var top = UWPOffset.Y;
            var bottom = UWPOffset.Y + togglebarHeight;
            return IsInsideThisArea(point, rightEdge, leftEdge, top, bottom);

        }


        public static bool IsInsideUWP(Point point)
        {
            var rightEdge = UWPOffset.X + UWPSize.Width;
            var leftEdge = UWPOffset.X;
            var top = UWPOffset.Y;
            var bottom = UWPOffset.Y + UWPSize.Height;
            return IsInsideThisArea(point, rightEdge,leftEdge, top, bottom);

        }

        
        /// <summary>
        /// Takes the right edge before the left, as both callers pass them. Edges are inclusive, so
        /// a point on any border counts as inside.
        /// </summary>
        public static bool IsInsideThisArea(Point mousePoint, double right, double left, double up, double bottom)
        {
            if (mousePoint.X >= left && mousePoint.X <= right)
                if (mousePoint.Y >= up && mousePoint.Y <= bottom)
                    return true;
            return false;
        }


    }
}
