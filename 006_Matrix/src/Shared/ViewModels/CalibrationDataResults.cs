/*
 * Holds one screen point with left and right numeric results and left and right result points, all
 * freely settable.
 */
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels
{
    public class CalibrationDataResults
    {
        public Point ScreenCoordinates { get; set; }

        public double ResultLeft { get; set; }
        public double ResultRight { get; set; }

        public Point ResultantPointLeft { get; set; }

        public Point ResultantPointRight { get; set; }
    }
}
