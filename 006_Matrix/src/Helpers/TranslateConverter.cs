/*
 * Looks up the value's text as a key in the app's string resources and returns the translation.
 * When the lookup yields nothing or only whitespace, the text itself is returned. Null passes
 * through. A TranslateExtension is created once for the ResourceId and ResourceManager it
 * provides. The lookup culture is the current culture, which TranslateExtension.ProvideValue may
 * have set beforehand.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace Matrix.Helpers
{
    public class TranslateConverter : IValueConverter
    {
        TranslateExtension translateExtension { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Created on first use and then reused, so the resource manager is built only once
                // per converter instance.
                this.translateExtension = this.translateExtension ?? new TranslateExtension();
                this.translateExtension.ResourceManager = this.translateExtension.ResourceManager ?? new ResourceManager(this.translateExtension.ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

                var translation = this.translateExtension.ResourceManager?.GetString(value.ToString(), CultureInfo.CurrentCulture);

                // The IsNullOrWhiteSpace test already covers empty strings.
                if (!string.IsNullOrEmpty(translation) && !string.IsNullOrWhiteSpace(translation))
                {
                    return translation;
                }

                return value.ToString();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
