using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// A cell content's text: the ContentText of the configuration its Value holds as JSON.
    /// </summary>
    public class ContentTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Matrix.Shared.Models.Content content && !string.IsNullOrWhiteSpace(content.Value)
                ? JObject.Parse(content.Value)["ContentText"]?.ToString()
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The text alone cannot rebuild the content it came from.
            return Binding.DoNothing;
        }
    }
}
