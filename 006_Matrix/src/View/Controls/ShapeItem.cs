/*
 * Holds a shape's name together with a string for its image.
 */
namespace Matrix.View.Controls
{
    public class ShapeItem
    {
        public string Name { get; set; }
        public string Image { get; set; }
    }
}
