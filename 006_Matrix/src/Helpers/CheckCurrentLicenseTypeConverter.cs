/*
 * Answers whether a bound LicenseType satisfies the check named by the parameter, either an exact
 * license type or a capability. Values that are not a LicenseType, including null, give false at
 * once, and so do unknown or non-string parameters.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Matrix.Shared.Models;

namespace Matrix.Helpers
{
    public class CheckCurrentLicenseTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            LicenseType licenseType;

            if (value is LicenseType)
                licenseType = (LicenseType)value;
            else return result;

            // Any exception raised inside the switch is swallowed and reported as false.
            try
            {
                // in caso di nullo value ottengo sempre false;

                switch (parameter as string)
                {
                    // The exact cases compare a single type, so "Editor" is false for a Full
                    // license even though Full can edit; CanEdit checks the capability instead.
                    case "Player":
                        if (licenseType == LicenseType.Player)
                            result = true;
                        break;

                    case "Editor":
                        if (licenseType == LicenseType.Editor)
                            result = true;
                        break;

                    case "Full":
                        if (licenseType == LicenseType.Full)
                            result = true;
                        break;

                    // CanEdit accepts Editor or Full and CanPlay accepts Player or Full, so a Full
                    // license passes both checks while Player and Editor each pass only one.
                    case "CanEdit":
                        if (licenseType == LicenseType.Editor || 
                            licenseType == LicenseType.Full)

                            result = true;
                        break;

                    case "CanPlay":
                        if (licenseType == LicenseType.Player ||
                            licenseType == LicenseType.Full)

                            result = true;
                        break;

                    default:
                        break;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
