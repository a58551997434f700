using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Windows.Storage.Pickers;

namespace Matrix.UWP
{
    /// <summary>Lets the user pick a folder; the path, or null when the picker is closed without one.</summary>
    public class FolderPicker : IFolderPicker
    {
        public async Task<string> PickSingleFolder()
        {
            var picker = new Windows.Storage.Pickers.FolderPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
            picker.FileTypeFilter.Add("*");
            var folder = await picker.PickSingleFolderAsync();
            return folder?.Path;
        }
    }
}
