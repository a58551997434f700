/*
 * Turns an action name bound in Xamarin.Forms into a toolbar icon loaded from images embedded in
 * the executing assembly. Convert maps the value's text to an image file name, prefixes the
 * resource folder path and hands it to EmbeddedImageLoader. That method reads the whole resource
 * into a byte array and wraps it in an ImageSource. The binding works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using System.IO;
using System.Reflection;

namespace Matrix.View.Plugins.Text
{
    public class ActionOnTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty when the value is null or matches no case, so the path becomes just the
            // prefix, no resource by that name is found, and the converter returns null.
            string buttonimage = string.Empty;

            // Matching uses the value's ToString text and is exact and case-sensitive, so "save"
            // gets no icon.
            if (value != null)
                switch (value.ToString())
                {
                    case "New":
                        buttonimage = "NewDoc.png";
                        break;
                    case "Open":
                        buttonimage = "OpenDoc.png";
                        break;
                    case "Save":
                        buttonimage = "SaveDoc.png";
                        break;
                    case "Print":
                        buttonimage = "PrintDoc.png";
                        break;
                    case "Copy":
                        buttonimage = "CopyText.png";
                        break;
                    case "Paste":
                        buttonimage = "PasteText.png";
                        break;
                    case "Cut":
                        buttonimage = "CutText.png";
                        break;
                    case "Bold":
                        buttonimage = "Bold.png";
                        break;
                    case "Italic":
                        buttonimage = "Italic.png";
                        break;
                    case "Underline":
                        buttonimage = "Underline.png";
                        break;
                    case "AlignLeft":
                        buttonimage = "AlignLeft.png";
                        break;
                    case "AlignCenter":
                        buttonimage = "AlignCenter.png";
                        break;
                    case "AlignRight":
                        buttonimage = "AlignRight.png";
                        break;
                    // Some action names differ from their file names: "FontSizeUp" loads
                    // TextUp.png and "InsertTable" loads CreateTable.png.
                    case "FontSizeUp":
                        buttonimage = "TextUp.png";
                        break;
                    case "FontSizeDown":
                        buttonimage = "TextDown.png";
                        break;
                    case "FontColor":
                        buttonimage = "Color.png";
                        break;
                    case "InsertTable":
                        buttonimage = "CreateTable.png";
                        break;
                    case "DeleteTable":
                        buttonimage = "DeleteTable.png";
                        break;
                    case "InsertRow":
                        buttonimage = "AddRow.png";
                        break;
                    case "DeleteRow":
                        buttonimage = "DeleteRow.png";
                        break;
                    case "InsertColumn":
                        buttonimage = "InsertColumn.png";
                        break;
                    case "DeleteColumn":
                        buttonimage = "DeleteColumn.png";
                        break;
                    case "Undo":
                        buttonimage = "Undo.png";
                        break;
                    case "Redo":
                        buttonimage = "Redo.png";
                        break;
                    case "InsertPicture":
                        buttonimage = "Picture.png";
                        break;
                    case "SelectAll":
                        buttonimage = "SelectAll.png";
                        break;
                }

            // Manifest resource names join namespace and folder with dots, so "Save" becomes
            // "Matrix.View.Plugins.Text.TextActionImages.SaveDoc.png".
            return EmbeddedImageLoader("Matrix.View.Plugins.Text.TextActionImages." + buttonimage);

        }

        public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because any write back from the
            // target throws here.
            throw new NotImplementedException();
        }
        private ImageSource EmbeddedImageLoader(string embeddedImagePath)
        {
            ImageSource imageSource = null;
            try
            {
                byte[] imageAsBytes;

                // The images must be embedded in the same assembly as this converter, since only
                // that assembly is searched.
                var assembly = Assembly.GetExecutingAssembly();


                if (!string.IsNullOrWhiteSpace(embeddedImagePath))
                {
                    using (var ms = assembly.GetManifestResourceStream(embeddedImagePath))
                    {
                        // Sizing the buffer from Length needs a stream that knows its length.
                        imageAsBytes = new byte[ms.Length];
                        int offset = 0;
                        // Read may return fewer bytes than asked, so the loop keeps reading until
                        // the buffer is full. A zero read ends it early and leaves the remaining
                        // bytes as zero.
                        while (offset < imageAsBytes.Length)
                        {
                            int read = ms.Read(imageAsBytes, offset, imageAsBytes.Length - offset);
                            if (read == 0)
                                break;
                            offset += read;
                        }
                    }

                    // The lambda captures the finished array and returns a new MemoryStream on
                    // each call, so the image can be loaded more than once without reusing a spent
                    // stream.
                    imageSource = ImageSource.FromStream(() => { return new MemoryStream(imageAsBytes); });
                }
            }
            catch (Exception)
            {
            }
            // Any exception from the code above is caught, and the caller then gets null instead
            // of an image.
            return imageSource;

        }
    }
}
