/*
 * Builds the data template for each settings entry: a two-column grid with an icon bound to
 * "Image" and a bold title bound to "Title", wrapped in a white border. The template factory runs
 * once per item, so every item gets its own controls.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Border;
using System.Net.Mail;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Converters;
namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
        private DataTemplate CreateSettingsItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                // The fixed 50-unit first column holds the icon, and the second column takes the
                // remaining width for the title.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.RowDefinitions.Add(new RowDefinition());

                var icon = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // No column is set here, so the icon stays in column 0.
                icon.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(icon);

                var title = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)FindResource("HeaderTextStyleLight"),
                    TextColor = Color.FromHex("#1B2E40"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(title, 1);
                // The bound title is passed through the TranslateConverter resource before it is
                // shown.
                title.SetBinding(Label.TextProperty, "Title", converter: (IValueConverter)FindResource("TranslateConverter"));
                grid.Children.Add(title);

                // Two corners get a radius of 9 and the other two stay square, and the border has
                // no visible stroke.
                return new SfBorder
                {
                    Margin = new Thickness(0, 0, 2, 0),
                    BackgroundColor = Color.White,
                    BorderWidth = 0,
                    CornerRadius = new Thickness(0, 9, 9, 0),
                    Content = grid
                };
            });
        }
    }

}
