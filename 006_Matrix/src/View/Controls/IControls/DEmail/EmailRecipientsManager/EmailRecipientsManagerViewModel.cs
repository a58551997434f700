using System;
using MimeKit;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager
{
    /// <summary>
    /// Shows the To, Cc and Bcc lists of the mail being written (held by the player's EmailsHelper)
    /// and keeps the text typed in the recipients input there too.
    /// </summary>
    public class EmailRecipientsManagerViewModel : VMPluginContent<EmailRecipientsManagerConfiguration>
    {
        public event EventHandler InputAreaFocusRequired;

        public EmailsHelper CurrentIControlHelper { get; private set; }

        public InternetAddressList MailRecipients => CurrentIControlHelper?.WritingMailRecipients;
        public InternetAddressList MailCcRecipients => CurrentIControlHelper?.WritingMailCcRecipients;
        public InternetAddressList MailBccRecipients => CurrentIControlHelper?.WritingMailBccRecipients;

        public string CurrentText
        {
            get => CurrentIControlHelper?.GetEmailRecipientsManagerInputText();
            set
            {
                string old = CurrentText;
                CurrentIControlHelper?.StoreEmailRecipientsManagerInputText(value);
                OnPropertyChanged(old);
            }
        }

        public override void Init()
        {
            if (AppViewModel.App.PlayerService.CurrentEmailsHelper == null)
                AppViewModel.App.PlayerService.CurrentEmailsHelper = new EmailsHelper();

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentEmailsHelper;

            base.Init();

            InputAreaFocusRequired?.Invoke(this, EventArgs.Empty);
        }
    }
}
