/*
 * Stores the matrix settings: cell highlighting, plugin execution mode, autoclick speed, waiting
 * time and message, and cell color change. Each setter compares the new value with the stored one
 * and raises a change notification only when they differ. The constructor seeds the autoclick
 * speed from the current user's ocular parameters, which it gets from the application container.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;

namespace Matrix.Shared.Plugins.MatrixSettings
{
    public class MatrixSettingsConfiguration : ConfigBase
    {
        /// <summary>
        /// Until a setter or the constructor changes them, the defaults are highlighting on,
        /// Reverse mode, a waiting time of 1 and an autoclick speed of 0.
        /// </summary>
        private bool _highlightCell = true;
        private PluginExecutionModes _pluginExecutionMode = PluginExecutionModes.Reverse;
        private float _selectedAutoclickSpeed;
        private float  _waitingTime = 1;
        private string _waitingMessage;
        private bool _changeCellColor;

        public bool HighlightCell
        {
            get { return _highlightCell; }
            set
            {
                // Equal values return early, so setting true twice raises only one notification.
                if (value == _highlightCell) return;
                var oldValue = _highlightCell;
                _highlightCell = value;
                // The previous value goes to OnPropertyChanged, while WaitingTime and
                // WaitingMessage call it with no argument.
                OnPropertyChanged(oldValue);
            }
        }

        public PluginExecutionModes PluginExecutionMode
        {
            get { return _pluginExecutionMode; }
            set
            {
                if (value == _pluginExecutionMode) return;
                var oldValue = _pluginExecutionMode;
                _pluginExecutionMode = value;
                OnPropertyChanged(oldValue);
            }
        }

        public float SelectedAutoclickSpeed
        {
            get { return _selectedAutoclickSpeed; }
            set
            {
                // The comparison is exact, so 1.0 replaced by 1.0000001 counts as a change and
                // notifies.
                if (value == _selectedAutoclickSpeed) return;
                var oldValue = _selectedAutoclickSpeed;
                _selectedAutoclickSpeed = value;
                OnPropertyChanged(oldValue);
            }
        }

        public float WaitingTime
        {
            get { return _waitingTime; }
            set
            {
                if (value == _waitingTime) return;
                _waitingTime = value;
                OnPropertyChanged();
            }
        }

        public string WaitingMessage
        {
            get { return _waitingMessage; }
            set
            {
                if (value == _waitingMessage) return;
                _waitingMessage = value;
                OnPropertyChanged();
            }
        }

        public bool ChangeCellColor
        {
            get { return _changeCellColor; }
            set
            {
                if (value == _changeCellColor) return;
                var oldValue = _changeCellColor;
                _changeCellColor = value;
                OnPropertyChanged(oldValue);
            }
        }

        public MatrixSettingsConfiguration()
        {
            // App.Container must be built before this object is created, because Autofac's Resolve
            // throws if the service is not registered.
            var cs = App.Container.Resolve<ICurrentStateService>();
            // This covers both missing user settings and missing ocular parameters, and in either
            // case the speed stays 0.
            if (cs.CurrentUserSettings?.OcularParameters != null)
            {
                // The value is assigned through the property, so a non-zero duration raises a
                // notification during construction.
                this.SelectedAutoclickSpeed = cs.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds;
            }
        }
    }
}
