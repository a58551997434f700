/*
 * Builds the item template for a list of styles. Each row shows a square preview frame that draws
 * the item's Name in that style's font, size and colours, followed by a plain name label. The row
 * sits inside a mouse-over view within a ViewCell, and every binding path resolves against the
 * item's BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Controls.DisposableContent
    {
        private DataTemplate CreateStyleItemTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var previewLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // String paths bind to properties of the bound item, so items lacking a property
                // simply leave that value at its default.
                previewLabel.SetBinding(Label.FontFamilyProperty, "FontFamily");
                previewLabel.SetBinding(Label.FontSizeProperty, "TextSize");
                previewLabel.SetBinding(Label.TextProperty, "Name");
                previewLabel.SetBinding(Label.TextColorProperty, "TextColor");

                var stylePreview = new Controls.ThicknedFrame
                {
                    StyleId = "StylePreview",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                stylePreview.SetBinding(Controls.ThicknedFrame.BackgroundColorProperty, "BackgroundColor");
                stylePreview.SetBinding(Controls.ThicknedFrame.BorderColorProperty, "BorderColor");
                stylePreview.SetBinding(Controls.ThicknedFrame.BorderWidthProperty, "BorderThickness");
                stylePreview.SetBinding(Frame.CornerRadiusProperty, "BorderRadius");
                // WidthRequest tracks the frame's own Height, keeping the preview square while
                // FillAndExpand lets the row decide the height.
                stylePreview.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: stylePreview));
                stylePreview.SetValue(Controls.ThicknedFrame.ContentTemplateProperty, previewLabel);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)FindStaticResource("TextStyleLight"),
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var row = new StackLayout
                {
                    Padding = new Thickness(10),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };
                row.Children.Add(stylePreview);
                row.Children.Add(nameLabel);

                // The SelectionColor resource is assigned as the mouse-over background for the
                // whole row.
                var mouseOver = new Controls.MouseOverContentView
                {
                    MouseOverBackgroundColor = (Color)FindStaticResource("SelectionColor"),
                    Content = row
                };

                // The template returns a ViewCell because list cells must be Cell instances rather
                // than bare views.
                var cell = new ViewCell();
                cell.View = mouseOver;
                return cell;
            });
        }
    }
}
