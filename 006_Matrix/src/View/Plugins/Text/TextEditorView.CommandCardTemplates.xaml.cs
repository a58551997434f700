/*
 * Builds the text editor's two command card templates, plain and selected, each wrapping an image
 * above a caption that both bind to the item itself. The image source passes through a converter
 * looked up first in the view's resources, then in the application's.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Matrix.View.Plugins.Text;

public partial class TextEditorView
{
    #region -------------------- Card templates --------------------

    private DataTemplate CreateCardTemplate()
    {
        return new DataTemplate(() =>
        {
            // Each template invocation builds a new border and controls, so no card shares visual
            // elements with another.
            var border = CreateCardBorder();
            border.BorderColor = Color.Transparent;
            border.Padding = new Thickness(2);
            return border;
        });
    }

    private DataTemplate CreateSelectedCardTemplate()
    {
        return new DataTemplate(() =>
        {
            var border = CreateCardBorder();
            // Unlike the plain card's transparent border with padding 2, the selected card draws a
            // 3-wide blue border with padding 3.
            border.BorderColor = Color.DodgerBlue;
            border.Padding = new Thickness(3);
            border.CornerRadius = new Thickness(3);
            border.BorderWidth = 3;
            return border;
        });
    }

    private SfBorder CreateCardBorder()
    {
        var image = new Image();
        image.SetBinding(Image.SourceProperty, new Binding(".", converter: FindActionOnTextConverter()));

        var label = new Label
        {
            FontSize = 12,
            TextColor = Color.DimGray,
            HorizontalOptions = LayoutOptions.Center
        };
        label.SetBinding(Label.TextProperty, new Binding("."));

        var stack = new StackLayout();
        stack.Children.Add(image);
        stack.Children.Add(label);

        return new SfBorder { Content = stack };
    }

    private IValueConverter FindActionOnTextConverter()
    {
        const string key = "ActionOnTextConverter";

        // View resources win when both define the key; a value under that key that is not a
        // converter returns null immediately instead of falling through to application resources.
        if (Resources != null && Resources.TryGetValue(key, out var converter))
            return converter as IValueConverter;

        var appResources = Application.Current?.Resources;
        if (appResources != null && appResources.TryGetValue(key, out converter))
            return converter as IValueConverter;

        // Null leaves the image binding without a converter.
        return null;
    }

    #endregion
}
