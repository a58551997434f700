/*
 * Turns a bound value into an image for a Xamarin.Forms binding by matching the value's text
 * against a fixed set of culture names, two engine names and gender words. Culture and engine
 * matches load a PNG embedded in the executing assembly through EmbeddedImageLoader. Gender and
 * placeholder words give a file path, and any other text gets the embedded NoFlag image. Nothing
 * is cached, so each conversion reads the resource again.
 */
using System;
using System.IO;
using System.Globalization;
using Xamarin.Forms;
using System.Reflection;

namespace Matrix.View.Plugins.Speak
{
    public class VoiceImagesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null value yields the neutral path as a plain string rather than an ImageSource,
            // unlike every other case.
            if (value == null)
            {
                return "Images\\GenderBigN.png";
            }

            ImageSource sourceImage = null;
            
            // Matching uses ToString and is case-sensitive, so "en-us" falls through to the
            // default NoFlag image.
            switch (value.ToString())
            {
                case "System":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.Environment.png");
                    break;

                case "Acapela":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.Acapela.png");
                    break;

                case "it-IT":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.italy.png");
                    break;

                case "en-GB":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.uk.png");
                    break;

                case "en-US":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.us.png");
                    break;

                case "ca-ES":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.catalan.png");
                    break;

                // Both Spanish cultures share one flag resource.
                case "es-US":
                case "es-ES":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.spain.png");
                    break;

                case "fr-FR":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.france.png");
                    break;

                case "fr-BE":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.belgium.png");
                    break;

                case "de-DE":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.germany.png");
                    break;

                case "nb-NO":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.norway.png");
                    break;

                case "sv-SE":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.sweden.png");
                    break;

                case "en-AU":
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.australia.png");
                    break;

                // A blank, a single space or an ellipsis counts as no selection. These string
                // paths rely on ImageSource's implicit conversion from string, which yields a file
                // image source.
                case " ":
                case "...":
                case "":
                    sourceImage = @"Images\GenderBigN.png";
                    break;

                case "Male":
                    sourceImage = @"Images\MaleBigN.png";
                    break;

                case "Female":
                    sourceImage = @"Images\FemaleBigN.png";
                    break;

                // If the NoFlag resource itself cannot be loaded, the loader returns null and the
                // binding gets no image.
                default:
                    sourceImage = EmbeddedImageLoader("Matrix.View.Plugins.Speak.Flags.NoFlag.png");
                    break;
            }
            
            
            return sourceImage;
        }

        /// <summary>
        /// Hands the incoming value back unchanged, because there is no reverse mapping from an
        /// image to text.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Returns null when the name is blank, when the manifest has no resource with that exact
        /// name, or when any exception occurs, since the catch swallows it.
        /// </summary>
        private ImageSource EmbeddedImageLoader(string embeddedImagePath)
        {
            ImageSource resultImage = null;
            try
            {
                byte[] imageAsBytes;

                var assembly = Assembly.GetExecutingAssembly();
                if (!string.IsNullOrWhiteSpace(embeddedImagePath))
                {
                    using (var stream = assembly.GetManifestResourceStream(embeddedImagePath))
                            {
                        if (stream != null)
                        {
                            // The whole resource is copied into memory before the using block
                            // disposes the stream, so the image no longer depends on that stream.
                            imageAsBytes = new byte[stream.Length];
                            stream.Read(imageAsBytes, 0, (int)stream.Length);

                            // The factory builds a fresh MemoryStream over the same bytes each
                            // time it is called, so the image can be loaded more than once.
                            resultImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return resultImage;
        }
    }
}
