/*
 * Two file helpers: a synchronous byte save to a path, and an async unzip into the archive's own
 * folder with an optional float progress callback.
 */
using PCLStorage;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Utility
{
    public interface IFileService
    {
        void SaveFile(string path, byte[] data);
        Task UnZipFileInItsFolder(string fileName, string filePath, System.Action<float> progressHandler = null);
    }
}
