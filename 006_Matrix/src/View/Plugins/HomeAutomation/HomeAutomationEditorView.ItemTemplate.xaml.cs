/*
 * Builds the list item template for the home automation editor popup. Each item becomes a frame
 * with a blue border that holds a centered image above a translated label, both bound to the
 * item's Image and Name properties.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace Matrix.View.Plugins.HomeAutomation
{
    public partial class HomeAutomationEditorView : PopupPage, IView
    {
        /// <summary>
        /// The returned template is only a factory. Nothing inside runs until the list creates an
        /// item, so the resource lookups happen then.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            // The lambda runs once for each displayed item, so each item gets its own frame, stack
            // and bindings.
            return new DataTemplate(() =>
                                    {
                                        var thicknedFrame = new ThicknedFrame()
                                                                {
                                                                    CornerRadius = 6,

                                                                    BorderColor = (Color)Resources["ElectricBlue"],
                                                                    BorderWidth = new Thickness(2),
                                                                    Margin = new Thickness(10)
                                                                };
                                        var stack = new StackLayout()
                                                        {
                                                            VerticalOptions = LayoutOptions.Center,
                                                            HorizontalOptions = LayoutOptions.Center
                                                        };
                                        stack.Children.Add(new Image()
                                                               {
                                                                   HorizontalOptions = LayoutOptions.Center
                                                               }
                                                               .Bind(Image.SourceProperty, nameof(ListViewItemPair.Image)));

                                        stack.Children.Add(new Label()
                                                               {
                                                                   HorizontalOptions = LayoutOptions.Center
                                                               }
                                                               .Bind(Label.TextProperty, nameof(ListViewItemPair.Name), converter: (IValueConverter)Resources["TranslateConverter"]));

                                        // The stack becomes the frame's content, and the frame is
                                        // the item's root view.
                                        thicknedFrame.ContentTemplate = stack;
                                        return thicknedFrame;
                                    });
        }
    }
}
