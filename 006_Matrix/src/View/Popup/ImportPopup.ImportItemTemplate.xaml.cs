/*
 * Builds the list-item template for the import popup. Each item becomes a card: the upper part
 * shows the item run through an image converter, and a lower strip shows an icon and the item's
 * Name. FindResource looks up colors, styles and the converter by key, checking the page's
 * resources before the application's.
 */
namespace Matrix.View.Popup
{
    using Matrix.Shared.Interfaces;
    using Matrix.View.Controls;
    using Matrix.ViewModels;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ImportPopup : PopupPage, IView
    {
        private DataTemplate CreateImportItemTemplate()
        {
            // The factory runs each time the template is instantiated, so every item gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var previewImage = new Image
                {
                    Aspect = Aspect.AspectFit
                };
                // The path "." binds to the whole item, so the converter receives the item itself
                // rather than one of its properties.
                previewImage.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("GetProfileImageConverter")));

                var previewFrame = new Frame
                {
                    CornerRadius = 10f,
                    BorderColor = (Color)FindResource("SecondaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0),
                    Content = previewImage
                };

                var structureIcon = new Image
                {
                    Source = ImageSource.FromFile("Images\\StructureMini.png"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("TextStyleDark"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

                var captionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // The preview frame sets no row, so it stays in the default row 0 above this
                // caption.
                Grid.SetRow(captionLayout, 1);
                captionLayout.Children.Add(structureIcon);
                captionLayout.Children.Add(nameLabel);

                var cardGrid = new Grid
                {
                    RowSpacing = 0
                };
                // Star heights split the grid in proportion: a 200-unit-tall grid gives 160 to the
                // preview and 40 to the caption.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cardGrid.Children.Add(previewFrame);
                cardGrid.Children.Add(captionLayout);

                var card = new ThicknedFrame
                {
                    CornerRadius = 10f,
                    BorderColor = (Color)FindResource("SecondaryColorLightTheme"),
                    BackgroundColor = (Color)FindResource("SecondaryColorLightTheme"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = cardGrid
                };
                // Thickness order is left, top, right, bottom, so the border is 10 on three sides
                // and 0 along the bottom.
                card.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(10, 10, 10, 0));

                var layout = new AutoresizeLayout
                {
                    Margin = new Thickness(50)
                };
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, card);
                return layout;
            });
        }

        private object FindResource(string key)
        {
            // Page resources take precedence over application resources with the same key; a key
            // found in neither yields null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
