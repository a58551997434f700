/*
 * Chooses which of a work item's two image paths to show: the second path when the parameter is
 * the color White, otherwise the first. A value that is not a PluginWorkItem, or one with neither
 * path set, gives an empty string.
 */
using Matrix.Shared.Utility;
using System;
using System.Globalization;
using Xamarin.Forms;
using Matrix.Shared.ViewModels;

namespace Matrix.Helpers
{
    public class PluginWorkItemColorsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(!(value is Shared.Utility.PluginWorkItem workItem))
            {
                return string.Empty;
            }

            if (workItem.ImagePath == null && workItem.ImagePath2 == null)
            {
                return string.Empty;
            }

            if (parameter is Color color && color == Color.White)
            {
                // If the chosen path is missing, the result is an empty string, not the other
                // path.
                return workItem.ImagePath2 ?? string.Empty;
            }

            return workItem.ImagePath ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
