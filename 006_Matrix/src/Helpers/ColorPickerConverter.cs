using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Between a colour stored as hex text and the picker's Color.
    /// </summary>
    public class ColorPickerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string hex && !string.IsNullOrWhiteSpace(hex) ? Color.FromHex(hex) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color color ? color.ToHex() : null;
        }
    }
}
