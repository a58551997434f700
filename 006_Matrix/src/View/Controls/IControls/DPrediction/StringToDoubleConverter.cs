using System;
using Xamarin.Forms;
using System.Globalization;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class StringToDoubleConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null becomes "20", giving 20.0. double.Parse uses the current thread culture, not
            // the culture argument, and throws FormatException on non-numeric text.
            return (double.Parse(value?.ToString() ?? "20"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns null for null and otherwise the value's ToString text.
            if (value == null)
            {
                return null;
            }
            else
            {
                return (value.ToString());
            }
        }

    }
}
