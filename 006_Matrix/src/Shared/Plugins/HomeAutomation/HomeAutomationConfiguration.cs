/*
 * Stores what a home automation plugin instance needs to reach a device and replay an infrared
 * code: target device name, address and port, transmission protocol, a code string, a remote
 * control id, and the selected home device and remote button. Every setter returns at once when
 * the new value equals the current one, so nothing is written or notified; otherwise it stores the
 * value and calls OnPropertyChanged with the old one. The string fields start empty, except the
 * remote control id, which starts null along with both selections. The plugin's RunConfig reads
 * SelectedRemoteButton from this object, and the view model writes the remote id and button into
 * it.
 */
using Matrix.Shared.Utility;

namespace Matrix.Shared.Plugins.HomeAutomation
{
    /// <summary/>
    public class HomeAutomationConfiguration : ConfigBase
    {
        #region fields
        /// <summary/>
        private string _targetDeviceName = string.Empty;

        /// <summary/>
        private int _targetDevicePort;

        /// <summary/>
        private string _targetDeviceAddress = string.Empty;

        /// <summary/>
        private string _transmissionProtocol = string.Empty;

        /// <summary/>
        private string _irCode = string.Empty;

        /// <summary/>
        private string _remoteCtrlId;

        /// <summary/>
        private Utility.HomeDevice _homeDevice;

        /// <summary/>
        private GenericDeviceItem _remoteButton;
        #endregion
        #region INotifyChanged

        /// <summary/>
        public string TargetDeviceName
        {
            get { return _targetDeviceName; }
            set
            {
                // An early return, rather than a change flag, means setting the same value twice
                // raises one notification at most.
                if (_targetDeviceName == value)
                    return;
                var old = _targetDeviceName;
                _targetDeviceName = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string TargetDeviceAddress
        {
            get { return _targetDeviceAddress; }
            set
            {
                if (_targetDeviceAddress == value)
                    return;
                var old = _targetDeviceAddress;
                _targetDeviceAddress = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public int TargetDevicePort
        {
            get { return _targetDevicePort; }
            set
            {
                // The port is a plain int with no range check; it starts at 0 until something
                // assigns it.
                if (_targetDevicePort == value)
                    return;
                var oldValue = _targetDevicePort;
                _targetDevicePort = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary/>
        public string TransmissionProtocol
        {
            get { return _transmissionProtocol; }
            set
            {
                if (_transmissionProtocol == value)
                    return;
                var old = _transmissionProtocol;
                _transmissionProtocol = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string IrCode
        {
            get { return _irCode; }
            set
            {
                if (_irCode == value)
                    return;
                var old = _irCode;
                _irCode = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string RemoteCtrlId
        {
            get { return _remoteCtrlId; }
            set
            {
                // Unlike the other strings this starts null; the view model's GetRemoteControls
                // treats null or empty as no saved remote and skips restoring a selection.
                if (_remoteCtrlId == value)
                    return;
                var old = _remoteCtrlId;
                _remoteCtrlId = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public HomeDevice SelectedHomeDevice
        {
            get { return _homeDevice; }
            set
            {
                // Equality here uses == on the HomeDevice type, so what counts as unchanged
                // depends on how that type defines ==.
                if (_homeDevice == value)
                    return;
                var old = _homeDevice;
                _homeDevice = value;
                OnPropertyChanged(old);
            }
        }
        /// <summary/>
        public GenericDeviceItem SelectedRemoteButton
        {
            get { return _remoteButton; }
            set
            {
                // This button is what RunConfig reads to get the code to send, so leaving it null
                // makes a run end without sending.
                if (_remoteButton == value)
                    return;
                var old = _remoteButton;
                _remoteButton = value;
                OnPropertyChanged(old);
            }
        }

        #endregion

        /// <summary>
        /// No setup of its own; the field initializers above supply the starting values.
        /// </summary>
        public HomeAutomationConfiguration() : base() {}
    }
}
