/*
 * Binding converter that passes values through on Convert. On ConvertBack it ignores the value and
 * returns the parameter's Source.BindingContext.Current.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class SelectedControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Resolved with dynamic at run time, so a parameter without these members throws a
            // runtime binder exception.
            return ((dynamic)parameter).Source.BindingContext.Current;
        }
    }
}
