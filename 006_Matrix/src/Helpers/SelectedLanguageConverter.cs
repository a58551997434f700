/*
 * Two-way mapping between culture codes and language display names, for a language picker. Convert
 * turns a code such as "en-US" into "English", and ConvertBack turns "English" back into "en-US".
 * Both sides accept either a plain value, read through ToString, or a LanguageItem, read through
 * its Name. Italian is the fallback both ways: an unknown or null input becomes "Italiano" on
 * Convert and "it-IT" on ConvertBack. Only Convert catches exceptions. It reports them in an alert
 * and returns its result as it stands at that point.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class SelectedLanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string currentLanguage = string.Empty;

            try
            {
                var translation = (value != null)? value.ToString():null;

                // The exact-type test does not match subclasses of LanguageItem, which fall back
                // to ToString.
                if(value?.GetType() == typeof(Matrix.View.Controls.LanguageItem))
                { 
                    translation = ((Matrix.View.Controls.LanguageItem)value).Name;
                }

                switch(translation)
                {
                    case "en-US":
                        currentLanguage = "English";
                        break;
                    case "it-IT":
                        currentLanguage = "Italiano";
                        break;
                    case "fr-FR":
                        currentLanguage = "Français";
                        break;
                    case "de-DE":
                        currentLanguage = "Deutsch";
                        break;
                    case "es-ES":
                        currentLanguage = "Español";
                        break;
                    case "zh-CN":
                        currentLanguage = "中国";
                        break;
                    case "ru-RU":
                        currentLanguage = "Русский";
                        break;
                    // A null or unlisted code, such as "pt-BR", shows as Italian.
                    default:
                        currentLanguage = "Italiano";
                        break;
                }
            }
            catch (Exception ex)
            {
                // When the failure comes before the switch, the empty string is returned.
                MainPage.DisplayAlert("Errore", ex.Message ?? "", "Ok");           
            }

            return currentLanguage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string culturelanguage = string.Empty;

            var currentLanguage = (value != null) ? value.ToString() : null;

            // As in Convert, only an exact LanguageItem uses its Name.
            if (value?.GetType() == typeof(Matrix.View.Controls.LanguageItem))
            {
                currentLanguage = ((Matrix.View.Controls.LanguageItem)value).Name;
            }

            switch (currentLanguage)
            {
                case "English":
                    culturelanguage = "en-US";
                    break;
                case "Italiano":
                    culturelanguage = "it-IT";
                    break;
                case "Français":
                    culturelanguage = "fr-FR";
                    break;
                case "Deutsch":
                    culturelanguage = "de-DE";
                    break;
                case "Español":
                    culturelanguage = "es-ES";
                    break;
                case "中国":
                    culturelanguage = "zh-CN";
                    break;
                case "Русский":
                    culturelanguage = "ru-RU";
                    break;
                // An unlisted name, or a null value, maps to "it-IT".
                default:
                    culturelanguage = "it-IT";
                    break;

            }

            return culturelanguage;
        }
    }
}
