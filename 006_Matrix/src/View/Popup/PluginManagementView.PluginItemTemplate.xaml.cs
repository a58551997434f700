/*
 * Builds the item template for the plugin list in this popup. Each tile is a mouse-over layout
 * that wraps a colored frame, and the frame holds a stack with an image above a name label. The
 * bindings read IsActive, ItemColor, ImagePath and Name from each item's binding context. Triggers
 * dim and block inactive tiles, and switch the label to dark text on white tiles.
 */
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : Rg.Plugins.Popup.Pages.PopupPage
    {
        private DataTemplate CreatePluginItemTemplate()
        {
            // The factory lambda runs for each realized item, so every tile gets its own controls
            // and trigger instances rather than sharing them.
            return new DataTemplate(() =>
            {
                var itemLayout = new MouseOverLayout();
                itemLayout.SetValue(Frame.CornerRadiusProperty, 9f);
                itemLayout.SetValue(MouseOverLayout.MouseOverBackgroundColorProperty, Color.LightGray);

                // When IsActive matches false, the setters disable the tile, let touches pass
                // through and fade it to 35% opacity. The trigger reverts them once the condition
                // stops matching.
                var inactiveTrigger = new DataTrigger(typeof(MouseOverLayout))
                {
                    Binding = new Binding("IsActive"),
                    Value = "False"
                };
                inactiveTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                inactiveTrigger.Setters.Add(new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
                inactiveTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.35 });
                itemLayout.Triggers.Add(inactiveTrigger);

                var borderItemColor = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 6f
                };
                // Fill and border share ItemColor, so the border takes the same color as the tile.
                borderItemColor.SetBinding(VisualElement.BackgroundColorProperty, "ItemColor");
                borderItemColor.SetBinding(Frame.BorderColorProperty, "ItemColor");

                var content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10),
                    Spacing = 10
                };

                var image = new EmbeddedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                image.SetBinding(EmbeddedImage.EmbeddedImageSourceProperty, "ImagePath");
                content.Children.Add(image);

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("TextStyleDark"),
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                // Name goes through the resource keyed TranslateConverter before it is shown.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("TranslateConverter")));

                // This trigger binds to the frame's resolved BackgroundColor rather than the item,
                // so it reacts to whatever ItemColor produced. A white tile switches the label to
                // a dark text color.
                var whiteTileTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("BackgroundColor", source: borderItemColor),
                    Value = "White"
                };
                whiteTileTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#1b2e40") });
                nameLabel.Triggers.Add(whiteTileTrigger);
                content.Children.Add(nameLabel);

                borderItemColor.Content = content;
                itemLayout.SetValue(ContentView.ContentProperty, borderItemColor);
                return itemLayout;
            });
        }
    }
}
