/*
 * Three commands take untyped parameters and write the symbol framing mode, border thickness and
 * border color onto CurrentValue when it is non-null. The color goes through
 * ColorPickerConverter.ConvertBack and is stored as a string. The class has no access modifier, so
 * it is internal to its assembly.
 */
using System;
using Xamarin.Forms;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.Shared.Plugins;
using Matrix.Shared.Enums;
using Matrix.Helpers;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Text
{
    class DSymbolAreaEditorPreviewViewModel : VMPluginContent<DSymbolAreaConfiguration>
    {
        public Command SetSymbolFramingCommand { get; set; }
        public Command SetSymbolThicknessCommand { get; set; }
        public Command SetSymbolColorCommand { get; set; }

        public DSymbolAreaEditorPreviewViewModel()
        {
            SetSymbolFramingCommand = new Command(arg => SetSymbolFraming(arg));
            SetSymbolThicknessCommand = new Command(arg => SetSymbolThickness(arg));
            SetSymbolColorCommand = new Command(arg => SetSymbolColor(arg));
        }

        private void SetSymbolFraming(object arg)
        {
            SymbolFramingModes selectedFramingMode;
            // The is test passes only for a boxed SymbolFramingModes, so a boxed int of the same
            // value, or null, returns without changing anything.
            if (arg is SymbolFramingModes)
                selectedFramingMode = (SymbolFramingModes)arg;
            else
                return;

            if (CurrentValue != null)
                CurrentValue.SelectedFramingMode = selectedFramingMode;
        }

        private void SetSymbolThickness(object arg)
        {
            // Convert.ToInt32 accepts numeric strings such as "3" and rounds doubles half to even.
            // A null argument yields 0, which is still stored.
            var converter = Convert.ToInt32(arg);

            if (CurrentValue != null)
                CurrentValue.SymbolBorderThickness = converter;
        }

        private void SetSymbolColor(object arg)
        {
            var colorConverter = new ColorPickerConverter();
            // The stored text is the ToString form of whatever ConvertBack returns, so its format
            // depends on that converter.
            var strColor = colorConverter.ConvertBack(arg, null, null, null).ToString();

            if (CurrentValue != null)
                CurrentValue.SymbolBorderColor = strColor;
        }

        public override void Dispose() { }
    }
}
