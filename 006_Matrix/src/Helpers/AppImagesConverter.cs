/*
 * Loads an ImageSource from the app's embedded image resources, named by the converter parameter.
 * The bound value matters only in the null check, and ConvertBack is not supported.
 */
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class AppImagesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null && parameter == null)
                return null;

            // Prefixes the parameter to build the resource name, so "logo.png" becomes
            // "Matrix.Resources.Images.logo.png", and reads Result so the binding receives the
            // loaded image itself.
            var result = Shared.ViewModels.Commands.EmbeddedImageLoader.CallAsync<ImageSource>(
                    "Matrix.Resources.Images." + parameter.ToString()).Result;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
