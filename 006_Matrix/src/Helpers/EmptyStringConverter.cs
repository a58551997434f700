using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
  /// <summary>
  /// Empty string converter is used to convert the string type value to boolean type.
  /// </summary>
  public class EmptyStringConverter : IValueConverter
  {
    #region IValueConverter implementation
    /// <summary>
    /// Null, non-string or whitespace values count as empty. The parameter "Inverse" flips the
    /// result, and any other parameter keeps it as is.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string param = (string)parameter;
      if (string.IsNullOrWhiteSpace(value as string))
      {
        return param == "Inverse" ? true : false;
      }

      return param == "Inverse" ? false : true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
    #endregion IValueConverter implementation
  }
}
