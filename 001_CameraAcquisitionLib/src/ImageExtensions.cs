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
                    // Disposing the stream here can make later use of the bitmap fail, depending
                    // on the format.
                    image = new Bitmap(ms);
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
