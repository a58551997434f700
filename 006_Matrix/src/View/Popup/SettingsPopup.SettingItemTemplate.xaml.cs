/*
 * Builds the data template for one setting tile in the settings popup: a bordered frame holding a
 * centered stack with an image above a bold name label. Each item's Image feeds the picture, and
 * its Name passes through the TranslateConverter resource before it is shown.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
        private DataTemplate CreateSettingItemTemplate()
        {
            // The factory runs once per item, so each entry gets its own frame, layout, image and
            // label rather than sharing view instances.
            return new DataTemplate(() =>
            {
                // Unlike the option tile, this frame gets no CornerRadius and no IsVisible
                // binding, so every setting item in the list is shown.
                var frame = new ThicknedFrame
                {
                    BorderColor = (Color)FindResource("SecondaryColorLightTheme")
                };

                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 10d,
                    VerticalOptions = LayoutOptions.Center
                };

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Binding paths resolve against each item's BindingContext, so items must expose
                // Image and Name properties.
                image.SetBinding(Image.SourceProperty, "Image");
                layout.Children.Add(image);

                var label = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("TextStyleLight"),
                    VerticalOptions = LayoutOptions.Center
                };
                // The label shows the converter's output for Name, not the raw value.
                label.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("TranslateConverter")));
                layout.Children.Add(label);

                // The stack goes to the frame through ContentTemplateProperty, with no
                // MouseOverContentView wrapped around it here.
                frame.SetValue(ThicknedFrame.ContentTemplateProperty, layout);
                return frame;
            });
        }
    }
}
