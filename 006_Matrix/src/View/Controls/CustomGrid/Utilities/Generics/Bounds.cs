/*
 * Describes a rectangle by origin and size, and derives its far and middle edges from them.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Generics
{
    public class Bounds
    {
        public Xamarin.Forms.Thickness Margin { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Example: X 10 and Width 40 give OppositeX 50 and MiddleX 50 - 20 = 30. Margin takes no
        /// part in these values.
        /// </summary>
        public double OppositeX => X + Width;

        public double OppositeY => Y + Height;

        public double MiddleX => OppositeX - (Width / 2);

        public double MiddleY => OppositeY - (Height / 2);

    }
}
