/*
 * Identity converter: both Convert and ConvertBack return the value unchanged and ignore the
 * target type, parameter and culture.
 */
using System;
using System.Globalization;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class TextPositionsConverter : IValueConverter
    {
        PositionItem positionItem { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
