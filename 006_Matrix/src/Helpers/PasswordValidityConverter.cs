/*
 * Reports whether a bound text is long enough to accept as a password. The text must not be blank
 * and must be longer than three characters, so "abcd" gives true and "abc" gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class PasswordValidityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            try
            {
                string text = value?.ToString();

                if (!string.IsNullOrWhiteSpace(text) && text.Length > 3)
                {
                    retVal = true;
                }
            }
            catch (Exception exc)
            {
                // Any exception is shown to the user in an alert, and the result stays false.
                MainPage.DisplayAlert("Errore", exc.Message ?? "", "Ok");
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
