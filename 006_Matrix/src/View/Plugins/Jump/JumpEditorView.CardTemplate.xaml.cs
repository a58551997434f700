/*
 * Builds in code a data template for a card: a rounded light-gray frame holding a picture area
 * above a caption row with a small icon and a label bound to the item's Name. Each use of the
 * template runs the lambda again, so every card gets its own set of views.
 */
namespace Matrix.View.Plugins.Jump {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Matrix.Shared.Interfaces;
    using Matrix.Shared.Models;
    using Matrix.Shared.ViewModels;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Services;
    using Syncfusion.XForms.Border;
    using Grid = Xamarin.Forms.Grid;
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, Matrix.Shared.Interfaces.IView {
        private DataTemplate CreateCardTemplate() {
            return new DataTemplate(() => {
                var cardPreviewImage = new Image {
                    StyleId = "CardPreviewImage",
                    Source = "DinoTest128.png"
                };

                var previewImage = new Image {
                    Aspect = Aspect.AspectFill
                };
                // The background image takes its Source from the foreground image, so both always
                // show the same picture, and the background fills the cell with AspectFill.
                previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: cardPreviewImage));

                var imageGrid = new Grid();
                imageGrid.Children.Add(previewImage);
                // Added after the background image, so it is drawn on top of it in the same grid
                // cell.
                imageGrid.Children.Add(cardPreviewImage);

                // The bottom margin of -6 lets this border reach 6 units into the caption row.
                var imageBorder = new SfBorder {
                    CornerRadius = new Thickness(7),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 5, 5, -6),
                    Content = imageGrid
                };

                var iconImage = new Image {
                    Source = "CellaMiniN.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                // The style is looked up as a dynamic resource, so it follows resource changes at
                // runtime. The font size set locally below wins over any font size the style sets.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "TextStyleLight");
                nameLabel.FontSize = 15;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;

                var captionLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // Puts the caption in the second row. The image border has no row set, so it stays
                // in row 0.
                Grid.SetRow(captionLayout, 1);
                captionLayout.Children.Add(iconImage);
                captionLayout.Children.Add(nameLabel);

                var cardGrid = new Grid();
                // Star sizes split the height by ratio: a 100-unit card gives 80 to the image and
                // 20 to the caption.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cardGrid.Children.Add(imageBorder);
                cardGrid.Children.Add(captionLayout);

                return new SfBorder {
                    CornerRadius = new Thickness(7),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(10),
                    Content = cardGrid
                };
            });
        }
    }
}
