// Stand-in for the UWP host API (Windows.Graphics.Imaging): decoding and encoding bitmaps, handed on to SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat { Unknown = 0, Rgba8 = 30, Bgra8 = 87, Gray8 = 62 }
    public enum BitmapAlphaMode { Premultiplied, Straight, Ignore }
    public enum BitmapInterpolationMode { NearestNeighbor, Linear, Cubic, Fant }

    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(SKBitmap bitmap) { Bitmap = bitmap; }
        internal SKBitmap Bitmap { get; }
        public int PixelWidth => Bitmap.Width;
        public int PixelHeight => Bitmap.Height;
        public void Dispose() => Bitmap.Dispose();
    }

    public sealed class BitmapFrame
    {
        readonly SKCodec codec;
        readonly int index;

        internal BitmapFrame(SKCodec codec, int index) { this.codec = codec; this.index = index; }

        public uint PixelWidth => (uint)codec.Info.Width;
        public uint PixelHeight => (uint)codec.Info.Height;

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode)
        {
            // pixelFormat is ignored and the pixels are always BGRA 8888, whereas UWP converts to
            // the format asked for, so Rgba8 or Gray8 still gets BGRA.
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, alphaMode == BitmapAlphaMode.Premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul);
            var bitmap = new SKBitmap(info);
            var result = codec.GetPixels(info, bitmap.GetPixels(), new SKCodecOptions(index));
            if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                throw new InvalidDataException("Cannot decode the image: " + result);
            return Task.FromResult(new SoftwareBitmap(bitmap)).AsAsyncOperation();
        }
    }

    public sealed class BitmapDecoder
    {
        readonly SKCodec codec;

        BitmapDecoder(SKCodec codec) { this.codec = codec; }

        public uint FrameCount => (uint)Math.Max(1, codec.FrameCount);
        internal SKEncodedImageFormat EncodedFormat => codec.EncodedFormat;

        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            var copy = new MemoryStream();
            stream.AsStream().CopyTo(copy);
            copy.Position = 0;
            var codec = SKCodec.Create(copy) ?? throw new InvalidDataException("No codec for this image");
            return Task.FromResult(new BitmapDecoder(codec)).AsAsyncOperation();
        }

        public IAsyncOperation<BitmapFrame> GetFrameAsync(uint frameIndex) => Task.FromResult(new BitmapFrame(codec, (int)frameIndex)).AsAsyncOperation();

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode) =>
            new BitmapFrame(codec, 0).GetSoftwareBitmapAsync(pixelFormat, alphaMode);
    }

    public sealed class BitmapTransform
    {
        public BitmapInterpolationMode InterpolationMode { get; set; }
    }

    public sealed class BitmapTypedValue
    {
        public BitmapTypedValue(object value, PropertyType type) { Value = value; Type = type; }
        public object Value { get; }
        public PropertyType Type { get; }
    }

    public sealed class BitmapPropertySet : Dictionary<string, BitmapTypedValue> { }

    public sealed class BitmapProperties
    {
        internal BitmapPropertySet Values { get; } = new BitmapPropertySet();

        public IAsyncAction SetPropertiesAsync(IEnumerable<KeyValuePair<string, BitmapTypedValue>> propertiesToSet)
        {
            // Properties are only stored, not written into the image's metadata as under UWP;
            // FlushAsync reads just ImageQuality, and only for a JPEG, so 0.85 gives quality 85.
            foreach (var property in propertiesToSet) Values[property.Key] = property.Value;
            return Task.CompletedTask.AsAsyncAction();
        }
    }

    public sealed class BitmapEncoder
    {
        public static Guid JpegEncoderId { get; } = new Guid("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");
        public static Guid PngEncoderId { get; } = new Guid("27949969-876a-41d7-9447-568f6a35a4dc");

        readonly Guid encoderId;
        readonly IRandomAccessStream stream;
        SoftwareBitmap bitmap;

        BitmapEncoder(Guid encoderId, IRandomAccessStream stream) { this.encoderId = encoderId; this.stream = stream; }

        /// <summary>Re-encodes the decoder's image (first frame) in its own format into the stream.</summary>
        public static IAsyncOperation<BitmapEncoder> CreateForTranscodingAsync(IRandomAccessStream stream, BitmapDecoder bitmapDecoder)
        {
            // Only a PNG source is re-encoded as PNG here; a GIF, BMP, WebP or any other source
            // comes out as JPEG, while UWP transcodes into the decoder's own format.
            var encoder = new BitmapEncoder(bitmapDecoder.EncodedFormat == SKEncodedImageFormat.Png ? PngEncoderId : JpegEncoderId, stream);
            encoder.bitmap = bitmapDecoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied).GetAwaiter().GetResult();
            return Task.FromResult(encoder).AsAsyncOperation();
        }

        /// <summary>
        /// FlushAsync never applies this transform, so no scaling, rotation or cropping happens,
        /// unlike UWP's encoder.
        /// </summary>
        public BitmapTransform BitmapTransform { get; } = new BitmapTransform();
        public BitmapProperties BitmapProperties { get; } = new BitmapProperties();

        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream) => Task.FromResult(new BitmapEncoder(encoderId, stream)).AsAsyncOperation();

        public void SetSoftwareBitmap(SoftwareBitmap bitmap) => this.bitmap = bitmap;

        /// <summary>Writes the bitmap in the encoder's format; a JPEG takes its quality (0..1) from the ImageQuality property.</summary>
        public IAsyncAction FlushAsync()
        {
            var jpeg = encoderId == JpegEncoderId;
            var quality = jpeg && BitmapProperties.Values.TryGetValue("ImageQuality", out var q) ? (int)(Convert.ToDouble(q.Value) * 100) : 100;
            using (var image = SKImage.FromBitmap(bitmap.Bitmap))
            using (var data = image.Encode(jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality))
                data.SaveTo(stream.AsStream());
            return Task.CompletedTask.AsAsyncAction();
        }
    }
}
