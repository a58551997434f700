/*
 * Builds a data template for a popup text editor wrapped in a styled frame. The editor's enabled
 * state follows the named cell editor, and its text is bound to the current value's content text
 * through the grid working area's binding context. The style lookup looks in the view's resources
 * first and then in the application resources.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor;


public partial class GridEditorView : DisposableContent
{
    private DataTemplate CreateTextEditorPopupTemplate()
    {
        // The factory runs once per template instance, so each popup gets its own editor, frame
        // and name scope.
        return new DataTemplate(() =>
        {
            var textEditorPopup = new Xamarin.Forms.Editor();
            var frame = new ThicknedFrame();

            // The scope registered on the frame lets "TextEditorPopup" be resolved by name inside
            // that instance.
            var scope = new NameScope();
            NameScope.SetNameScope(frame, scope);
            ((INameScope)scope).RegisterName("TextEditorPopup", textEditorPopup);
            if (textEditorPopup.StyleId == null)
            {
                textEditorPopup.StyleId = "TextEditorPopup";
            }

            frame.Style = FindStyle("PopupThicknedFrameBase");

            textEditorPopup.Margin = new Thickness(-10d);
            textEditorPopup.FontSize = 20d;
            textEditorPopup.HeightRequest = 300d;
            textEditorPopup.HorizontalOptions = LayoutOptions.FillAndExpand;
            textEditorPopup.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("IsEnabled", source: this.FindByName<Element>("CellTextEditor")));
            textEditorPopup.Placeholder = (string)new TranslateExtension { Text = "CellTextTextBoxPlaceholder" }.ProvideValue(null);
            textEditorPopup.SetBinding(Xamarin.Forms.Editor.TextProperty,
                new Binding("BindingContext.CurrentControlConfigurationManager.CurrentValue.ContentText",
                    source: this.FindByName<Element>("GridWorkingArea")));
            textEditorPopup.WidthRequest = 250d;

            frame.SetValue(ThicknedFrame.ContentTemplateProperty, textEditorPopup);
            return frame;
        });
    }

    private Style FindStyle(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return (Style)value;
        }

        // When neither dictionary holds the key, this indexer throws instead of returning null.
        return (Style)Application.Current.Resources[key];
    }
}
