/*
 * Builds in code a card for one structure item: a preview image over a copy of itself, in a
 * rounded white frame, with a caption row below showing a small icon and the bound Name. An outer
 * border wraps a two-row grid that splits the card between picture and caption.
 * FindTemplateResource must return a Color or Style for each key, or the casts fail.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Matrix.View.Controls;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private SfBorder LoadStructureTemplate()
        {
            var previewImage = new Image
            {
                StyleId = "SelectedStructurePreviewImage",
                Source = ImageSource.FromFile("DinoTestStruttura.png")
            };

            var mirroredImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // The backdrop copies the preview's Source through a binding, so changing the
            // preview's source also changes the backdrop. AspectFill makes the backdrop cover the
            // whole cell, and the preview, added after it, is drawn on top.
            mirroredImage.SetBinding(Image.SourceProperty, new Binding("Source", source: previewImage));

            var imageGrid = new Grid();
            imageGrid.Children.Add(mirroredImage);
            imageGrid.Children.Add(previewImage);

            // The -6 bottom margin lets this frame reach 6 units into the caption row.
            var imageBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindTemplateResource("PrimaryColorLightTheme"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = imageGrid
            };

            var nameLabel = new Label
            {
                Style = (Style)FindTemplateResource("TextStyleDark"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // With no source given, "Name" is read from the label's inherited BindingContext.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var captionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // The image border has no row set, so it stays in row 0.
            Grid.SetRow(captionLayout, 1);
            captionLayout.Children.Add(new Image
            {
                Source = ImageSource.FromFile("StrutturaMini.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });
            captionLayout.Children.Add(nameLabel);

            var layoutGrid = new Grid();
            // Star sizes 80 and 20 share the height in those proportions, so a 200-unit card gives
            // 160 to the image and 40 to the caption.
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            layoutGrid.Children.Add(imageBorder);
            layoutGrid.Children.Add(captionLayout);

            // The background uses the border colour, so the space around the inner white frame
            // shows in that colour.
            return new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindTemplateResource("PrimaryColorLightTheme"),
                BackgroundColor = (Color)FindTemplateResource("PrimaryColorLightTheme"),
                Margin = new Thickness(20),
                Content = layoutGrid
            };
        }
    }
}
