/*
 * Wraps a Content in a new TextImageViewModel. The view model holds the Content and its Value
 * parsed as JSON into a TextImageConf. Values that are not Content pass through unchanged, and
 * ConvertBack returns its input as it is.
 */
using System;
using System.Globalization;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class TextImgVmConverter : IValueConverter
    {
        TextImageViewModel txtImgVm { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var content = value as Matrix.Shared.Models.Content;

            if (content == null)
            {
                return value;
            }

            var result = JsonConvert.DeserializeObject<TextImageConf>(content?.Value);

            // A new view model is built on each call, and the property keeps only the latest one.
            txtImgVm = new TextImageViewModel()
            {
                Current = content,
                CurrentValue = result
            };

            return txtImgVm;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
