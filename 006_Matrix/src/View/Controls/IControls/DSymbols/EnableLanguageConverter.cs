/*
 * Turns a language code given as the binding parameter into a boolean that is true when that
 * language's dictionary database file exists in the local application data folder. The bound value
 * is ignored, and conversion works one way only.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DSymbols
{
    public class EnableLanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts false, so a code matching no case, such as lowercase "it", yields false.
            var isEnabled = false;
            var filePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // A null parameter throws here; matching is exact and case-sensitive.
            switch (parameter.ToString())
            {
                case "It":
                    // For example, "It" gives true only if Dictionary_ITA.db is in that folder;
                    // the disk is checked on every conversion.
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_ITA.db"));
                    break;
                case "En":
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_ENU.db"));
                    break;
                case "Fr":
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_FRA.db"));
                    break;
                case "Ge":
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_DEU.db"));
                    break;
                case "Sp":
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_ESN.db"));
                    break;
                case "Ru":
                    isEnabled = File.Exists(Path.Combine(filePath, "Dictionary_RUS.db"));
                    break;
            }

            return isEnabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings must be one-way, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
