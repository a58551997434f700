/*
 * Builds in code the visual tree for one grid-list item: a card holding a large preview image
 * above a footer with a fixed grid icon and the item's name. FindTemplateResource supplies colors,
 * styles and the image converter, preferring the page's own resources over application-wide ones.
 * The Name and PreviewImage bindings have no source, so they resolve against whatever binding
 * context the item receives.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToGridEditorView : PopupPage, IView
    {
        /// <summary>
        /// Each call creates a fresh, unshared tree, returned as the AutoresizeLayout wrapping the
        /// card.
        /// </summary>
        private object LoadGridListItemTemplate()
        {
            var autoresizeLayout = new AutoresizeLayout();
            autoresizeLayout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);

            var gridListItem = new ReactiveLayout { StyleId = "GridListItem" };
            gridListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
            gridListItem.VerticalOptions = LayoutOptions.FillAndExpand;
            // The bottom border width is 0, so the card is open at its lower edge.
            gridListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(5, 5, 5, 0));
            gridListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 6f);
            gridListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
            // Border and fill use the same hover color; the cast throws if the resource is missing
            // or is not a Color.
            gridListItem.MouseOverBorderColor = (Color)FindTemplateResource("SelectionColor");
            gridListItem.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            gridListItem.MouseOverFillingColor = (Color)FindTemplateResource("SelectionColor");

            var grid = new Grid { RowSpacing = 0 };
            // Star heights split the height 80:20, so a 100-unit-tall item gives the preview 80
            // units and the footer 20.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            var previewFrame = new Frame
            {
                CornerRadius = 3f,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            // The source is the card itself, not the item's data, so the frame border follows the
            // card's BorderColor.
            previewFrame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor", source: gridListItem));

            var previewImage = new Image { Aspect = Aspect.AspectFill };
            // PreviewImage goes through the converter from resources before it becomes the image
            // source.
            previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindTemplateResource("DynamicImagePathConverter")));
            previewFrame.Content = previewImage;
            grid.Children.Add(previewFrame);

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5)
            };
            // The footer goes in the lower row; the preview frame stays in row 0 by default.
            Grid.SetRow(footer, 1);

            var gridIcon = new Image
            {
                Source = ImageSource.FromFile("Images\\GridMiniN.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            footer.Children.Add(gridIcon);

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            // FontSize is set directly, so it takes precedence over any font size in the style.
            nameLabel.Style = (Style)FindTemplateResource("TextStyleLight");
            nameLabel.FontSize = 15;
            nameLabel.VerticalOptions = LayoutOptions.Center;
            nameLabel.HorizontalOptions = LayoutOptions.Start;
            footer.Children.Add(nameLabel);

            grid.Children.Add(footer);

            // The grid becomes the card's content, and the card becomes the autoresize layout's
            // content.
            gridListItem.SetValue(ReactiveLayout.CustomContentProperty, grid);
            autoresizeLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, gridListItem);
            return autoresizeLayout;
        }

        private object FindTemplateResource(string key)
        {
            // The null check guards pages without their own dictionary; if neither dictionary has
            // the key, the application lookup throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
