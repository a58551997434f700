/*
 * Returns the fourth dot-separated part of the value's text, so "A.B.C.Name" gives "Name". Null
 * gives an empty string, and text with fewer than three dots throws IndexOutOfRangeException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Matrix.Shared.Plugins;
using Newtonsoft.Json;

namespace Matrix.Helpers
{
    public class PluginNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = string.Empty;

            if (value != null)
            {
                name = (value.ToString()).Split('.')[3];
            }

            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
