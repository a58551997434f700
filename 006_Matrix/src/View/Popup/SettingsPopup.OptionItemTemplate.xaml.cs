/*
 * Builds, in code, the item template for the settings popup's option list. Each item is a rounded
 * frame, hidden when the item's IsAvailable is false. It holds a grid with a check mark, shown by
 * HasCode, and a centered image and translated name. Styles and the converter are looked up in the
 * page's resources first, then the application's.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// The factory lambda runs once per item, so every item gets its own view tree, and its
        /// bindings resolve against that item's BindingContext.
        /// </summary>
        private DataTemplate CreateOptionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new ThicknedFrame { CornerRadius = 6f };
                frame.SetBinding(VisualElement.IsVisibleProperty, "IsAvailable");

                var grid = new Grid { Padding = new Thickness(10d) };

                var checkedImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("Resources/Images/Checked.png")
                };
                // The check mark and the stack share the grid's single cell, so the check sits
                // over the top-left corner.
                checkedImage.SetBinding(VisualElement.IsVisibleProperty, "HasCode");
                grid.Children.Add(checkedImage);

                var stack = new StackLayout
                {
                    Spacing = 10d,
                    VerticalOptions = LayoutOptions.Center
                };

                var optionImage = new Image { HorizontalOptions = LayoutOptions.Center };
                optionImage.SetBinding(Image.SourceProperty, "Image");
                stack.Children.Add(optionImage);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindTemplateResource("TextStyleLight")
                };
                // If neither resource dictionary has TranslateConverter, the cast yields null and
                // the raw Name value is shown.
                nameLabel.SetBinding(Label.TextProperty,
                    new Binding("Name", converter: (IValueConverter)FindTemplateResource("TranslateConverter")));
                stack.Children.Add(nameLabel);

                grid.Children.Add(stack);

                var mouseOverView = new MouseOverContentView { Content = grid };
                frame.SetValue(ThicknedFrame.ContentTemplateProperty, mouseOverView);

                return frame;
            });
        }

        /// <summary>
        /// A page key overrides an application key of the same name. Null comes back when neither
        /// dictionary has the key.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
