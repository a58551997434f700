/*
 * Maps between GridSpacingEnum member names and numeric spacing values for bindings. Convert turns
 * a name into a double from 0.5 to 5, and ConvertBack turns a number back into the enum member.
 * Unrecognised input gives 0 in one direction and Small in the other, so those values do not
 * round-trip.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class CellSpacingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts at 0 so that a null value or an unknown name gives no spacing at all.
            double result = 0;
            
            // Matches on the value's string form, so both an enum value and its name as a string
            // work, since an enum's ToString gives its member name.
            switch (value?.ToString())
            {
                case nameof(GridSpacingEnum.ExtraSmall):
                    result = 0.5;
                    break;
                case nameof(GridSpacingEnum.Small):
                    result = 1;
                    break;
                case nameof(GridSpacingEnum.Medium):
                    result = 2;
                    break;
                case nameof(GridSpacingEnum.Large):
                    result = 3;
                    break;
                case nameof(GridSpacingEnum.ExtraLarge):
                    result = 4;
                    break;
                case nameof(GridSpacingEnum.Maxi):
                    result = 5;
                    break;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Small is the fallback for null and for any number not listed below, such as 2.5 or
            // 6.
            var result = GridSpacingEnum.Small;

            if (value == null)
                return result;

            // Matched as exact strings formatted with the invariant culture, so 0.5 always uses a
            // dot; anything else falls back to Small.
            switch (global::System.Convert.ToString(value, CultureInfo.InvariantCulture))
            {
                case "0.5":
                    result = GridSpacingEnum.ExtraSmall;
                    break;
                case "1":
                    result = GridSpacingEnum.Small;
                    break;
                case "2":
                    result = GridSpacingEnum.Medium;
                    break;
                case "3":
                    result = GridSpacingEnum.Large;
                    break;
                case "4":
                    result = GridSpacingEnum.ExtraLarge;
                    break;
                case "5":
                    result = GridSpacingEnum.Maxi;
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}
