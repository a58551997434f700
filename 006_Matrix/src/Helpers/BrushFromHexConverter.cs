using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class BrushFromHexConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any string containing "#" goes to Color.FromHex; other strings give a transparent
            // brush. A null value also gives a transparent brush.
            var result = value != null && value.ToString().Contains("#") ? Color.FromHex(value.ToString()) : Color.Transparent;
            return new SolidColorBrush(result);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
