// Stand-in for FFImageLoading's UWP renderer: CachedImage is a plain Image here, drawn by nothing, so Init has nothing to set up.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init() { }
    }
}
