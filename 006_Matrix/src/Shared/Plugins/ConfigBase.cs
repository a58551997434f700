/*
 * Keeps the editable settings of a plugin entry as change-tracked properties: execution flag,
 * text, calling entity, target path, attached data, work item and text styling. Every setter
 * passes the previous value to OnPropertyChanged, and only when the new value differs. The static
 * RefreshAllSaveCommand lets callers re-evaluate the save commands of the application's structure
 * view model and the grid, cell-container and cell levels nested inside it, after a change here.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.Plugins
{
    public class ConfigBase : EntityBase, ISource
    {
        /// <summary>
        /// New instances start enabled. The setter notifies only on an actual true/false flip.
        /// </summary>
        private bool _isExecute = true;

        private string _text;

        private string _callingEntity;

        private string[] _targetPath;

        private object _accessoryData;

        private PluginWorkItem _pluginWorkItemData;

        private double _textSize = 24;

        /// <summary>
        /// Colours are stored as "#AARRGGBB" hex strings, with the alpha byte first. The border
        /// default has alpha 00, so it starts fully transparent, while the text and background
        /// defaults are opaque.
        /// </summary>
        private string _textColor = "#FF000000";

        private string _fontFamily = "Arial";

        private string _borderColor = "#00FFFFFF";

        private string _backgroundColor = "#FFFFFFFF";

        public bool IsExecute
        {
            get
            {
                return _isExecute;
            }
            set
            {
                if (_isExecute != value)
                {
                    bool oldValue = _isExecute;
                    _isExecute = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // The field is assigned even when nothing changed; only the notification is
                // conditional. String != compares contents, so assigning an equal string built
                // elsewhere raises nothing.
                bool value2 = _text != value;
                string oldValue = _text;
                _text = value;
                if (value2)
                {
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public string CallingEntity
        {
            get
            {
                return _callingEntity;
            }
            set
            {
                bool value2 = _callingEntity != value;
                string oldValue = _callingEntity;
                _callingEntity = value;
                if (value2)
                {
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public string[] TargetPath
        {
            get
            {
                return _targetPath;
            }
            set
            {
                // Arrays compare by reference here. Editing elements of the current array in place
                // never notifies. Only assigning a different array instance does, even one with
                // identical contents.
                if (_targetPath != value)
                {
                    string[] oldValue = _targetPath;
                    _targetPath = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public object AccessoryData
        {
            get
            {
                return _accessoryData;
            }
            set
            {
                // Reference comparison on object. A boxed value type assigned twice, such as the
                // number 5, is two different boxes and notifies both times.
                if (_accessoryData != value)
                {
                    object oldValue = _accessoryData;
                    _accessoryData = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public PluginWorkItem PluginWorkItemData
        {
            get
            {
                return _pluginWorkItemData;
            }
            set
            {
                if (_pluginWorkItemData != value)
                {
                    PluginWorkItem oldValue = _pluginWorkItemData;
                    _pluginWorkItemData = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public double TextSize
{
    get
    {
        return _textSize;
    }
    set
    {
        // Exact double equality: setting 24 when the size is already 24 raises nothing, but
        // 24.0000001 does.
        bool value2 = _textSize != value;
        double oldValue = _textSize;
        _textSize = value;
        if (value2)
        {
            OnPropertyChanged(oldValue);
        }
    }
}

        public string TextColor
{
    get
    {
        return _textColor;
    }
    set
    {
        bool value2 = _textColor != value;
        string oldValue = _textColor;
        _textColor = value;
        if (value2)
        {
            OnPropertyChanged(oldValue);
        }
    }
}

        public string FontFamily
{
    get
    {
        return _fontFamily;
    }
    set
    {
        bool value2 = _fontFamily != value;
        string oldValue = _fontFamily;
        _fontFamily = value;
        if (value2)
        {
            OnPropertyChanged(oldValue);
        }
    }
}

        public string BorderColor
{
    get
    {
        return _borderColor;
    }
    set
    {
        bool value2 = _borderColor != value;
        string oldValue = _borderColor;
        _borderColor = value;
        if (value2)
        {
            OnPropertyChanged(oldValue);
        }
    }
}

        public string BackgroundColor
{
    get
    {
        return _backgroundColor;
    }
    set
    {
        bool value2 = _backgroundColor != value;
        string oldValue = _backgroundColor;
        _backgroundColor = value;
        if (value2)
        {
            OnPropertyChanged(oldValue);
        }
    }
}

        /// <summary>
        /// Refreshes from the outermost save command inward. If StructureViewModel is null the
        /// whole chain is skipped. A null SaveCommand at any level skips only that level's refresh.
        /// </summary>
        public static void RefreshAllSaveCommand()
        {
            AppViewModel.App.StructureViewModel?.SaveCommand?.Refresh();
            AppViewModel.App.StructureViewModel?.VMGrids.SaveCommand?.Refresh();
            AppViewModel.App.StructureViewModel?.VMGrids.VMCellContainers.SaveCommand?.Refresh();
            AppViewModel.App.StructureViewModel?.VMGrids.VMCellContainers.VMCells.SaveCommand?.Refresh();
        }
    }
}
