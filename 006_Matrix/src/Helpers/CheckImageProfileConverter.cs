/*
 * Declares a value converter in which both conversion directions throw NotImplementedException
 * whenever a binding calls them, so it yields no value either way.
 */
using System;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class CheckImageProfileConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();

        }
    }
}
