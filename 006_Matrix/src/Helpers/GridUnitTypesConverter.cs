using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Maps "R*" and "C*" to GridLength.Star and "RAuto" and "CAuto" to GridLength.Auto, so row and
    /// column sizes can be bound from strings.
    /// </summary>
    public class GridUnitTypesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The default struct has Value 0 with GridUnitType 0, which is Absolute, so a null or
            // unrecognised value collapses the row or column to zero size.
            GridLength res = new GridLength();

            if (value!=null)
            {
                switch (value.ToString())
                {
                    case "R*":
                    case "C*":
                        res = GridLength.Star; break;
                    case "RAuto":
                    case "CAuto":
                        res = GridLength.Auto; break;
                }
            }

            return res; ;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
