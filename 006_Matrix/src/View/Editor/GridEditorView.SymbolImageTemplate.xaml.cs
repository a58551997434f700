/*
 * Builds the item template for the grid editor's symbol-image choices: each item becomes a
 * bordered frame with a 60x60 image and a small word caption. Tapping the frame passes the item to
 * a command on the editor's view model.
 */
using Matrix.View.Controls;
using Xamarin.Forms;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private DataTemplate CreateSymbolImageTemplate()
        {
            // The factory runs for every item view created, so each item gets its own frame,
            // recognizer and bindings.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Margin = new Thickness(5d),
                    Padding = new Thickness(5d),
                    BorderColor = Color.LightGray,
                    HasShadow = false
                };

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The item's binding context is the item itself, so the command is reached through
                // GridWorkingArea's binding context instead.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CurrentControlConfigurationManager.SetSymbolImageCommand", source: GridWorkingArea));
                // The path "." passes the whole bound item as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tapGestureRecognizer);

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2d
                };

                object converter;
                // The view's own resources are checked before the application's; if neither has
                // the converter, it stays null and ImagePath binds unconverted.
                if (!Resources.TryGetValue("DynamicImagePathConverter", out converter) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("DynamicImagePathConverter", out converter);
                }

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 60d,
                    WidthRequest = 60d
                };
                // A null ImagePath or a failed binding both show placeholder.png.
                image.SetBinding(Image.SourceProperty, new Binding("ImagePath", converter: converter as IValueConverter)
                {
                    TargetNullValue = "placeholder.png",
                    FallbackValue = "placeholder.png"
                });
                stackLayout.Children.Add(image);

                var label = new Label
                {
                    FontSize = 10d,
                    HorizontalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("Word"));
                stackLayout.Children.Add(label);

                frame.Content = stackLayout;
                return frame;
            });
        }
    }
}
