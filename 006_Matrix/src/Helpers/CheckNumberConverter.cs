/*
 * Turns a bound number into a bool by comparing it with the limit in the parameter. For example,
 * "5,higher" with a value of 7 gives true and "5,lower" with 7 gives false. Any mode other than
 * higher or lower tests for equality. A null value counts as 0, and ConvertBack always throws, so
 * only one-way bindings work.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Compares the bound number with the parameter "limit,mode", mode being higher, lower or equal ("0,higher").
    /// </summary>
    public class CheckNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must hold a comma, or parts[1] is out of range. The limit is parsed
            // with the invariant culture, so "0.5,higher" needs a dot.
            var parts = ((string)parameter).Split(',');
            double number = System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
            double limit = double.Parse(parts[0], CultureInfo.InvariantCulture);

            switch (parts[1].Trim())
            {
                case "higher":
                    return number > limit;
                case "lower":
                    return number < limit;
                default:
                    return number == limit;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
