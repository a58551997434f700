/*
 * XAML markup extension that returns the translated string for its Text key from the
 * "Matrix.Resources.Resource" resources. The constructor maps App.Culture to a lowercase culture
 * name, and ProvideValue applies that culture before the lookup. TranslateConverter reuses this
 * class for its ResourceId and ResourceManager.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Helpers
{
    /// <summary>
    /// Lets XAML set Text as the element's content.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ResourceManager ResourceManager { get; set; }

        string _text { get; set; }
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        public string ResourceId = "Matrix.Resources.Resource";
        public string CultureId = "";

        /// <summary>
        /// App.Culture is read once, at construction, so a later change to it needs a new
        /// extension. The short forms "ru" and "es" are also accepted, and any other culture, such
        /// as "pt-BR", falls back to "en-us".
        /// </summary>
        public TranslateExtension()
        {
            switch (App.Culture)
            {
                case "en-US":
                    this.CultureId = "en-us";
                    break;
                case "it-IT":
                    this.CultureId = "it-it";
                    break;
                case "fr-FR":
                    this.CultureId = "fr-fr";
                    break;
                case "de-DE":
                    this.CultureId = "de-de";
                    break;
                case "zh-CN":
                    this.CultureId = "zh-cn";
                    break;
                case "ru":
                    this.CultureId = "ru-ru";
                    break;
                case "ru-RU":
                    this.CultureId = "ru-ru";
                    break;
                case "es":
                    this.CultureId = "es-es";
                    break;
                case "es-ES":
                    this.CultureId = "es-es";
                    break;
                default:
                    this.CultureId = "en-us";
                    break;
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key gives null, not an empty string.
            if (Text == null)
                return null;

            if (this.ResourceManager == null)
            {
                this.ResourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            }

            // This replaces the current culture for the running thread, not only for this lookup,
            // so later culture-sensitive code, such as TranslateConverter, uses it too.
            CultureInfo.CurrentCulture = new CultureInfo(CultureId);

            return this.ResourceManager.GetString(Text, CultureInfo.CurrentCulture);
        }
    }
}
