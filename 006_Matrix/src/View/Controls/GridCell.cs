/*
 * A bare view that only carries settable Row and Column integers, both zero by default.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class GridCell : Xamarin.Forms.View
    {
        public int Column
        {
            get;
            set;
        }
        public int Row
        {
            get;
            set;
        }

    }
}
