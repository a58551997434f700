/*
 * Builds the data template for an info card in the plugin management popup: a vertical marker
 * beside word-wrapped instructions, centered inside a rounded white border.
 */
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.PopupLayout;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : PopupPage
    {
        private DataTemplate CreateInfoTemplate()
        {
            // The factory lambda runs each time the template is inflated, so each use gets its own
            // marker, label and border instead of sharing view instances.
            return new DataTemplate(() =>
            {
                // The marker's appearance comes entirely from the VerticalMarker style resource.
                var marker = new BoxView
                {
                    Style = (Style)FindResource("VerticalMarker")
                };

                var info = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "Fai doppio click su un comando per aggiungerlo, oppure                                                 seleziona il comando che desideri e clicca sul tasto + che compare affianco al nome del comando."
                };

                // Horizontal orientation puts the marker to the left of the text, and the 20-unit
                // margin keeps both off the border's edge.
                var content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20),
                    Children = { marker, info }
                };

                // The first corner value is 0, so one corner stays square while the other three
                // round by 15.
                return new SfBorder
                {
                    CornerRadius = new Thickness(0, 15, 15, 15),
                    BorderColor = (Color)FindResource("SecondaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    Content = content
                };
            });
        }
    }
}
