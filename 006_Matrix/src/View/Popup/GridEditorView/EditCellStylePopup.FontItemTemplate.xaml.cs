/*
 * Builds the item template for a font list, where each label renders a font's name in that font.
 * Style lookup checks the popup's own resources before the application's.
 */
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Point = Xamarin.Forms.Point;

namespace Matrix.View.Popup.GridEditorView
{
    public partial class EditCellStylePopup : MatrixPopup
    {
        private DataTemplate CreateFontItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var fontLabel = new Label { StyleId = "Font" };
                fontLabel.SetBinding(Label.TextProperty, ".");
                fontLabel.Style = FindStyle("TextStyleLight");
                // Both bindings use the item itself, so each item must be a font family name
                // string.
                fontLabel.SetBinding(Label.FontFamilyProperty, ".");
                return fontLabel;
            });
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // A key found here but holding a non-Style yields null without checking
                // application resources.
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            // Null leaves the label unstyled.
            return null;
        }
    }
}
