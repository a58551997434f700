// Stand-in for FFImageLoading (.Forms): CachedImage is a plain Image; images load through Xamarin.Forms, so no memory cache of its own is kept.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// Does nothing here. In FFImageLoading it clears the image memory cache.
        /// </summary>
        public void InvalidateMemoryCache() { }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// CacheDuration and DownsampleToViewSize are plain properties that no code here reads. In
        /// FFImageLoading they set how long an image stays cached and whether it is decoded at the
        /// view's size.
        /// </summary>
        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }
    }

    public class ImageSourceConverter : TypeConverter
    {
        const string Resource = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (value == null || !value.StartsWith(Resource)) return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
            var name = value.Substring(Resource.Length);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name));
            return ImageSource.FromResource(name, assembly);
        }
    }
}

namespace FFImageLoading.Work { internal static class Namespace { } }
namespace FFImageLoading.Helpers { internal static class Namespace { } }
namespace FFImageLoading.Forms.Args { internal static class Namespace { } }
