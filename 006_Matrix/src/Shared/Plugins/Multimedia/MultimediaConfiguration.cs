/*
 * Holds the multimedia plugin's root folder setting and raises a change notification through
 * OnPropertyChanged only when a differing value is assigned.
 */
namespace Matrix.Shared.Plugins.Multimedia
{
    public class MultimediaConfiguration : ConfigBase
    {
        private string _rootFolder;
        /// <summary>
        /// Root Folder
        /// </summary>
        public string RootFolder
        {
            get => _rootFolder;
            set
            {
                if (value != _rootFolder)
                {
                    _rootFolder = value;
                    OnPropertyChanged(0, nameof(RootFolder));
                }
            }
        }
    }
}
