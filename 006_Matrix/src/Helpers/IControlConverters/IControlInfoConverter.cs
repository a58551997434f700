/*
 * Turns a dotted content-type string into a display value chosen by the binding parameter. "Name"
 * gives the last dotted segment, "Image" gives an embedded image path, and "Description" gives a
 * resource-style key. Empty input, or a parameter with no case, gives null.
 */
using System;
using System.Globalization;
using System.Linq;
using Matrix.Shared.Models;
using Xamarin.Forms;

namespace Matrix.Helpers.IControlConverters
{
    public class IControlInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object retVal = null;

            // Both the value and the parameter must be non-blank strings. Anything else returns
            // null.
            if (!(value is string contentType) || string.IsNullOrWhiteSpace(contentType) || !(parameter is string param) || string.IsNullOrWhiteSpace(param))
            {
                return retVal;
            }

            switch (param)
            {
                case "Name":
                    retVal = this.getContentTypeName(contentType);
                    break;

                case "Image":
                    var controlTypeName = this.getContentTypeName(contentType);
                    // For example, "A.B.DClock" gives "ControlsImages.DClock.png".
                    retVal = $"ControlsImages.{controlTypeName}.png";
                    break;

                case "Description":
                    retVal = $"{this.getContentTypeName(contentType)}Description";
                    break;

            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Split always yields at least one piece, so a non-blank input never gives null.
        /// "A.B.DClock" gives "DClock", and a trailing dot as in "A." gives an empty name.
        /// </summary>
        private string getContentTypeName(string contentType)
        {
            var retVal = string.Empty;

            if (string.IsNullOrWhiteSpace(contentType))
            {
                return retVal;
            }

            retVal = contentType.Split('.').LastOrDefault();

            return retVal;
        }
    }
}
