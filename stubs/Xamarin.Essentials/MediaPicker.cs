// Stand-in for Xamarin.Essentials: there is no picker window here; the picked photo is the file the PICK_FILE setting names (none: cancelled).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync()
        {
            var path = Environment.GetEnvironmentVariable("PICK_FILE");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
