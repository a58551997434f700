using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// True when the bound items source holds at least one item; "Inverse" as parameter gives the opposite.
    /// </summary>
    public class CheckSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasItems = value is IEnumerable items && items.Cast<object>().Any();
            return parameter as string == "Inverse" ? !hasItems : hasItems;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
