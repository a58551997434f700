// Stand-in for Xam.Plugin.SimpleColorPicker: ColorPickerEntry shows its Color as hex text and takes a colour typed into it; no mixing dialog is shown.
using Xamarin.Forms;

namespace Xam.Plugin.SimpleColorPicker
{
    public class ColorPickerEntry : Entry
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ColorPickerEntry), Color.Default, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ColorPickerEntry)b).Text = ((Color)n).ToHex());

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color ColorPreviewButtonBorder { get; set; }
        public string DialogTitle { get; set; }
        public Color DialogColor { get; set; }
        public bool ShowColorPreview { get; set; }

        public ColorPickerEntry()
        {
            TextChanged += (s, e) =>
            {
                try { Color = (Color)new ColorTypeConverter().ConvertFromInvariantString(e.NewTextValue); }
                catch (System.InvalidOperationException) { }
            };
        }
    }
}
