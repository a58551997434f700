/*
 * Loads an image embedded in the assembly's manifest resources, naming it by prefixing the bound
 * value with the resource namespace, and wraps its bytes in an ImageSource.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace Matrix.Helpers
{
  public class EmbeddedImageConverter : IValueConverter
  {
    #region IValueConverter implementation

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null && parameter == null) return null;
      // For example, "AutoGridPreview.jpg" is looked up as
      // "Matrix.Resources.Images.AutoGridPreview.jpg".
      return EmbeddedImageLoader("Matrix.Resources.Images." + value.ToString());
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion IValueConverter implementation

    private ImageSource EmbeddedImageLoader(string embeddedImagePath)
    {
      ImageSource imgSource = null;
      try
      {
        var assembly = Assembly.GetExecutingAssembly();

        var result = new byte[0];

        if (!string.IsNullOrWhiteSpace(embeddedImagePath))
        {
          using (Stream stream = assembly.GetManifestResourceStream(embeddedImagePath))
          {
            if (stream != null)
            {
              result = new byte[stream.Length];
              stream.Read(result, 0, (int)stream.Length);
            }
          }

          // If no resource has that name, result stays an empty array, so a source is still
          // returned but it yields a zero-length stream.
          imgSource = ImageSource.FromStream(() => new MemoryStream(result));
        }
      }
      catch (Exception) { }

      // Null when the path is blank or when loading threw, since the catch discards the exception.
      return imgSource;
    }
  }
}
