/*
 * Folder picker contract that returns the chosen folder as a string.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces
{
    public interface IFolderPicker
    {
        Task<string> PickSingleFolder();
    }
}
