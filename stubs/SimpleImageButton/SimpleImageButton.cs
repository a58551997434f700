// Stand-in for SimpleImageButton: an image with its label over it (Centered) or below it, on a rounded background.
using Xamarin.Forms;

namespace SimpleImageButton.SimpleImageButton
{
    public enum LabelLocation { Bottom, Centered }

    public class SimpleImageButton : Frame
    {
        readonly Image image = new Image();
        readonly Label label = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        readonly Grid grid = new Grid { RowSpacing = 0 };

        public SimpleImageButton()
        {
            Padding = 0;
            HasShadow = false;
            grid.Children.Add(image);
            grid.Children.Add(label);
            Content = grid;
        }

        public string LabelText { get => label.Text; set => label.Text = value; }
        public ImageSource ImageSource { get => image.Source; set => image.Source = value; }
        public Style SimpleImageButtonLabelStyle { get => label.Style; set => label.Style = value; }
        public Color ButtonBackgroundColor { get => BackgroundColor; set => BackgroundColor = value; }

        public LabelLocation LabelLocation
        {
            get => Grid.GetRow(label) == 0 ? LabelLocation.Centered : LabelLocation.Bottom;
            set => Grid.SetRow(label, value == LabelLocation.Centered ? 0 : 1);
        }
    }
}
