/*
 * Holds the settings of an email plugin: a selected folder, incoming and outgoing server hosts
 * with their ports, and separate user name, password and SSL flag for each direction. Every
 * property except UseDefaultCredentials follows one setter pattern: it compares the new value with
 * the field, stores the new value, and then calls OnPropertyChanged from ConfigBase with the
 * previous value, only when the two differed. UseDefaultCredentials is an auto-property, so
 * setting it raises no notification. String comparison with != is by value, so changing null to an
 * empty string still counts as a change and notifies.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Enums;

#pragma warning disable
namespace Matrix.Shared.Plugins.Email
{
    /// <summary/>
    public class DEmailConfiguration : ConfigBase
    {
        private EmailFolders _selectedFolderAttribute;
        private string _incomingServer;
        /// <summary>
        /// Ports are held as text, with no parsing or range check here; a value such as "993" is
        /// stored exactly as given.
        /// </summary>
        private string _inPort;
        private string _outgoingServer;
        private string _outPort;
        /// <summary>
        /// Incoming and outgoing credentials are kept apart, so changing InUsername never touches
        /// OutUsername, and the reverse.
        /// </summary>
        private string _inUsername;
        private string _inPassword;
        private bool _inEnableSsl;
        private string _outUsername;
        private string _outPassword;
        private bool _outEnableSsl;

        /// <summary/>
        public EmailFolders SelectedFolderAttribute
        {
            get { return _selectedFolderAttribute; }
            set
            {
                // The comparison must come before the assignment; afterwards the field already
                // equals value and changed would always be false.
                var changed = (_selectedFolderAttribute != value);
                // The previous value is captured before it is overwritten so that
                // OnPropertyChanged can be given it.
                var old = _selectedFolderAttribute;
                _selectedFolderAttribute = value;
                // Notification runs after the field holds the new value, so a handler that reads
                // the property sees the updated value.
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string IncomingServer
        {
            get { return _incomingServer; }
            set
            {
                var changed = (_incomingServer != value);
                var old = _incomingServer;
                _incomingServer = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }
        /// <summary/>
        public string InPort
        {
            get { return _inPort; }
            set
            {
                var changed = (_inPort != value);
                var old = _inPort;
                _inPort = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string OutgoingServer
        {
            get { return _outgoingServer; }
            set
            {
                var changed = (_outgoingServer != value);
                var old = _outgoingServer;
                _outgoingServer = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string OutPort
        {
            get { return _outPort; }
            set
            {
                var changed = (_outPort != value);
                var old = _outPort;
                _outPort = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool UseDefaultCredentials { get; set; }

        /// <summary/>
        public string InUsername
        {
            get { return _inUsername; }
            set
            {
                // Same pattern as the other setters; assigning the current value again writes the
                // field but raises nothing.
                var changed = (_inUsername != value);
                var old = _inUsername;
                _inUsername = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string InPassword
        {
            get { return _inPassword; }
            set
            {
                var changed = (_inPassword != value);
                var old = _inPassword;
                _inPassword = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool InEnableSsl
        {
            get { return _inEnableSsl; }
            set
            {
                // The bool flags use the same compare, store, then notify order as the string
                // properties.
                bool changed = (_inEnableSsl != value);
                bool old = _inEnableSsl;
                _inEnableSsl = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string OutUsername
        {
            get { return _outUsername; }
            set
            {
                var changed = (_outUsername != value);
                var old = _outUsername;
                _outUsername = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public string OutPassword
        {
            get { return _outPassword; }
            set
            {
                var changed = (_outPassword != value);
                var old = _outPassword;
                _outPassword = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool OutEnableSsl
        {
            get { return _outEnableSsl; }
            set
            {
                var changed = (_outEnableSsl != value);
                var old = _outEnableSsl;
                _outEnableSsl = value;
                if (changed)
                    OnPropertyChanged(old);
            }
        }
    }
}
