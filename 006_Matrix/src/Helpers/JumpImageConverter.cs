/*
 * Picks the image for a cell's jump button from the cell's JumpType and from whether the parameter
 * says "Unselected". A value that is not a Cell is handed back unchanged. Each image is given as a
 * relative path string, which ImageSource turns into a file image source through its implicit
 * conversion from string.
 */
using System;
using System.Globalization;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Helpers
{
    public class JumpImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Cell cell = value as Cell;

            if (cell == null)
            {
                return value;
            }

            ImageSource selectedImage = null;

            // Any other parameter, including null, takes the second branch. The two branches give
            // the same image for ToNextCard and ToNextCardWithReverse and differ only for
            // JumpTypeEnum.None.
            if (parameter?.ToString() == "Unselected")
            {
                switch (cell.JumpType)
                {
                    case JumpTypeEnum.None:
                        selectedImage = "Images\\JumpToNextMiniN.png";
                        break;
                    case JumpTypeEnum.ToNextCard:
                        selectedImage = "Images\\JumpToNextMiniN.png";
                        break;
                    case JumpTypeEnum.ToNextCardWithReverse:
                        selectedImage = "Images\\Reverse.png";
                        break;
                }
            }
            else
            {
                switch (cell.JumpType)
                {
                    case JumpTypeEnum.None:
                        selectedImage = "Images\\JumpToNextMini.png";
                        break;
                    case JumpTypeEnum.ToNextCard:
                        selectedImage = "Images\\JumpToNextMiniN.png";
                        break;
                    case JumpTypeEnum.ToNextCardWithReverse:
                        selectedImage = "Images\\Reverse.png";
                        break;
                }
            }

            // A JumpType outside the three listed cases leaves selectedImage null.
            return selectedImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
