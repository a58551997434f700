/*
 * Converter that passes the bound value through unchanged. On the way back it casts to Languages,
 * so null stays null and any other type throws InvalidCastException.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class LanguageListConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((Matrix.Shared.Utility.Languages)value);
        }
    }
}
