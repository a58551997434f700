using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class MathMultiplierConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both numbers are parsed with the thread's current culture, not the culture argument;
            // "120" and "0.5" give 60.
            object context = parameter.ToContext();
            double val = double.Parse(value.ToString());
            double ind2;
            ind2 = double.Parse(context.ToString());
            return val * ind2; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
