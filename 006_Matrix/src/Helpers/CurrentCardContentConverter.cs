/*
 * Turns a bound cell into a TextImageViewModel for display by reading the JSON of the cell's first
 * content entry into a TextImageConf.
 */
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.Helpers
{
  public class CurrentCardContentConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null) return value;

      TextImageViewModel tivm = null;

      if (value != null)
      {
        var cell = value as Matrix.Shared.Models.Cell;

        if (cell != null && cell.Contents.Any())
        {
          // Only the first entry's Value is deserialized; any further contents of the cell are
          // ignored.
          TextImageConf conf = JsonConvert.DeserializeObject<TextImageConf>(cell.Contents.FirstOrDefault().Value);
          tivm = new TextImageViewModel { CurrentValue = conf };
        }
      }

      // A value that is not a Cell, or a cell with empty Contents, reaches here with tivm still
      // null.
      return tivm;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
