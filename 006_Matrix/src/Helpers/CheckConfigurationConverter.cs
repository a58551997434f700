/*
 * Tests whether a bound value is an instance of one of three configuration types named by the
 * parameter, and can invert that answer. The type checks use "is", so subclasses of a named type
 * also match.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.IControls;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class CheckConfigurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            
            // The parameter is the type name, optionally with "Inverse" added; the suffix
            // is ignored when matching the type.
            switch ((parameter as string)?.Replace("Inverse", ""))
            {
                // The case labels come from nameof, so renaming a type changes the string that
                // XAML must pass; an unknown or null parameter leaves false before any inversion.
                case nameof(ConfigBase):
                    if (value is ConfigBase)
                        result = true;

                    break;
                    
                case nameof(BlockableIControlConfiguration):
                    if (value is BlockableIControlConfiguration)
                        result = true;
                    break;

                case nameof(Matrix.View.Controls.IControls.ListItemIControlConfiguration):
                    if (value is Matrix.View
                        .Controls.IControls.ListItemIControlConfiguration)
                        result = true;
                    break;
                default:
                    break;
            }

            // An "Inverse" parameter flips the result.
            if (parameter is string && ((string)parameter).Contains("Inverse"))
            {
                // For example, "ConfigBaseInverse" with a value that is not a ConfigBase gives
                // true, and an unknown name with Inverse also gives true.
                result = !result;
            }
            
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
