/*
 * Configuration for the email preview control, which adds a mail account name to the list-item
 * settings.
 */
using Autofac;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DEmail.EmailPreview
{
    public class EmailPreviewConfiguration : ListItemIControlConfiguration
    {
        private string _mailAccount;
        public string MailAccount
        {
            get => _mailAccount;
            set
            {
                var oldValue = _mailAccount;
                _mailAccount = value;
                // Raises the change notification on every set, even when the value is unchanged,
                // passing the previous value.
                OnPropertyChanged(oldValue);
            }
        }
    }
}
