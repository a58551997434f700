using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Horizontal for a vertical stack and the other way round.
    /// </summary>
    public class InverseStackOrientationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is StackOrientation.Horizontal ? StackOrientation.Vertical : StackOrientation.Horizontal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    /// <summary>
    /// The name the settings page gives ColorPickerConverter.
    /// </summary>
    public class ColorFromHexConverter : ColorPickerConverter
    {
    }

    /// <summary>
    /// True when the bound tracker setting has the value named by the parameter.
    /// </summary>
    public class CheckTrackerSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && string.Equals(value.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
