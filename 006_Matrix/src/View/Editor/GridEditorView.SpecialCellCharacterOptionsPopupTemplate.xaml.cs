/*
 * Builds a popup data template for special-cell character options: each use creates a frame whose
 * context is bound to the grid working area's current configuration value, with a fixed-width
 * templated view as its content. Styles and templates are looked up by key.
 */
using System.ComponentModel;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.IControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private DataTemplate CreateSpecialCellCharacterOptionsPopupTemplate()
        {
            return new DataTemplate(() =>
            {
                var optionsView = new TemplatedView();
                var frame = new ThicknedFrame();

                // Binding through GridWorkingArea lets the frame's context follow configuration
                // changes, and the content view inherits that context.
                frame.SetBinding(BindableObject.BindingContextProperty,
                    new Binding("BindingContext.CurrentControlConfigurationManager.CurrentValue", source: GridWorkingArea));
                // A missing key gives null and leaves the style unset. An entry of another type
                // makes this cast throw.
                frame.Style = (Style)LookupStaticResource("PopupThicknedFrameBase");

                optionsView.ControlTemplate = (ControlTemplate)LookupStaticResource("SpecialCellCharacterOptionsTemplate");
                optionsView.WidthRequest = 275d;

                frame.SetValue(ThicknedFrame.ContentTemplateProperty, optionsView);
                return frame;
            });
        }

        private object LookupStaticResource(string key)
        {
            // The view's own resources win over an application entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
