/*
 * Builds, in code, the card that shows one structure item in the jump editor: a preview picture
 * framed by a rounded border above a strip holding an icon and the item's name. The preview layers
 * two images in one grid cell, and the outer border, filled with the theme colour, wraps both
 * rows.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.View.Plugins;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfListView.XForms.Helpers;
using Syncfusion.XForms.Border;

using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Newtonsoft.Json;
using SkiaSharp;
using IFile = PCLStorage.IFile;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {
        public BaseViewModel ViewModel { get; }

        private Xamarin.Forms.View CreateStructureItemView()
        {
            var structurePreviewImage = new Image
            {
                StyleId = "StructurePreviewImage",
                Source = "DinoTestStruttura.png"
            };

            var previewImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // The back image copies the front image's Source through a binding, so assigning a new
            // Source to the image tagged "StructurePreviewImage" updates both layers at once.
            previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: structurePreviewImage));

            var previewGrid = new Grid();
            previewGrid.Children.Add(previewImage);
            // Added after the fill image, so it is drawn on top of it in the same cell.
            previewGrid.Children.Add(structurePreviewImage);

            // The bottom margin of -6 lets the preview frame reach slightly into the name row
            // below.
            var previewBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = previewGrid
            };

            var structureIcon = new Image
            {
                Source = "StrutturaMini.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                Style = (Style)FindResource("TextStyleLight"),
                TextColor = Color.White,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The path is resolved against the BindingContext the card inherits; none is set here,
            // so the label stays empty until one with a Current.Name value arrives.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Current.Name"));

            var infoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // Row 1 is the lower, smaller row defined below.
            Grid.SetRow(infoLayout, 1);
            infoLayout.Children.Add(structureIcon);
            infoLayout.Children.Add(nameLabel);

            var contentGrid = new Grid();
            // Star weights 80 and 20 split the height 4:1; a card 200 units tall gives 160 to the
            // preview and 40 to the name strip.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            // No row is set on the preview border, so it sits in row 0.
            contentGrid.Children.Add(previewBorder);
            contentGrid.Children.Add(infoLayout);

            // Border and fill share the theme colour, so the name strip shows white text on that
            // colour.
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
