/*
 * Reads the value's Value member through dynamic and parses it as JSON into a general JSON.NET
 * object. A null value passes through as null.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class TestConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }

            var t = value.GetType();

            // Late-bound, so a value without a Value member throws at run time. For
            // DeserializeObject to be picked, Value must be a string.
            var conf = ((dynamic)value).Value;

            return JsonConvert.DeserializeObject<object>(conf);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
