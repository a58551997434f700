/*
 * Value converter whose Convert returns index 0 whatever the bound item or parameter. ConvertBack
 * throws, so only one-way bindings work.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class ItemToIndexConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
