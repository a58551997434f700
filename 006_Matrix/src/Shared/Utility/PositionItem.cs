/*
 * Plain data holder pairing a text position with two image paths, with no change notification.
 */
namespace Matrix.Shared.Utility
{
    public class PositionItem
    {
        public string TextPosition { get; set; }

        public string ImagePath1 { get; set; }

        public string ImagePath2 { get; set; }
    }
}
