/*
 * Converts image byte buffers to JPEG when their file extension names a format other than PNG or
 * JPEG, and computes fit-within-box sizes. ConvertIfNeededToJpegAsync chooses a path from the
 * lowercased extension alone, never from the bytes, and returns the new bytes with the name
 * renamed to .jpg. Each converter loads the bytes into an in-memory stream and decodes one frame
 * with the Windows imaging codecs into a BGRA8 premultiplied SoftwareBitmap. It then hands that
 * bitmap to EncodeSoftwareBitmapToJpegAsync at quality 90. No state is kept between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Matrix.Shared.Interfaces.Services.Utility;

namespace Matrix.UWP.Services
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// Scales by the smaller of the two ratios so both sides fit inside maxW by maxH and the
        /// source aspect ratio is kept; the result can be larger than the source when the box is
        /// bigger. Example: 4000x3000 into 1024x1024 gives rW 0.256 and rH about 0.341, so r is
        /// 0.256 and the result is 1024x768.
        /// </summary>
        public System.Drawing.Size AspectFitSize(int srcW, int srcH, int maxW, int maxH)
        {
            // A zero or negative source size has no ratio to keep, so the whole box is returned.
            if (srcW <= 0 || srcH <= 0) return new System.Drawing.Size(maxW, maxH);

            float rW = (float)maxW / srcW;
            float rH = (float)maxH / srcH;
            float r = Math.Min(rW, rH);

            // The cast truncates rather than rounds, and the floor of 1 keeps a very thin image
            // from collapsing to zero width or height.
            int newW = Math.Max(1, (int)(srcW * r));
            int newH = Math.Max(1, (int)(srcH * r));
            return new System.Drawing.Size(newW, newH);
        }

        /// <summary>
        /// PNG, JPG, JPEG and any unrecognised extension come back untouched as the same array and
        /// name; recognised formats come back as newly encoded JPEG bytes with a .jpg name.
        /// </summary>
        public async Task<(byte[] bytes, string newName)> ConvertIfNeededToJpegAsync(byte[] srcBytes, string imageName)
        {
            // This check sits outside the try, so a null or empty buffer surfaces as
            // InvalidDataException rather than the generic message below.
            if (srcBytes == null || srcBytes.Length == 0)
                throw new InvalidDataException("Empty image buffer.");

            try
            {
                // Ext yields null when imageName is null, which matches no branch and falls
                // through to the unchanged return.
                var ext = Ext(imageName);
                if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                {
                    Debug.WriteLine($"[IMAGE][CONVERT] {ext.ToUpper()} - No conversion needed");
                    return (srcBytes, imageName);
                }

                if (IsHeicByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] HEIC/HEIF -> JPEG (UWP codec)");
                    var outBytes = await HeicToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsTiffByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] TIFF -> JPEG (best frame, UWP codec)");
                    var outBytes = await TiffToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsBmpByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] BMP -> JPEG (UWP codec)");
                    var outBytes = await BmpToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsWebpByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] WEBP -> JPEG (UWP codec, first frame)");
                    var outBytes = await WebpToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsGifByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] GIF -> JPEG (first frame)");
                    var outBytes = await GifToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsIcoOrCurByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] ICO/CUR -> JPEG (largest icon)");
                    var outBytes = await IcoToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                if (IsAvifByExtension(imageName))
                {
                    Debug.WriteLine("[IMAGE][CONVERT] AVIF -> JPEG (UWP codec)");
                    var outBytes = await AvifToJpegBytesAsync(srcBytes);
                    return (outBytes, NormalizeExtensionToJpeg(imageName));
                }

                Debug.WriteLine("[IMAGE][CONVERT] Unknown format - no conversion");
                return (srcBytes, imageName);
            }
            catch (Exception ex)
            {
                // Any decoder or encoder failure, including a missing codec, is replaced by a
                // single InvalidOperationException; the original exception type and message reach
                // only the debug output.
                Debug.WriteLine($"[IMAGE][CONVERT][ERROR] {ex.GetType().Name}: {ex.Message}");
                throw new InvalidOperationException(
                    "Format not supported on this PC (missing codec or invalid file). Install the image extensions from the Microsoft Store or use PNG/JPEG.");
            }
        }

        /// <summary>
        /// Path.ChangeExtension replaces only the last extension, so "a.b.heic" becomes "a.b.jpg",
        /// and a name with no extension gets ".jpg" appended.
        /// </summary>
        public string NormalizeExtensionToJpeg(string nameOrPath) =>
            Path.ChangeExtension(nameOrPath, ".jpg");

        /// <summary>
        /// Only renames and never converts; a .jpeg name keeps its own extension, while anything
        /// else, including an unknown extension, becomes .jpg.
        /// </summary>
        public string NormalizeExtension(string nameOrPath)
        {
            var ext = Ext(nameOrPath);
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return nameOrPath;
            return NormalizeExtensionToJpeg(nameOrPath);
        }

        private static bool IsHeicByExtension(string p) { var e = Ext(p); return e == ".heic" || e == ".heif"; }
        private static bool IsTiffByExtension(string p) { var e = Ext(p); return e == ".tif" || e == ".tiff"; }
        private static bool IsBmpByExtension(string p) => Ext(p) == ".bmp";
        private static bool IsWebpByExtension(string p) => Ext(p) == ".webp";
        private static bool IsGifByExtension(string p) => Ext(p) == ".gif";
        private static bool IsIcoOrCurByExtension(string p) { var e = Ext(p); return e == ".ico" || e == ".cur"; }
        private static bool IsAvifByExtension(string p) => Ext(p) == ".avif";

        /// <summary>
        /// Returns the extension with its leading dot in lowercase, so ".HEIC" and ".heic" match
        /// the same checks.
        /// </summary>
        private static string Ext(string p) => Path.GetExtension(p)?.ToLowerInvariant();

        private async Task<byte[]> HeicToJpegBytesAsync(byte[] heicBytes)
        {
            // The stream is disposed when the method returns, after every await that uses it has
            // completed.
            using var inStream = new InMemoryRandomAccessStream();
            await inStream.WriteAsync(heicBytes.AsBuffer());
            // Writing leaves the position at the end of the data, so the stream is rewound before
            // the decoder reads from it.
            inStream.Seek(0);
            var decoder = await BitmapDecoder.CreateAsync(inStream);
            // Decoding through the decoder itself, rather than a chosen frame, takes the first
            // frame.
            var swb = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            return await EncodeSoftwareBitmapToJpegAsync(swb, 90);
        }

        private async Task<byte[]> TiffToJpegBytesAsync(byte[] tiffBytes)
        {
            using var inStream = new InMemoryRandomAccessStream();
            await inStream.WriteAsync(tiffBytes.AsBuffer());
            inStream.Seek(0);
            var decoder = await BitmapDecoder.CreateAsync(inStream);
            // Frame 0 is requested explicitly, so a multi-page TIFF yields only its first page.
            var frame = await decoder.GetFrameAsync(0);
            var swb = await frame.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            return await EncodeSoftwareBitmapToJpegAsync(swb, 90);
        }

        private async Task<byte[]> BmpToJpegBytesAsync(byte[] bmpBytes)
        {
            using var inStream = new InMemoryRandomAccessStream();
            await inStream.WriteAsync(bmpBytes.AsBuffer());
            inStream.Seek(0);
            var decoder = await BitmapDecoder.CreateAsync(inStream);
            var swb = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            return await EncodeSoftwareBitmapToJpegAsync(swb, 90);
        }

        /// <summary>
        /// Chooses which frame to decode, then encodes it the same way as the format-specific
        /// converters.
        /// </summary>
        private async Task<byte[]> DecodeWithBitmapDecoderToJpegAsync(byte[] srcBytes, bool pickLargestFrame = true, int preferredFrameIndex = 0)
        {
            using var inStream = new InMemoryRandomAccessStream();
            await inStream.WriteAsync(srcBytes.AsBuffer());
            inStream.Seek(0);
            var decoder = await BitmapDecoder.CreateAsync(inStream);
            uint frameIndex = (uint)preferredFrameIndex;
            // The largest-frame search runs only for multi-frame files, such as an ICO holding
            // several icon sizes.
            if (pickLargestFrame && decoder.FrameCount > 1)
            {
                uint bestIdx = 0; ulong bestArea = 0;
                for (uint i = 0; i < decoder.FrameCount; i++)
                {
                    var f = await decoder.GetFrameAsync(i);
                    // The width and height are multiplied as ulong so large frames cannot overflow
                    // the area. Example: frames of 16x16, 48x48 and 32x32 give areas of 256, 2304
                    // and 1024, so index 1 wins.
                    var area = (ulong)f.PixelWidth * (ulong)f.PixelHeight;
                    // The strict comparison keeps the earliest frame when two frames have the same
                    // area.
                    if (area > bestArea) { bestArea = area; bestIdx = i; }
                }
                frameIndex = bestIdx;
            }
            SoftwareBitmap swb;
            // A single-frame file ignores preferredFrameIndex and is decoded through the decoder
            // directly.
            if (decoder.FrameCount > 1)
            {
                var frame = await decoder.GetFrameAsync(frameIndex);
                swb = await frame.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            }
            else
            {
                swb = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            }
            return await EncodeSoftwareBitmapToJpegAsync(swb, 90);
        }

        /// <summary>
        /// WebP, GIF and AVIF decode frame 0, so an animation yields only its first frame; only
        /// ICO/CUR searches for the largest frame.
        /// </summary>
        private Task<byte[]> WebpToJpegBytesAsync(byte[] webpBytes) => DecodeWithBitmapDecoderToJpegAsync(webpBytes, pickLargestFrame: false, preferredFrameIndex: 0);
        private Task<byte[]> GifToJpegBytesAsync(byte[] gifBytes) => DecodeWithBitmapDecoderToJpegAsync(gifBytes, pickLargestFrame: false, preferredFrameIndex: 0);
        private Task<byte[]> IcoToJpegBytesAsync(byte[] icoBytes) => DecodeWithBitmapDecoderToJpegAsync(icoBytes, pickLargestFrame: true, preferredFrameIndex: 0);
        private Task<byte[]> AvifToJpegBytesAsync(byte[] avifBytes) => DecodeWithBitmapDecoderToJpegAsync(avifBytes, pickLargestFrame: false, preferredFrameIndex: 0);

        private async Task<byte[]> EncodeSoftwareBitmapToJpegAsync(SoftwareBitmap swb, int quality = 90)
        {
            using var outStream = new InMemoryRandomAccessStream();
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, outStream);
            encoder.SetSoftwareBitmap(swb);
            encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Fant;
            // The JPEG encoder takes ImageQuality as a Single between 0 and 1, so the default of
            // 90 becomes 0.9.
            var props = new BitmapPropertySet { { "ImageQuality", new BitmapTypedValue(quality / 100.0, Windows.Foundation.PropertyType.Single) } };
            await encoder.BitmapProperties.SetPropertiesAsync(props);
            // Flushing writes the encoded JPEG into outStream, and its Size is only meaningful
            // after this call.
            await encoder.FlushAsync();
            var outBytes = new byte[outStream.Size];
            // Flushing leaves the position at the end of the written data, so the stream is
            // rewound before it is read back into a buffer sized to match.
            outStream.Seek(0);
            await outStream.ReadAsync(outBytes.AsBuffer(), (uint)outStream.Size, InputStreamOptions.None);
            return outBytes;
        }
    }
}
