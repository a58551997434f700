/*
 * Image helpers: an async JPEG conversion that returns the bytes and a new name as a tuple, an
 * aspect-fit size calculation, and a normalizer for file extensions.
 */
using System.Drawing;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Utility
{
    public interface IImageService
    {
        Task<(byte[] bytes, string newName)> ConvertIfNeededToJpegAsync(byte[] srcBytes, string imageName);

        Size AspectFitSize(int srcW, int srcH, int maxW, int maxH);

        string NormalizeExtensionToJpeg(string nameOrPath);
    }
}
