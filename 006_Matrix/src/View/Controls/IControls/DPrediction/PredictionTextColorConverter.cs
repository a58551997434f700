/*
 * Converts between a colour object exposing R, G, B and A and the Xamarin.Forms Color. The members
 * are read through dynamic, so the FromRgba overload and the ArgbColor assignments are chosen at
 * run time from the actual member types. A value lacking any of the four members throws a runtime
 * binder exception. A null value gives black.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class PredictionTextColorConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return (Color.Black);
            }
            else
            {
                dynamic color = value;
                return (Color.FromRgba(color.R, color.G, color.B, color.A));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return (Color.Black);
            }
            else
            {
                dynamic color = value;
                return (new Matrix.Shared.Plugins.ArgbColor()
                {
                    R = color.R,
                    G = color.G,
                    B = color.B,
                    A = color.A
                });
            }
        }
    }
}
