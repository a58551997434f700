/*
 * Two binding converters between UWP and Forms values: Windows.UI.Color to and from Forms Color,
 * and a double font size to and from text. Each direction falls back to a default for a value of
 * any other type.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

namespace Matrix.UWP.Renderers
{
    /// <summary>The selection's font colour as a Forms colour.</summary>
    public class FontColorConverter : IValueConverter
    {
        /// <summary>
        /// The int overload of FromRgba scales each 0-255 byte to 0-1, so R 255 becomes 1.0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Windows.UI.Color c ? Color.FromRgba(c.R, c.G, c.B, c.A) : Color.Default;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color c ? c.ToWindowsColor() : default(Windows.UI.Color);
    }

    /// <summary>The selection's font size as text.</summary>
    public class FontSizeConverter : IValueConverter
    {
        /// <summary>
        /// "0.#" keeps at most one decimal in the culture's format: 12.0 gives "12" and 12.34 gives
        /// "12.3".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double size ? size.ToString("0.#", culture) : "";

        /// <summary>
        /// Null, non-string or unparsable input gives 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            double.TryParse(value as string, NumberStyles.Float, culture, out var size) ? size : 0d;
    }
}
