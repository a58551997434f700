/*
 * Holds the configuration of one list item: the object it is bound to and two flags that record
 * whether that binding was set automatically or by the user. Each setter raises a change
 * notification that carries the previous value. The two flags are kept mutually exclusive: setting
 * one to true sets the other to false.
 */
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls
{
    public class ListItemIControlConfiguration : BlockableIControlConfiguration
    {
        private object _associatedItem;

        public object AssociatedItem
        {
            get
            {
                return _associatedItem;
            }

            set
            {
                // The previous value is kept so the notification can report it. The check is a
                // reference comparison on object, so two separately boxed equal values count as a
                // change.
                object _temp = _associatedItem;

                if (_temp == value)
                    return;

                _associatedItem = value;

                OnPropertyChanged(_temp, nameof(AssociatedItem));
            }
        }

        private bool _isAutoConfigurated = false;
        private bool _isCustomConfigurated = false;

        public bool IsAutoConfigurated
        {
            get
            {
                return _isAutoConfigurated;
            }

            set
            {
                bool propertyHasChanged = _isAutoConfigurated != value;

                bool _temp = _isAutoConfigurated;
                _isAutoConfigurated = value;

                if (propertyHasChanged)
                {
                    OnPropertyChanged(_temp, nameof(IsAutoConfigurated));
                }

                // The cross-reset only runs when the value is true. Setting the other flag to
                // false cannot reset this one back, so the two setters cannot recurse more than
                // one level.
                if (value == true)
                    IsCustomConfigurated = false;
            }
        }

        public bool IsCustomConfigurated
        {
            get
            {
                return _isCustomConfigurated;
            }

            set
            {
                bool _propertyHasChanged = _isCustomConfigurated != value;

                bool _temp = _isCustomConfigurated;
                _isCustomConfigurated = value;

                if (_propertyHasChanged)
                {
                    OnPropertyChanged(_temp, nameof(IsCustomConfigurated));
                }

                if (value == true)
                    IsAutoConfigurated = false;
            }
        }

        public ListItemIControlConfiguration()
        {
        }
    }
}
