/*
 * Holds the settings of a PC control plugin entry: a file path, a free text parameter, a highlight
 * flag, a click type and a click execution mode. Every setter stores a new value only when it
 * differs from the current one. It then passes the previous value to OnPropertyChanged inherited
 * from ConfigBase, so assigning an equal value raises no notification.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.PcControl
{
    public class PcControlConfiguration : ConfigBase
    {
        /// <summary>
        /// Enum fields start at default(T), the member whose underlying value is zero, until a
        /// setter assigns another value.
        /// </summary>
        private Matrix.Shared.Enums.ClickTypes _selectedClickType;
        private Matrix.Shared.Enums.AdvancedPluginExecutionModes _selectedClickExecutionMode;
        private string _personalizedFilePath = string.Empty;
        private string _param = string.Empty;
        /// <summary>
        /// Highlighting starts on, while the other settings start empty or at their default.
        /// </summary>
        private bool _highlightCell = true;

        public string PersonalizedFilePath
        {
            get { return _personalizedFilePath; }
            set
            {
                // String inequality is ordinal, and null differs from an empty string, so
                // switching between null and empty still notifies.
                if (_personalizedFilePath != value)
                {
                    var oldValue = _personalizedFilePath;
                    _personalizedFilePath = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public string Param
        {
            get { return _param; }
            set
            {
                if (_param != value)
                {
                    var oldValue = _param;
                    _param = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public bool HighlightCell
        {
            get => _highlightCell;
            set
            {
                if (_highlightCell == value)
                {
                    return;
                }

                var oldValue = _highlightCell;
                _highlightCell = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        public ClickTypes SelectedClickType
        {
            get => _selectedClickType;
            set
            {
                if (_selectedClickType == value)
                {
                    return;
                }

                var oldValue = _selectedClickType;
                _selectedClickType = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        public AdvancedPluginExecutionModes SelectedClickExecutionMode
        {
            get => _selectedClickExecutionMode;
            set
            {
                if (_selectedClickExecutionMode == value)
                {
                    return;
                }

                var oldValue = _selectedClickExecutionMode;
                _selectedClickExecutionMode = value;
                this.OnPropertyChanged(oldValue);
            }
        }
    }
}
