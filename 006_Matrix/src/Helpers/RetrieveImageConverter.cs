/*
 * Turns an image file name into its full path under the app folder: Folder, then the current
 * DBName, then Media, then Images. For example, "a.png" becomes Folder/DBName/Media/Images/a.png,
 * and null gives an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Matrix.Shared.ViewModels;

namespace Matrix.Helpers
{
    public class RetrieveImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retFile = string.Empty;

            if (value != null)
            {
                retFile = Path.Combine(AppViewModel.Folder, AppViewModel.App.DBName, "Media", "Images", value.ToString());
            }

            return retFile;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
