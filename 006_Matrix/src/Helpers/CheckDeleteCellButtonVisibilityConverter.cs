/*
 * Turns a bound integer count into a boolean that is true only when the count is above two.
 */
using System;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class CheckDeleteCellButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            if (value is int count)
            {
                // For example, 3 gives true, while 2, a negative count or a non-int value such as
                // a long gives false.
                result = count > 2;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
