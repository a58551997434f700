/*
 * Value converter that enables a language option only when that language's dictionary file exists
 * in the local application-data folder. The converter parameter picks the language and the bound
 * value is ignored. Any other parameter yields false, and a null parameter throws on ToString. The
 * disk is checked on every conversion. ConvertBack throws, so it suits one-way bindings only.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class EnableLanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = false;
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            switch(parameter.ToString())
            {
                case "It":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_ITA.db"));
                    break;
                case "En":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_ENU.db"));
                    break;
                case "Fr":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_FRA.db"));
                    break;
                case "Ge":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_DEU.db"));
                    break;
                case "Sp":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_ESN.db"));
                    break;
                case "Ru":
                    result = System.IO.File.Exists(System.IO.Path.Combine(folder, "Dictionary_RUS.db"));
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
