using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Matrix.Shared.Plugins.HomeAutomation;
using Matrix.Shared.Plugins;
using Matrix.Helpers;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PluginManagementView : PopupPage
    {
        /// <summary>
        /// Builds the row template for the plugin list: an icon in a fixed 50-unit column and the
        /// translated name filling the rest, inside a hover-highlighting layout wrapped in a
        /// border.
        /// </summary>
        private DataTemplate CreatePluginItemTemplate()
        {
            // The factory runs once per realized row, so each row gets its own controls.
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty,
                    new Binding("ImagePath", converter: (IValueConverter)FindResource("EmbeddedImageConverter")));

                // Tail truncation keeps long translated names to one line ending in an ellipsis
                // instead of widening the row.
                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)FindResource("HeaderTextStyleDark"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty,
                    new Binding("Name", converter: (IValueConverter)FindResource("TranslateConverter")));
                Grid.SetColumn(nameLabel, 1);

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    VerticalOptions = LayoutOptions.Center
                };
                grid.Children.Add(image);
                grid.Children.Add(nameLabel);

                var mouseOverLayout = new MouseOverLayout();
                mouseOverLayout.SetValue(Frame.CornerRadiusProperty, 0f);
                mouseOverLayout.MouseOverBackgroundColor = (Color)FindResource("SelectionColor");
                // The grid is set through the bindable property rather than a typed setter.
                mouseOverLayout.SetValue(MouseOverLayout.ContentTemplateProperty, grid);

                // Only the top-right and bottom-right corners are rounded; the 2-unit right margin
                // keeps that edge clear of the neighbour.
                return new SfBorder
                {
                    CornerRadius = new Thickness(0, 9, 9, 0),
                    BorderWidth = 0,
                    Margin = new Thickness(0, 0, 2, 0),
                    Content = mouseOverLayout
                };
            });
        }

        /// <summary>
        /// A page resource overrides an application resource with the same key. If neither holds
        /// the key, the application dictionary lookup throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
