using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// With "CheckCurrent" as parameter: true when an item is selected.
    /// </summary>
    public class CheckItemsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter as string == "CheckCurrent" && value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
