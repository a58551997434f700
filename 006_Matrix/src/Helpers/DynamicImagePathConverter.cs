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
        // Paths (values with the platform's separator) are taken as relative to the app folder,
        // unless they are already in it. Any other value yields null.
        if (value.ToString().Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
          imagePath = value.ToString().StartsWith(AppViewModel.Folder) ? value.ToString() : AppViewModel.Folder + value.ToString();
      }

      return imagePath;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
