using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
  public class DynamicImagePathConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null) return value;

      ImageSource imagePath = null;

      // Only these three bare file names, with no backslash, load as pictures shipped inside the
      // app.
      if (!value.ToString().Contains("\\") && (value.ToString() == "AutoUserPreview.png" || value.ToString() == "AutoStructurePreview.png" ||
        value.ToString() == "AutoGridPreview.jpg"))
      {
        EmbeddedImageConverter d = new EmbeddedImageConverter();
        imagePath = (ImageSource)d.Convert(value.ToString(), targetType, null, null);
      }
      else
      {
        // Values with a backslash are taken as relative to the app folder. Any other value yields
        // null.
        if (value.ToString().Contains("\\"))
          imagePath = AppViewModel.Folder + value.ToString();
      }

      return imagePath;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
