using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Holds a column and row pair; the parameterless constructor leaves both at zero.
    /// </summary>
    internal class CustomCollectionViewPosition
    {
        public int Column { get; set; }
        public int Row { get; set; }
        public CustomCollectionViewPosition()
        {

        }

        public CustomCollectionViewPosition(int column, int row)
        {
            Column = column;
            Row = row;
        }
    }
}
