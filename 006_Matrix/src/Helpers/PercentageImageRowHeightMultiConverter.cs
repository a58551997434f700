using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Gives an image row a star height so that, against a 1* row, it takes the requested
    /// percentage of the combined height. The first value gates the row: if it is empty or not a
    /// string, the height is zero. The second value is the percentage, given as a double, an int or
    /// parseable text.
    /// </summary>
    public class PercentageImageRowHeightMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(values[0] as string))
            {
                return new GridLength(0d, GridUnitType.Absolute);
            }

            // default 50% to fit both image height and text on one line
            double arg = 50;

            if (values.Length > 1 && values[1] != null)
            {
                object val0 = values[1];

                if (values[1] is Double)
                {
                    arg = (Double)val0;
                }
                else if (values[1] is Int32)
                {
                    arg = (Int32)val0;

                }
                else
                {
                    // A failed parse sets arg to 0, which gives a 0* height; the parse uses the
                    // current culture.
                    Double.TryParse(values[1].ToString(), out arg);
                }
            }

            double percentImage = arg / 100;

            // Capping at 0.99 keeps the divisor below non-zero, so 100 percent or more yields 99*.
            if (percentImage >= 1)
            {
                percentImage = 0.99;
            }

            // Example: 50 gives 0.5/0.5 = 1*, an equal split with a 1* row, and 75 gives 0.75/0.25
            // = 3*, a 3:1 split.
            return new GridLength((percentImage / (1 - percentImage)), GridUnitType.Star);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
