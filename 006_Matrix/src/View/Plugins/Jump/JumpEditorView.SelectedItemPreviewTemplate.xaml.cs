/*
 * Builds in code the data template that previews the current item: a rounded card with an image
 * area above a row holding an icon and the bound name. The template's factory runs each time a
 * view is needed, so every item gets a fresh tree. Colours and styles are resolved through
 * FindResource at that moment, so page resources take precedence over application-wide ones.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Border;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    /// <summary>
    /// Editor del plugin jump
    /// </summary>
    public partial class JumpEditorView : PopupPage, IView
    {

        /// <summary>
        /// Crea il template dell'anteprima della griglia con il nome del bookmark corrente
        /// </summary>
        /// <returns>Template dell'anteprima</returns>
        private DataTemplate CreateSelectedItemPreviewTemplate()
        {
            // The lambda is the template's factory, so the controls below are created anew for
            // each view and are never shared between items.
            return new DataTemplate(() =>
            {
                Image selectedItemGridPreviewImage = new Image
                {
                    Source = "DinoTestGriglia.png",
                    StyleId = "SelectedItemGridPreviewImage"
                };

                Image previewImage = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // The background image copies the Source of the overlay image, so changing that
                // one Source updates both layers.
                previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: selectedItemGridPreviewImage));

                Grid imageGrid = new Grid();
                imageGrid.Children.Add(previewImage);
                // Both images sit in the same cell, and the later child draws on top: the filled
                // background stays behind the overlay image.
                imageGrid.Children.Add(selectedItemGridPreviewImage);

                SfBorder imageBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 5, 5, -6),
                    Content = imageGrid
                };

                Image gridIcon = new Image
                {
                    Source = "GrigliaMini.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                Label nameLabel = new Label
                {
                    Style = (Style)FindResource("TextStyleDark"),
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The path is relative to the binding context, so the label stays empty unless the
                // context exposes Current with a Name.
                nameLabel.SetBinding(Label.TextProperty, "Current.Name");

                StackLayout nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // Row 1 places the name under the image card, which stays in the default row 0.
                Grid.SetRow(nameStack, 1);
                nameStack.Children.Add(gridIcon);
                nameStack.Children.Add(nameLabel);

                Grid contentGrid = new Grid();
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                // The 80 and 20 star weights split the height 4:1; in a 100-unit card the image
                // gets 80 and the name row 20.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                contentGrid.Children.Add(imageBorder);
                contentGrid.Children.Add(nameStack);

                SfBorder rootBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                    BackgroundColor = (Color)FindResource("PrimaryColorLightTheme"),
                    Margin = new Thickness(20),
                    Content = contentGrid
                };

                return rootBorder;
            });
        }

        /// <summary>
        /// Cerca una risorsa prima nella pagina e poi nell'applicazione
        /// </summary>
        /// <param name="key">Chiave della risorsa</param>
        /// <returns>La risorsa trovata</returns>
        private object FindResource(string key)
        {
            // The null check allows a page with no resource dictionary; then every key falls
            // through to the application.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            // This is reached only when the page itself has no entry for the key.
            return Application.Current.Resources[key];
        }
    }
}
