/*
 * Turns a value into a bool for visibility-style bindings, and does the same in both directions.
 * The strings "True" and "False", the ToString forms of a bool, map to that bool. Otherwise, only
 * the "StartingSet" parameter answers, with whether the value is non-null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    class StartingEntityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var shown = false;
            if (value?.ToString() == "True") return true;
            if (value?.ToString() == "False") return false;


            // The parameter is read here whenever the value is neither "True" nor "False", so it
            // must not be null. For example, an entity object with "StartingSet" gives true, and a
            // null value gives false.
            if (parameter.ToString() == "StartingSet")
            {
                shown = value != null;
            }

            return shown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var shown = false;
            if (value?.ToString() == "True") return true;
            if (value?.ToString() == "False") return false;

            if (parameter.ToString() == "StartingSet")
            {
                shown = value != null;
            }

            return shown;
        }
    }
}
