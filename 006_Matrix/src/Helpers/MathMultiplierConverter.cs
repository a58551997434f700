using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class MathMultiplierConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is parsed with the thread's current culture; the parameter, a number or a
            // text written with a dot, is read with the invariant culture. "120" and "0.5" give 60.
            object context = parameter.ToContext();
            double val = double.Parse(value.ToString());
            double ind2;
            ind2 = global::System.Convert.ToDouble(context, CultureInfo.InvariantCulture);
            return val * ind2; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
