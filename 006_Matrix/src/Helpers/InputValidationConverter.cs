using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Returns a bool for the rule named by the parameter. "EmptyString" is true for non-blank
    /// text, and "EmptyStringInverse" is true for blank text. "Email" and "Numbers" are true when
    /// the text does not match their pattern, and also when it is blank. A null or unknown
    /// parameter returns false, and a parameter that is not a string makes the cast throw.
    /// </summary>
    public class InputValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isValid = false;


            string param = (string)parameter;

            switch (param)
            {

                case "EmptyString":
                    if (!string.IsNullOrWhiteSpace(value == null ? null : value.ToString()))
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                    break;
                case "EmptyStringInverse":
                    if (string.IsNullOrWhiteSpace(value == null ? null : value.ToString()))
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                    break;
                case "Email":
                    Regex rx = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$", RegexOptions.Singleline | RegexOptions.CultureInvariant);
                    if (value!=null) isValid = !rx.Match(value.ToString()).Success;
                    // Blank input overrides the match result with true.
                    if (string.IsNullOrWhiteSpace(value == null ? null : value.ToString()))
                    {
                        isValid = true;
                    }
                    break;
                case "Numbers":
                    Regex regex = new Regex(@"^[0-9]+$");
                    // Example: "123" matches and gives false, while "12a" fails the pattern and
                    // gives true.
                    if (value != null) isValid = !regex.Match(value.ToString()).Success;
                    if (string.IsNullOrWhiteSpace(value == null ? null : value.ToString()))
                    {
                        isValid = true;
                    }
                    break;
            }

            return isValid;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
