/*
 * Composes and sends an email: it holds the message being written, subject, body, To/Cc/Bcc lists
 * and attachments, and mirrors most of them into a shared EmailsHelper stored on the player
 * service. Init must run first: it creates or reuses that helper, hooks the helper's reset and
 * attachment events, subscribes to MessagingCenter messages and then copies the helper's current
 * state in. Contact pickers and plugins drive the draft through those messages, which add,
 * replace, remove or clear recipients, toggle UI flags and start sending. Sending either rebuilds
 * the result of cloning the helper's existing MimeMessage or creates a new one through the
 * helper's EmailsManager, then sends it over SMTP while a loading popup reports progress. Dispose
 * removes the subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Autofac;
using MailKit.Search;
using MimeKit;
using Xamarin.Forms;

using Matrix.Helpers;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Contacts;
using Matrix.View.Popup.WaitingPopups;

namespace Matrix.View.Controls.IControls.DEmail.EmailWriter {
    public class EmailWriterViewModel : VMPluginContent<EmailWriterConfiguration> {
        #region Fields
        /// <summary>
        /// Backing fields. Each setter skips a value equal to the current one, and for lists that
        /// is a reference check, so recipient lists are replaced with new InternetAddressList
        /// instances rather than edited in place. An in-place edit keeps the same reference and
        /// would neither notify nor reach the helper.
        /// </summary>
        MimeMessage _writingMessage;
        InternetAddressList _mailRecipients;
        InternetAddressList _mailCcRecipients;
        InternetAddressList _mailBccRecipients;
        bool _isRecipientAreaExpanded;
        string _mailSubjectText;
        string _mailBodyText;
        ObservableCollection<MimeEntity> _mailAttachments;


        #endregion
        #region Events
        /// <summary>
        /// Shared draft store taken from AppViewModel.App.PlayerService in Init. It stays null
        /// until Init runs, so the mirroring setters below and Dispose must not be used before
        /// Init, or they throw NullReferenceException.
        /// </summary>
        public EmailsHelper CurrentIControlHelper { get; set; }

        /// <summary>
        /// Raised by ManageRecipientsAddition after a recipient is appended to the matching list;
        /// the item is the MailboxAddress that was added.
        /// </summary>
        public event ItemEventHandler MailTargetAdded;
        public event ItemEventHandler MailCcAdded;
        public event ItemEventHandler MailBccAdded;
        /// <summary>
        /// Raised by ManageRecipientsRemoval for the matching list; the clear methods below never
        /// raise these.
        /// </summary>
        public event ItemEventHandler MailTargetRemoved;
        public event ItemEventHandler MailCcRemoved;
        public event ItemEventHandler MailBccRemoved;
        public event ItemsEventHandler AttachmentsRemoved;
        #endregion
        #region Properties  
        /// <summary>
        /// Mirrored into the helper after notifying; SendMessage reads the helper's copy, not this
        /// field, to choose between the existing-message and new-message paths.
        /// </summary>
        public MimeMessage WritingMessage {
            get {
                return _writingMessage;
            }
            set {
                if (value == _writingMessage)
                    return;

                var oldValue = _writingMessage;
                _writingMessage = value;

                OnPropertyChanged(oldValue);
                CurrentIControlHelper.WritingMessage = value;
            }
        }
        /// <summary>
        /// A null list means no To recipients: the new-message path in SendMessage then refuses to
        /// send, while the existing-message path leaves the To header it already has.
        /// </summary>
        public InternetAddressList MailRecipients {
            get {
                return _mailRecipients;
            }
            set {
                if (value == _mailRecipients)
                    return;

                var oldValue = _mailRecipients;
                _mailRecipients = value;

                OnPropertyChanged(oldValue);

                CurrentIControlHelper.WritingMailRecipients = value;
            }
        }
        public InternetAddressList MailCcRecipients {
            get {
                return _mailCcRecipients;
            }
            set {
                if (value == _mailCcRecipients)
                    return;

                var oldValue = _mailCcRecipients;
                _mailCcRecipients = value;

                OnPropertyChanged(oldValue);

                CurrentIControlHelper.WritingMailCcRecipients = value;

            }
        }
        public InternetAddressList MailBccRecipients {
            get {
                return _mailBccRecipients;
            }
            set {
                if (value == _mailBccRecipients)
                    return;

                var oldValue = _mailBccRecipients;
                _mailBccRecipients = value;

                OnPropertyChanged(oldValue);

                CurrentIControlHelper.WritingMailBccRecipients = value;

            }
        }
        /// <summary>
        /// UI-only flag: unlike the mail fields it is not mirrored into the helper, and Init sets
        /// it to true.
        /// </summary>
        public bool IsRecipientAreaExpanded {
            get {
                return _isRecipientAreaExpanded;
            }
            set {
                if (value == _isRecipientAreaExpanded)
                    return;

                var oldValue = _isRecipientAreaExpanded;
                _isRecipientAreaExpanded = value;

                OnPropertyChanged(oldValue);
            }
        }
        public string MailSubjectText {
            get {
                return _mailSubjectText;
            }
            set {
                if (value == _mailSubjectText)
                    return;

                var oldValue = _mailSubjectText;
                _mailSubjectText = value;

                OnPropertyChanged(oldValue);

                CurrentIControlHelper.WritingMailSubjectText = value;
            }
        }
        public string MailBodyText {
            get {
                return _mailBodyText;
            }
            set {
                if (value == _mailBodyText)
                    return;

                var oldValue = _mailBodyText;
                _mailBodyText = value;

                OnPropertyChanged(oldValue);

                CurrentIControlHelper.WritingMailBodyText = value;
            }
        }
        /// <summary>
        /// Not mirrored either: the helper pushes attachment changes in through AttachmentsUpdated,
        /// and each update replaces the whole collection.
        /// </summary>
        public ObservableCollection<MimeEntity> MailAttachments {
            get {
                return _mailAttachments;
            }
            set {
                if (value == _mailAttachments)
                    return;

                var oldValue = _mailAttachments;
                _mailAttachments = value;
                OnPropertyChanged(oldValue);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Passes a query that matches nothing (q =&gt; false), no includes and NoSetCurrent true
        /// to the base class.
        /// </summary>
        public EmailWriterViewModel() : base(q => false, null, true) { }

        public EmailWriterViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) {

        }

        /// <summary>
        /// Copies query, includes and NoSetCurrent from another view model over the same Content
        /// type.
        /// </summary>
        public EmailWriterViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }
        #endregion
        /// <summary>
        /// Order matters: the helper is assigned before base.Init and before any setter runs, since
        /// setters write into it, and Sync comes last so the helper's values replace the defaults.
        /// A helper created here is stored back on PlayerService, so later instances reuse it.
        /// </summary>
        public override void Init() {
            if (AppViewModel.App.PlayerService.CurrentEmailsHelper == null)
                AppViewModel.App.PlayerService.CurrentEmailsHelper = new EmailsHelper();

            this.CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentEmailsHelper;

            base.Init();

            CurrentIControlHelper.WritingMessageResetted += CurrentIControlHelper_WritingMessageResetted;
            CurrentIControlHelper.AttachmentsUpdated += CurrentIControlHelper_AttachmentsAdded;

            SubscribeToMessaging();

            IsRecipientAreaExpanded = true;

            // Sync's setters write each value straight back into the helper; those writes change
            // nothing because they are the values just read.
            SyncWithCurrentControlHelper();
        }

        /// <summary>
        /// Handles AttachmentsUpdated; wrapping the list in a new ObservableCollection always
        /// changes the reference, so the setter notifies.
        /// </summary>
        private void CurrentIControlHelper_AttachmentsAdded(object sender, List<MimeEntity> e) {
            MailAttachments = e.ToObservableCollection<MimeEntity>();
        }

        #region Methods
        /// <summary>
        /// Senders must be PluginBase or ContactsHelper instances for these subscriptions to match.
        /// The string payload is ignored for send, clear and toggle messages; recipient messages
        /// carry the MailboxAddress to add or remove.
        /// </summary>
        internal void SubscribeToMessaging() {
            MessagingCenter.Subscribe<PluginBase, string>(this, "Writing_ShowHideSenderMailAddress", (s, m) => { ShowHideSenderMailAddress(m); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ExpandCollapseRecipientsArea", (s, m) => { ExpandCollapseRecipientsArea(m); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_SendMessage", (s, m) => { SendMessage(); });

            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "NewMailTarget", (s, arg) => { ManageRecipientsAddition("NewMailTarget", arg); });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "NewMailCc", (s, arg) => { ManageRecipientsAddition("NewMailCc", arg); });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "NewMailBcc", (s, arg) => { ManageRecipientsAddition("NewMailBcc", arg); });

            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailTarget", (s, arg) => { ManageRecipientsRemoval("RemoveMailTarget", arg); });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailCc", (s, arg) => { ManageRecipientsRemoval("RemoveMailCc", arg); });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailBcc", (s, arg) => { ManageRecipientsRemoval("RemoveMailBcc", arg); });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearRecipients", (s, m) => { RemoveMailTargets(); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearCc", (s, m) => { RemoveMailCc(); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearBcc", (s, m) => { RemoveMailBcc(); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearAllRecipients", (s, m) => { RemoveAllMailRecipients(); });
        }
        /// <summary>
        /// Must mirror SubscribeToMessaging key by key with the same type arguments; a key or type
        /// argument that does not match leaves that subscription active after Dispose.
        /// </summary>
        internal void UnsubscribeFromMessaging() {
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "Writing_ShowHideSenderMailAddress");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ExpandCollapseRecipientsArea");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_SendMessage");

            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "NewMailTarget");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "NewMailCc");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "NewMailBcc");

            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailTarget");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailCc");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailBcc");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearRecipients");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearCc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearBcc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearAllRecipients");
        }

        /// <summary>
        /// Matching is exact, case-sensitive string comparison. Example: To holds address A named
        /// Ann; adding A named Anna first removes Ann (raising MailTargetRemoved and republishing
        /// the list), then appends Anna and raises MailTargetAdded. Adding A named Ann again
        /// changes nothing and raises no event.
        /// </summary>
        void ManageRecipientsAddition(string action, MailboxAddress recipientInfo) {
            // An empty address is ignored; a null recipientInfo itself would throw here.
            if(string.IsNullOrEmpty(recipientInfo.Address)) return;

            switch(action) {
                case "NewMailTarget": {
                        // A null list becomes an empty one, which already passes through the
                        // setter into the helper before any duplicate check.
                        MailRecipients = MailRecipients ?? new InternetAddressList();

                        // The casts assume every entry is a MailboxAddress; a group address in the
                        // list throws InvalidCastException.
                        if(MailRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address && element.Name == recipientInfo.Name)) // Item isno already within collecction, with same address and name
                            break;

                        // ManageRecipientsRemoval republishes MailRecipients, so the copy made
                        // next starts from the list without the old entry.
                        if(MailRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address))  // if item already within collecction, with same address but different name, remove it and than put it 
                            ManageRecipientsRemoval("RemoveMailTarget", recipientInfo);

                        // The copy plus the new entry is a new reference, so the setter notifies
                        // and pushes the list into the helper.
                        MailRecipients = new InternetAddressList(MailRecipients) { recipientInfo };
                        MailTargetAdded?.Invoke(this, new ItemEventArgs(recipientInfo));
                    }
                    break;

                // Same steps as for To, on the Cc list and its events.
                case "NewMailCc": {
                        MailCcRecipients = MailCcRecipients ?? new InternetAddressList();

                        if(MailCcRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address && element.Name == recipientInfo.Name)) // Item isno already within collecction, with same address and name
                            break;

                        if(MailCcRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address))  // if item already within collecction, with same address but different name, remove it and than put it 
                            ManageRecipientsRemoval("RemoveMailCc", recipientInfo);


                        MailCcRecipients = new InternetAddressList(MailCcRecipients) { recipientInfo };
                        MailCcAdded?.Invoke(this, new ItemEventArgs(recipientInfo));
                    }
                    break;

                // Same steps as for To, on the Bcc list and its events.
                case "NewMailBcc": {
                        MailBccRecipients = MailBccRecipients ?? new InternetAddressList();

                        if(MailBccRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address && element.Name == recipientInfo.Name)) // Item isno already within collecction, with same address and name
                            break;

                        if(MailBccRecipients.Any(element => (( MailboxAddress )element).Address == recipientInfo.Address))  // if item already within collecction, with same address but different name, remove it and than put it 
                            ManageRecipientsRemoval("RemoveMailBcc", recipientInfo);

                        MailBccRecipients = new InternetAddressList(MailBccRecipients) { recipientInfo };
                        MailBccAdded?.Invoke(this, new ItemEventArgs(recipientInfo));
                    }
                    break;

                // Unknown actions do nothing.
                default: return;
            }
        }
        /// <summary>
        /// Removes only the first entry whose address matches; the name is ignored. If nothing
        /// matches, candidate is null: nothing is removed, the list is still republished,
        /// and the Removed event is raised with a null item.
        /// </summary>
        void ManageRecipientsRemoval(string action, MailboxAddress recipientInfo) {
            if(string.IsNullOrEmpty(recipientInfo.Address)) return;

            switch(action) {
                case "RemoveMailTarget": {
                        // A null or empty list ends here with no event, unlike the no-match case.
                        if(MailRecipients == null || MailRecipients?.Count < 1) break;

                        var candidate = MailRecipients.Where(element => (( MailboxAddress )element).Address == recipientInfo.Address).FirstOrDefault();
                        // Removal works on a copy so the setter sees a new reference and pushes it
                        // to the helper.
                        var collection = new InternetAddressList(MailRecipients);
                        var result = candidate != null && collection.Remove(candidate);
                        MailRecipients = collection;
                        MailTargetRemoved?.Invoke(this, new ItemEventArgs(candidate));
                    }
                    break;

                case "RemoveMailCc": {
                        if(MailCcRecipients == null || MailCcRecipients?.Count < 1) break;

                        var candidate = MailCcRecipients.Where(element => (( MailboxAddress )element).Address == recipientInfo.Address).FirstOrDefault();
                        var collection = new InternetAddressList(MailCcRecipients);
                        var result = candidate != null && collection.Remove(candidate);
                        MailCcRecipients = collection;
                        MailCcRemoved?.Invoke(this, new ItemEventArgs(candidate));
                    }
                    break;

                case "RemoveMailBcc": {
                        if(MailBccRecipients == null || MailBccRecipients?.Count < 1) break;

                        var candidate = MailBccRecipients.Where(element => (( MailboxAddress )element).Address == recipientInfo.Address).FirstOrDefault();
                        var collection = new InternetAddressList(MailBccRecipients);
                        var result = candidate != null && collection.Remove(candidate);
                        MailBccRecipients = collection;
                        MailBccRemoved?.Invoke(this, new ItemEventArgs(candidate));
                    }
                    break;

                default: return;
            }
        }

        /// <summary>
        /// Clearing assigns null rather than an empty list; the setter pushes null to the helper
        /// and no Removed event fires.
        /// </summary>
        public void RemoveMailTargets() {
            MailRecipients = null;
        }
        public void RemoveMailCc() {
            MailCcRecipients = null;
        }
        public void RemoveMailBcc() {
            MailBccRecipients = null;
        }

        /// <summary>
        /// Clears To, then Cc, then Bcc; each step notifies and updates the helper separately.
        /// </summary>
        public void RemoveAllMailRecipients() {
            RemoveMailTargets();
            RemoveMailCc();
            RemoveMailBcc();
        }

        /// <summary>
        /// Pulls every draft field from the helper. Called from Init and whenever the helper raises
        /// WritingMessageResetted, so whatever the helper holds after a reset replaces what this
        /// view model shows. Returns early if Init has not assigned the helper.
        /// </summary>
        public void SyncWithCurrentControlHelper() {
            if(CurrentIControlHelper == null) return;

            WritingMessage = CurrentIControlHelper.WritingMessage;
            MailSubjectText = CurrentIControlHelper.WritingMailSubjectText;
            MailBodyText = CurrentIControlHelper.WritingMailBodyText;
            MailRecipients = CurrentIControlHelper.WritingMailRecipients;
            MailCcRecipients = CurrentIControlHelper.WritingMailCcRecipients;
            MailBccRecipients = CurrentIControlHelper.WritingMailBccRecipients;
            MailAttachments = CurrentIControlHelper.WritingMailAttachments.ToObservableCollection<MimeEntity>();
        }

        private void CurrentIControlHelper_WritingMessageResetted(object sender, EventArgs e) {
            SyncWithCurrentControlHelper();
        }

        /// <summary>
        /// async void, so MessagingCenter callers cannot await it and control goes back to them at
        /// the first incomplete await. Flow: show a loading popup, stop if no mail settings are
        /// selected, build the message on one of two paths, send over SMTP on a worker thread, then
        /// show the outcome and close the popup.
        /// </summary>
        internal async void SendMessage() {
            MimeMessage messageToSend = null;

            INavigationService navigationService = App.Container.Resolve<INavigationService>();
            TranslateConverter translateConv = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            // Texts come from TranslateConverter by resource key; the same converter and popup
            // serve every outcome below.
            string message = translateConv.Convert("EmailSendingMessage", null, null, null).ToString();
            LoadingPopup loadingPopup = new LoadingPopup(message, "", "");
            // The popup is shown before any check, so every exit below pops it: no settings, no
            // recipients, success and the catch each do.
            await navigationService.ShowRGPopupAsync(loadingPopup);

            // Without settings there is no SMTP server or sender: the popup shows two lines for 5
            // seconds and closes, and nothing is built or sent.
            if(CurrentIControlHelper.SelectedMailSettings == null) {
                message = translateConv.Convert("EmailNotConfigured1", null, null, null).ToString();
                var message2 = translateConv.Convert("EmailNotConfigured2", null, null, null).ToString();
                loadingPopup.ChangeSettings(message, message2);

                await Task.Delay(5000);
                await navigationService.PopRGPopupAsync();
                return;
            };

            try {
                if(CurrentIControlHelper.WritingMessage != null) {
                    messageToSend = CurrentIControlHelper.WritingMessage.Clone();
                    // The subject is only assigned when it differs from the one on the cloned
                    // message.
                    if(MailSubjectText != messageToSend.Subject) messageToSend.Subject = MailSubjectText;

                    // Any TextPart taken from the Multipart is overwritten just below. The final
                    // body is always a new HTML part, made of MailBodyText followed by the
                    // existing HTML body, or else the existing text body.
                    TextPart textBodyPart = new TextPart();
                    Multipart multipartBody = messageToSend.Body as Multipart;
                    if(multipartBody != null)
                        textBodyPart = multipartBody.Where(element => element is TextPart).FirstOrDefault() as TextPart;

                    if(!string.IsNullOrWhiteSpace(messageToSend.HtmlBody))
                        textBodyPart = new TextPart(MimeKit.Text.TextFormat.Html) { Text = MailBodyText + messageToSend.HtmlBody };
                    else
                        textBodyPart = new TextPart(MimeKit.Text.TextFormat.Html) { Text = MailBodyText + messageToSend.TextBody };

                    // A non-null list replaces the whole header with new MailboxAddress objects
                    // built from name and address; a null list keeps the header the cloned message
                    // already had. The foreach casts each entry to MailboxAddress.
                    if(MailRecipients != null) {
                        messageToSend.To.Clear();
                        foreach(MailboxAddress address in MailRecipients)
                            messageToSend.To.Add(new MailboxAddress(address.Name, address.Address));
                    }
                    if(MailCcRecipients != null) {
                        messageToSend.Cc.Clear();
                        foreach(MailboxAddress address in MailCcRecipients)
                            messageToSend.Cc.Add(new MailboxAddress(address.Name, address.Address));
                    }
                    if(MailBccRecipients != null) {
                        messageToSend.Bcc.Clear();
                        foreach(MailboxAddress address in MailBccRecipients)
                            messageToSend.Bcc.Add(new MailboxAddress(address.Name, address.Address));
                    }

                    // New multipart/mixed body: the HTML text part first, then the clone's
                    // existing attachments, then MailAttachments. The existing attachments are
                    // read before Body is replaced below, because messageToSend.Attachments is
                    // enumerated from the current body.
                    Multipart multipartMessage = new MimeKit.Multipart("mixed") { textBodyPart };
                    if(messageToSend.Attachments != null)
                        if(messageToSend.Attachments?.Count() > 0) {
                            foreach(var attachment in messageToSend.Attachments)
                                multipartMessage.Add(attachment);
                        }

                    if(MailAttachments != null) {
                        if(MailAttachments?.Count > 0) {
                            foreach(var attachment in MailAttachments)
                                multipartMessage.Add(attachment);
                        }
                    }

                    messageToSend.Body = multipartMessage;
                }
                else   // Create the message
                {
                    // The new-message path keeps only address strings, so display names are
                    // dropped. A null To list aborts; a non-null empty list yields an empty list
                    // and passes this check.
                    List<string> MailRecipientsTo = null;
                    if(MailRecipients != null) {
                        MailRecipientsTo = MailRecipientsTo ?? new List<string>();
                        foreach(MailboxAddress address in MailRecipients)
                            MailRecipientsTo.Add(address.Address);
                    }
                    // The popup shows the no-recipient text for 3 seconds and closes; nothing is
                    // sent.
                    if(MailRecipientsTo == null) {
                        message = translateConv.Convert("EmailNoRecipientAdded", null, null, null).ToString();
                        loadingPopup.ChangeSettings(message);

                        await Task.Delay(3000);
                        await navigationService.PopRGPopupAsync();
                        return;
                    }

                    // Cc and Bcc stay null when their lists are null.
                    List<string> MailRecipientsCc = null;
                    if(MailCcRecipients != null) {
                        MailRecipientsCc = MailRecipientsCc ?? new List<string>();
                        foreach(MailboxAddress address in MailCcRecipients)
                            MailRecipientsCc.Add(address.Address);
                    }

                    List<string> MailRecipientsBcc = null;
                    if(MailBccRecipients != null) {
                        MailRecipientsBcc = MailRecipientsBcc ?? new List<string>();
                        foreach(MailboxAddress address in MailBccRecipients)
                            MailRecipientsBcc.Add(address.Address);
                    }

                    // The sender is the selected settings' UserEmail; attachments come from the
                    // helper's WritingMailAttachments, not from MailAttachments.
                    var msg = CurrentIControlHelper.EmailsManager.CreateEmailMessage(CurrentIControlHelper.SelectedMailSettings.UserEmail, MailRecipientsTo, MailSubjectText, MailBodyText, MailRecipientsCc, MailRecipientsBcc, CurrentIControlHelper.WritingMailAttachments);
                    messageToSend = msg;
                }

                string providerHost = CurrentIControlHelper.SelectedMailSettings.SMTPServer;
                // Convert.ToInt16 limits the port to the Int16 range: 587 converts unchanged,
                // while 70000 throws OverflowException, which the catch below reports as a send
                // error.
                int port = Convert.ToInt16(CurrentIControlHelper.SelectedMailSettings.SMTPPort);
                string username = CurrentIControlHelper.SelectedMailSettings.UserEmail;
                string password = CurrentIControlHelper.SelectedMailSettings.UserPassword;

                // Send asynchronously
                await Task.Run(async () => {
                    // Runs the SMTP send on a thread-pool thread; its exceptions come back through
                    // the awaited Task into the catch.
                    await CurrentIControlHelper.EmailsManager.SendEmailMessageAsync(messageToSend, providerHost, port, username, password);
                });


                // The success text stays for 2 seconds before the popup closes.
                message = translateConv.Convert("EmailSentOK", null, null, null).ToString();
                loadingPopup.ChangeSettings(message);  // Message sent

                await Task.Delay(2000);
                await navigationService.PopRGPopupAsync();
            } catch(Exception ex) {
                // Any failure while building or sending ends here: an alert carries the exception
                // message, then the loading popup is closed.
                await MainPage.DisplayAlert("Mail SendMessage " + ex.Message, "Errore nell'invio!", "Ok");
                await navigationService.PopRGPopupAsync();
            }

        }

        /// <summary>
        /// Flips IsSenderAddressVisible on CurrentValue; the message payload is not used.
        /// </summary>
        internal void ShowHideSenderMailAddress(string message) {
            CurrentValue.IsSenderAddressVisible = !CurrentValue.IsSenderAddressVisible;
        }
        /// <summary>
        /// Flips the UI flag; the payload is not used.
        /// </summary>
        internal void ExpandCollapseRecipientsArea(string message) {
            IsRecipientAreaExpanded = !IsRecipientAreaExpanded;
        }

        /// <summary>
        /// The helper lives on PlayerService beyond this instance, so its event handlers must be
        /// removed, or the helper keeps this instance reachable and keeps calling Sync on it.
        /// Requires Init to have run, since CurrentIControlHelper is dereferenced directly.
        /// </summary>
        public override void Dispose() {
            UnsubscribeFromMessaging();

            CurrentIControlHelper.WritingMessageResetted -= CurrentIControlHelper_WritingMessageResetted;
            CurrentIControlHelper.AttachmentsUpdated -= CurrentIControlHelper_AttachmentsAdded;

            base.Dispose();
        }
        #endregion
    }


}
