/*
 * Binding converter whose Convert returns an empty string for any input, and whose ConvertBack
 * throws NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers.IControlConverters
{
    class IControlNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
