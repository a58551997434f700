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
            
            // The parameter must be exactly the type name; a parameter with "Inverse" added
            // matches no case and stays false before being inverted.
            switch (parameter)
            {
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

            // An "Inverse" parameter flips the result, so "ConfigBaseInverse" always gives true.
            if (parameter is string && ((string)parameter).Contains("Inverse"))
            {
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
