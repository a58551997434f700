/*
 * Builds in code the card shown for one structure item in the jump editor popup: a rounded border
 * whose upper part shows a preview image and whose lower strip shows an icon beside the item's
 * bound name. Colors and the text style are looked up on the page first and then in the
 * application resources. The name binding resolves against the binding context the returned card
 * ends up with.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {
        private SfBorder LoadStructureItemTemplate()
        {
            // Returns the page-level resource when the page has one under the key, and otherwise
            // reads the application dictionary, whose indexer throws if the key is absent there
            // too.
            object FindResource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            var structurePreviewImage = new Image
            {
                StyleId = "SelectedItemStructurePreviewImage",
                Source = ImageSource.FromFile("DinoTestStruttura.png")
            };

            var previewImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // The back image takes its source from the named front image through a binding, so
            // both show the same picture, with the back one filling the cell via AspectFill.
            previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: structurePreviewImage));

            var imageGrid = new Grid();
            imageGrid.Children.Add(previewImage);
            // Later children draw on top, so the named image sits above its filled copy.
            imageGrid.Children.Add(structurePreviewImage);

            // The bottom margin of -6 lets this border reach 6 units into the footer row.
            var imageBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = imageGrid
            };

            var structureIcon = new Image
            {
                Source = ImageSource.FromFile("StrutturaMini.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                Style = (Style)FindResource("TextStyleDark"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The path is relative to the label's binding context, so it reads Name from that
            // context's Current property.
            nameLabel.SetBinding(Label.TextProperty, "Current.Name");

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // Only the footer gets a row; the image border stays in the default row 0.
            Grid.SetRow(footer, 1);
            footer.Children.Add(structureIcon);
            footer.Children.Add(nameLabel);

            // Star heights of 80 and 20 split the height 4 to 1, so 200 units give 160 to the
            // image and 40 to the footer.
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(80, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Star) }
                }
            };
            contentGrid.Children.Add(imageBorder);
            contentGrid.Children.Add(footer);

            // Border and background share one theme color, so the footer strip shows that color
            // beneath the white image area.
            return new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                BackgroundColor = (Color)FindResource("PrimaryColorLightTheme"),
                Margin = new Thickness(20),
                Content = contentGrid
            };
        }
    }
}
