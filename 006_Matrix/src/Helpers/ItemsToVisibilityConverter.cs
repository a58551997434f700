/*
 * Turns a bound value into a bool for visibility bindings. Null gives false, and any other value
 * gives true, unless the parameter is "CountCheck"; then the value's Count must be above zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class ItemsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;
            if (value != null)
            {
                if (parameter is string param && param == "CountCheck")
                {
                    // Count is bound at run time through dynamic, so a list of 3 items gives true
                    // and an empty list gives false.
                    retVal = (((dynamic)value).Count > 0) ? true : false;
                }
                else
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
