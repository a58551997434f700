/*
 * Builds the template for group key headers, where each header is a horizontal row with one bold
 * label showing the item's Key passed through the translate converter. Style and converter are
 * looked up on the page first and then on the application, so a page entry with the same key wins.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : Rg.Plugins.Popup.Pages.PopupPage
    {
        private DataTemplate CreateKeyHeaderTemplate()
        {
            // The factory runs each time a header is created, so every header gets its own layout
            // and label.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var keyLabel = new Label
                {
                    Style = (Style)FindResource("HeaderTextStyleLight"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                // The path is resolved against each header's binding context, so the shown text is
                // the converted Key value.
                keyLabel.SetBinding(Label.TextProperty,
                    new Binding("Key", converter: (IValueConverter)FindResource("TranslateConverter")));

                layout.Children.Add(keyLabel);
                return layout;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary holds the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
