using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CameraAcquisitionLib
{
    internal static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The image is encoded in the requested format, for example PNG or BMP, so the
                // result is a file-format byte stream and not raw pixels.
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        public static Bitmap ToBitmap(this byte[] bitmapData)
        {
            try
            {
                Bitmap image;
                using (MemoryStream ms = new MemoryStream(bitmapData))
                {
                    // GDI+ requires the source stream to stay open for the bitmap's lifetime.
                    // The decoded bitmap is therefore copied into one that does not depend on
                    // the stream, so disposing the stream here is safe.
                    using (Bitmap decoded = new Bitmap(ms))
                    {
                        image = new Bitmap(decoded);
                    }
                }
                return image;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
