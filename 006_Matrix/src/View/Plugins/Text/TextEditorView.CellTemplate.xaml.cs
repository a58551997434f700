/*
 * Builds the item template for a cell list in the text editor popup: each cell shows a rounded
 * preview area above a caption row holding an icon and the item's bound Name. The DataTemplate
 * factory runs once per realized item, so each cell gets its own view tree. FindStyle looks a
 * style up in the page's resources first and then in the application's resources.
 */
using Matrix.ViewModels;
using Rg.Plugins.Popup.Pages;
using Matrix.Shared.Interfaces;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Matrix.View.Plugins.Text
{
    public partial class TextEditorView : PopupPage, IView
    {
        private DataTemplate CreateCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var cellPreviewImage = new Image
                {
                    StyleId = "CellPreviewImage",
                    Source = ImageSource.FromFile("DinoTest128.png")
                };

                var previewImage = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // The fill image binds to the foreground image's Source, so both layers always
                // show the same picture: one cropped to fill the area, the other drawn with its
                // own aspect setting.
                previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: cellPreviewImage));

                var previewGrid = new Grid();
                previewGrid.Children.Add(previewImage);
                // Added after the fill image so it draws on top; with no row or column set, both
                // children share the grid's first cell.
                previewGrid.Children.Add(cellPreviewImage);

                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 5, 5, -6),
                    Content = previewGrid
                };

                var containerIcon = new Image
                {
                    Source = ImageSource.FromFile("ContainerMiniN.png"),
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label
                {
                    Style = FindStyle("TextStyleLight"),
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Resolved against each item's BindingContext, so items need a Name property for
                // the label to show text.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var captionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                captionLayout.Children.Add(containerIcon);
                captionLayout.Children.Add(nameLabel);
                // Puts the caption in the second row; previewBorder stays in row 0 by default.
                Grid.SetRow(captionLayout, 1);

                var cellGrid = new Grid();
                // Star heights of 80 and 20 split the height 4:1, so a 100-unit cell gives 80 to
                // the preview and 20 to the caption.
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cellGrid.Children.Add(previewBorder);
                cellGrid.Children.Add(captionLayout);

                return new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(20),
                    Content = cellGrid
                };
            });
        }

        private Style FindStyle(string key)
        {
            // Page resources take precedence. A key not found there falls through to the
            // application dictionary, whose indexer throws on a missing key, and a value that is
            // not a Style makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
