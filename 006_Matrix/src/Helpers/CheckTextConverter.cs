using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// True when the bound text holds something other than blanks.
    /// </summary>
    public class CheckTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
