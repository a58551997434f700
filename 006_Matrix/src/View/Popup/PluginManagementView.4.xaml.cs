using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.Border;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : Rg.Plugins.Popup.Pages.PopupPage
    {
        private Xamarin.Forms.View CreatePluginItemTemplate()
        {
            // Only the right-hand corners are rounded.
            var border = new SfBorder
            {
                CornerRadius = new Thickness(0, 9, 9, 0),
                Margin = new Thickness(0, 0, 2, 0),
                BorderWidth = 0,
                BackgroundColor = Color.White
            };

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };
            // The fixed 50-unit first column holds the icon; the second column takes the remaining
            // width, so long names truncate there.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            var image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // If the converter key is missing, the cast yields null and the binding passes
            // ImagePath2 through unconverted.
            image.SetBinding(Image.SourceProperty,
                new Binding("ImagePath2", converter: LookupTemplateResource("EmbeddedImageConverter") as IValueConverter));
            grid.Children.Add(image);

            var label = new Label
            {
                Style = LookupTemplateResource("BoldHeaderText") as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty,
                new Binding("Name", converter: LookupTemplateResource("TranslateConverter") as IValueConverter));
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);

            border.Content = grid;
            return border;
        }

        /// <summary>
        /// Looks up the key on this page's resources first, then the application's, so a page-level
        /// entry overrides an app-wide one. Returns null when neither has it.
        /// </summary>
        private object LookupTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
