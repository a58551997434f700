// Stand-in for Plugin.FilePicker: there is no picker window here; the picked file is the one the PICK_FILE setting names (none: cancelled).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new SettingFilePicker();

        class SettingFilePicker : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = Environment.GetEnvironmentVariable("PICK_FILE");
                var allowed = !string.IsNullOrEmpty(path) && (allowedTypes == null || allowedTypes.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase));
                // This stub gives back an already finished task at once, while Plug-in
                // FilePicker's task completes only when the user closes the platform picker.
                return Task.FromResult(allowed ? new FileData(path) : null);
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }

    public class FileData
    {
        public FileData(string filePath) { FilePath = filePath; }

        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public byte[] DataArray => File.ReadAllBytes(FilePath);
    }
}
