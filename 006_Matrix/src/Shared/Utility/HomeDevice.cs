/*
 * Holds a home device with its list of remote controls. It notifies only when the whole list is
 * replaced.
 */
namespace Matrix.Shared.Utility
{
    using Enums;
    using ExtendedControls;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class HomeDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// DeviceType, Name and Image are auto-properties and raise no change notification when
        /// set.
        /// </summary>
        public HomeDevicesEnum DeviceType { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        // Private backing field for DeviceRemotesList
        private ObservableCollection<RemoteControl> _deviceRemotesList;


        public ObservableCollection<RemoteControl> DeviceRemotesList
        {
            get => _deviceRemotesList;
            set
            {
                // There is no equality check, so assigning even the same collection raises
                // PropertyChanged. Additions and removals inside the list are reported by the
                // ObservableCollection itself, not here.
                _deviceRemotesList = value;
                NotifyPropertyChanged();
            }
        }

        public HomeDevice()
        {
            // The field is always null at this point, so a new empty collection is always created.
            // Callers can add remotes without a null check.
            DeviceRemotesList = DeviceRemotesList ?? new ObservableCollection<RemoteControl>();
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
       
    }
}
