/*
 * Builds in code the view for one structure entry in the jump popup, a preview image above a name
 * row inside a hover-aware ReactiveLayout, which becomes the content template of an
 * AutoresizeLayout. FindResource supplies the colors, style and converter, checking the page
 * before the application. The image and label bind to PreviewImage and Name on the binding context
 * the item later receives.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToStructureEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {

        /// <summary>
        /// Returns null when neither dictionary holds the key, so callers that cast the result to
        /// Color need the key to exist.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // Because page resources are checked first, a page entry hides an application entry
            // with the same key.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private object CreateStructureListItem()
        {
            var autoresizeLayout = new AutoresizeLayout();
            autoresizeLayout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);

            var structureListItem = new ReactiveLayout
            {
                StyleId = "StructureListItem",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            structureListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
            // Thickness order is left, top, right, bottom, so the border is 5 on three sides and 0
            // at the bottom.
            structureListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(5, 5, 5, 0));
            structureListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 6f);
            structureListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
            structureListItem.MouseOverBorderColor = (Color)FindResource("SelectionColor");
            structureListItem.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            structureListItem.MouseOverFillingColor = (Color)FindResource("SelectionColor");

            var grid = new Grid { RowSpacing = 0 };
            // Star heights split the height proportionally: at 100 units tall, the preview row
            // gets 80 and the name row gets 20.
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
            // The frame border follows the item's BorderColor, so it changes from LightGray to
            // SelectionColor on hover.
            previewFrame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor", source: structureListItem));

            var previewImage = new Image { Aspect = Aspect.AspectFill };
            // With no source set, PreviewImage comes from the inherited binding context and passes
            // through the converter.
            previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindResource("DynamicImagePathConverter")));
            previewFrame.Content = previewImage;
            grid.Children.Add(previewFrame);

            var nameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5)
            };
            // The preview frame sets no row, so it stays in row 0 with the name stack below it.
            Grid.SetRow(nameStack, 1);

            var structureIcon = new Image
            {
                Source = "Images\\StructureMiniN.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            nameStack.Children.Add(structureIcon);

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.Style = (Style)FindResource("TextStyleLight");
            nameLabel.FontSize = 15;
            nameLabel.VerticalOptions = LayoutOptions.Center;
            nameLabel.HorizontalOptions = LayoutOptions.Start;
            nameStack.Children.Add(nameLabel);

            grid.Children.Add(nameStack);

            structureListItem.SetValue(ReactiveLayout.CustomContentProperty, grid);
            autoresizeLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, structureListItem);
            return autoresizeLayout;
        }
    }
}
