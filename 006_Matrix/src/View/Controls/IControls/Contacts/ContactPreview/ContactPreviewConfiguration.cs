/*
 * Holds the settings of one contact preview list item: the user contact picked for it and an
 * auto-configured flag that starts as true. Both setters pass the previous value and the property
 * name to OnPropertyChanged.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;


namespace Matrix.View.Controls.IControls.Contacts.ContactPreview
{
    public class ContactPreviewConfiguration : ListItemIControlConfiguration
    {
        #region Properties
        private bool _isAutoConfigured = true;
        private UserContact _selectedUserContact;

        public UserContact SelectedUserContact
        {
            get => _selectedUserContact;
            // Notifies on every assignment, even when the same contact is set again, unlike
            // IsAutoConfigured, which only notifies when the value differs.
            set
            {
                var old = _selectedUserContact;
                _selectedUserContact = value;
                OnPropertyChanged(old, nameof(SelectedUserContact));
            }
        }
        public bool IsAutoConfigured
        {
            get => _isAutoConfigured;
            set
            {
                if (_isAutoConfigured != value)
                {
                    var old = _isAutoConfigured;
                    _isAutoConfigured = value;
                    OnPropertyChanged(old, nameof(IsAutoConfigured));
                }
            }
        }
        #endregion

        #region Constructors
        public ContactPreviewConfiguration() { }

        #endregion Constructors
    }
}
