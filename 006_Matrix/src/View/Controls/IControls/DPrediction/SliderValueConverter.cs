/*
 * Rounds a slider's double to the nearest whole number, with ties going to the even neighbour: 2.5
 * gives 2 and 3.5 gives 4. A value that is not a boxed double throws InvalidCastException.
 * ConvertBack returns the value untouched.
 */
using System;
using Xamarin.Forms;
using System.Globalization;


namespace Matrix.View.Controls.IControls.DPrediction
{ 
    public class SliderValueConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (System.Math.Round((double)value, MidpointRounding.ToEven));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value);
        }
    }
}
