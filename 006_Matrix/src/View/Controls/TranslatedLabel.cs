/*
 * Shows localized text: setting TranslatedText treats the value as a resource key and sets the
 * label's Text to the string found for the current culture.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class TranslatedLabel : Label
    {
        public static readonly BindableProperty TranslatedTextProperty = BindableProperty.Create(
            "TranslatedText", typeof(string), typeof(TranslatedLabel),
            string.Empty, BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((TranslatedLabel)bindable).SetText(newValue == null ? null : newValue.ToString());
            });

        public string TranslatedText
        {
            get
            {
                return (string)GetValue(TranslatedTextProperty);
            }
            set
            {
                SetValue(TranslatedTextProperty, value);
            }
        }

        /// <summary>
        /// A fresh translator is made on each call, and its ResourceManager is built from its
        /// ResourceId when absent. A null key leaves Text as it was, while a key with no resource
        /// makes Text null.
        /// </summary>
        void SetText(string text)
        {
            Helpers.TranslateExtension Translator = new Helpers.TranslateExtension();
            if (Translator.ResourceManager == null)
                Translator.ResourceManager = new ResourceManager(Translator.ResourceId, typeof(Helpers.TranslateExtension).GetTypeInfo().Assembly);
            if (text != null)
                this.Text = Translator.ResourceManager?.GetString(text.ToString(), CultureInfo.CurrentCulture);
        }
    }
}
