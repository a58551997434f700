/*
 * Reports whether a bound value is set, or unset when the parameter is "Inverse"; ConvertBack
 * returns whether the incoming value is non-null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class CheckCurrentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;

            try
            {
                // A null parameter takes the non-Inverse branch; a parameter that is not a string
                // makes the cast throw, which shows an alert and leaves false.
                if ((string)parameter == "Inverse")
                {
                    result = value == null;
                }
                else
                {
                    result = value != null;
                }
            }
            catch (Exception e)
            {            
                Application.Current.MainPage.DisplayAlert("Check current converter error"
                    , e.Message, "Ok");
            }
            
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
