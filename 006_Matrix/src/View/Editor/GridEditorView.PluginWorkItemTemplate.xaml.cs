/*
 * Builds the display template for plugin work items: each item becomes a card with a round,
 * colored icon badge next to a word-wrapped name, inside a light gray rounded border. All three
 * visuals bind to the whole item through one shared converter, and the converter parameter chooses
 * which value it returns.
 */
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.IControls;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.NumericUpDown;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor;

public partial class GridEditorView : DisposableContent
{
    private DataTemplate CreatePluginWorkItemTemplate()
    {
        // The factory runs each time the template is instantiated, so each item gets its own
        // controls, converter lookup and style lookup.
        return new DataTemplate(() =>
        {
            var converter = (IValueConverter)FindTemplateResource("PluginWorkItemDataRetrieverConverter");

            var icon = new EmbeddedImage
            {
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Path "." passes the entire item to the converter; the "Image" parameter asks it for
            // the icon source.
            icon.SetBinding(EmbeddedImage.EmbeddedImageSourceProperty, new Binding(".", converter: converter, converterParameter: "Image"));

            // A corner radius of half the 50-unit size makes the badge a circle; the centered
            // 35-unit icon leaves 7.5 units on each side.
            var iconBorder = new SfBorder
            {
                BorderWidth = 0,
                CornerRadius = new Thickness(25),
                HeightRequest = 50,
                WidthRequest = 50,
                Content = icon
            };
            iconBorder.SetBinding(SfBorder.BackgroundColorProperty, new Binding(".", converter: converter, converterParameter: "Color"));

            var nameLabel = new TranslatedLabel
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindTemplateResource("HeaderTextStyleLight"),
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(TranslatedLabel.TranslatedTextProperty, new Binding(".", converter: converter, converterParameter: "Name"));

            var layout = new StackLayout
            {
                Margin = new Thickness(5),
                Orientation = StackOrientation.Horizontal
            };
            // Adding order sets the horizontal order: badge on the left, name to its right.
            layout.Children.Add(iconBorder);
            layout.Children.Add(nameLabel);

            return new SfBorder
            {
                Margin = new Thickness(10),
                BorderColor = Color.LightGray,
                BorderWidth = 2,
                CornerRadius = new Thickness(15),
                VerticalOptions = LayoutOptions.Fill,
                Content = layout
            };
        });
    }
}
