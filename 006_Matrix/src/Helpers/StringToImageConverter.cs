/*
 * Builds an image source from a file name by putting AppViewModel.Folder in front of it. Null
 * gives null. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class StringToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // No separator is added, so Folder must end with one: a folder of "/data/" and a value
            // of "a.png" give "/data/a.png".
            return ImageSource.FromFile($"{AppViewModel.Folder}{value.ToString()}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
