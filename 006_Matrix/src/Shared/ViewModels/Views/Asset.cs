/*
 * Holds the names and paths of one downloadable resource for a selectable list; AssetGroup gathers
 * assets under a name.
 */
using System.Collections.ObjectModel;

namespace Matrix.Shared.ViewModels.Views
{
    /// <summary>
    /// A resource package that can be downloaded from SourcePath to DestinationPath.
    /// </summary>
    public class Asset : BaseViewModel
    {
        private bool isChecked;

        public string GroupName { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Only IsChecked goes through SetProperty; the other properties are plain auto-properties
        /// that raise no change notification of their own.
        /// </summary>
        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }
    }

    /// <summary>
    /// A named list of assets; the list is observable, so adding or removing assets updates bound
    /// views.
    /// </summary>
    public class AssetGroup
    {
        public string Name { get; set; }

        public ObservableCollection<Asset> Assets { get; set; }
    }
}
