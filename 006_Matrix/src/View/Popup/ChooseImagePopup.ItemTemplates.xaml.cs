/*
 * Builds in code the two item templates the popup uses. One is an image row with a translated
 * label inside a white bordered container; the other is a plain framed text item. Styles and
 * converters come through GetResource, which checks the page's own resources first and then the
 * application-wide ones.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ChooseImagePopup : PopupPage, IView
    {
        /// <summary>
        /// Each item binds SecondImage to the image in the fixed 50-unit first column, and Text,
        /// run through TranslateConverter, to the bold label in the remaining column.
        /// </summary>
        private DataTemplate CreateImageItemTemplate()
        {
            // GetResource runs inside this factory, so the lookups repeat for every item the
            // template creates.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.RowDefinitions.Add(new RowDefinition());

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, "SecondImage");
                grid.Children.Add(image);

                var label = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)GetResource("HeaderTextStyleLight"),
                    TextColor = Color.FromRgb(27, 46, 64),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)GetResource("TranslateConverter")));
                grid.Children.Add(label);

                var border = new SfBorder
                {
                    Margin = new Thickness(0, 0, 2, 0),
                    BorderWidth = 0,
                    CornerRadius = new Thickness(0, 9, 9, 0),
                    Content = grid
                };
                border.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                return border;
            });
        }

        private DataTemplate CreateTextItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                // The path "." binds the label to the item object itself rather than to one of its
                // properties.
                label.SetBinding(Label.TextProperty, ".");

                return new Frame
                {
                    Margin = new Thickness(2),
                    Padding = new Thickness(5),
                    BorderColor = Color.LightGray,
                    HasShadow = false,
                    Content = label
                };
            });
        }

        /// <summary>
        /// The page's dictionary takes precedence. If a key is in neither dictionary, the
        /// application indexer lookup fails instead of returning null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
