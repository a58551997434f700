// Stand-in for the UWP host API (Windows.Storage.Pickers): no user answers a picker here; the folder picker picks the folder the
// PICK_FOLDER setting names (none: it closes without a choice).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId { DocumentsLibrary = 0, ComputerFolder = 1, Desktop = 2, Downloads = 3, MusicLibrary = 5, PicturesLibrary = 6, VideosLibrary = 7 }

    public sealed class FolderPicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public IAsyncOperation<StorageFolder> PickSingleFolderAsync()
        {
            var path = Environment.GetEnvironmentVariable("PICK_FOLDER");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new StorageFolder(path)).AsAsyncOperation();
        }
    }
}
