/*
 * Maps a PluginWorkItem to the item in the app's plugin view model whose Name equals the work
 * item's PluginNamespace. Any other value, or a namespace with no match, gives null. ConvertBack
 * runs the same lookup.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class SetCurrentPluginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var vm = AppViewModel.App.PluginViewModel;
            object retVal = null;

            if (value != null)
            {
                // Exact type test, so subclasses of PluginWorkItem give null.
                if (value.GetType() == typeof(PluginWorkItem))
                {
                    // The first match wins when several items share the name.
                    retVal = vm.Items.Where((a) => a.Name == ((PluginWorkItem)value).PluginNamespace).FirstOrDefault();
                }
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(value, targetType, parameter, culture);
        }
    }
}
