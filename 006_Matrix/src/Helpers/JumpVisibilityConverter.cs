/*
 * Returns the negation of the converter parameter and ignores the bound value. The parameter must
 * be a boxed bool, so a string such as "True" written in markup throws on the cast.
 */
using System;
using System.Globalization;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class JumpVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
