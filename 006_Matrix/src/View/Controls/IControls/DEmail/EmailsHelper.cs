/*
 * Keeps the email state behind one control: the messages loaded from IMAP or POP3, a newest-first
 * copy for the list, the selected message and the draft being written. OnPlayerGridAppeared calls
 * InitMailMessages, which prepares the local folders and starts DownloadMessages on a worker
 * thread. For IMAP, messages arrive one by one through the static ImapCalls.EmailFileAdded event
 * and are merged by LocalMessageAdding. For POP3, the mail is first saved to files in the New and
 * Read folders, and LoadMessages then reads those files. LocalMessages is shared between these
 * threads and the UI, and is guarded by _localMessagesLock. Commands from plugins and from
 * ContactsHelper arrive through MessagingCenter, and Dispose must run to detach the static
 * ImapCalls handlers.
 */
using Autofac;
using MailKit;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Email;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.EmailHelper;
using Matrix.Shared.Utility.EMailHelper;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Contacts;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DEmail
{
    /// <summary>
    /// The class is not partial, so members used here but not declared here come from
    /// IControlHelperBase. These include UserSettings, FirstShownIndex, LastShownIndex,
    /// ListItemContentType, ListFromUserSettings, SetAutoConfiguration, SetListItemsConfiguration,
    /// NextItems and PreviousItems.
    /// </summary>
    public class EmailsHelper : IControlHelperBase
    {
        public event ItemsEventHandler MessagesLoaded;
        /// <summary>
        /// This list is unordered and holds every loaded message. The download task, the IMAP event
        /// handler and the UI all change it, and the code here does so under _localMessagesLock.
        /// </summary>
        private List<MailMessage> _localMessages;
        private readonly object _localMessagesLock = new object();
        /// <summary>
        /// This is the newest-first copy of _localMessages. Its setter also passes the list on to
        /// the base through ListFromUserSettings.
        /// </summary>
        private List<MailMessage> _orderedLocalMessages;
        /// <summary>
        /// The field is dynamic, so members such as MessagePath and MimeMessage are bound at run
        /// time. A missing member therefore fails only when it is used.
        /// </summary>
        private dynamic _selectedMessage;
        /// <summary>
        /// These three dictionaries are only stored and returned here; no method in this class
        /// fills or reads them.
        /// </summary>
        private Dictionary<string, string> _readingMailRecipients;
        private Dictionary<string, string> _readingMailCcRecipients;
        private Dictionary<string, string> _readingMailCcbRecipients;
        private MimeMessage _writingMessage;
        private string _writingMailSubjectText;
        private string _writingMailBodyText;
        private InternetAddressList _writingMailRecipients;
        private InternetAddressList _writingMailCcRecipients;
        private InternetAddressList _writingMailBccRecipients;
        private List<MimeEntity> _writingMailAttachments;
        /// <summary>
        /// Inbox is the folder requested first. ShowEmailMessagesByFolderAttributes restarts the
        /// download only when the requested folder changes from this value.
        /// </summary>
        private FolderAttributes _currentFolderAttributes = FolderAttributes.Inbox;
        /// <summary>
        /// The repository is resolved from the container once, when the helper is created. Only
        /// SaveEmailContact uses it.
        /// </summary>
        private IGenericRepository<User> userRepository = App.Container.Resolve<IGenericRepository<User>>();

        /// <summary>
        /// This holds the running download task. DownloadMessages starts a new one only when this
        /// is null, completed, or its token was cancelled.
        /// </summary>
        private Task _isDownloadingEmails { get; set; }
        /// <summary>
        /// The token source is set only while an IMAP download runs and is cleared when that
        /// download ends. ImapCalls_EmailFileAdded drops events while it is null or cancelled.
        /// </summary>
        private CancellationTokenSource _isDownloadingEmailsToken { get; set; }
        public string MessageText { get; set; }
        public bool IsWritingMessage { get; set; }
        private string ImapFolder { get; set; }
        private string InboxFolder { get; set; }
        private string DeletedFolder { get; set; }
        private string ReadFolder { get; set; }
        private string NewFolder { get; set; }
        private EmailWriter.EmailAreaToFocus _selectedEmailAreaToFocus = EmailWriter.EmailAreaToFocus.Body;

        public event ItemEventHandler MessageDeleting;
        public event EventHandler<BoolEventArgs> MessageDeleted;
        public event EventHandler<ItemEventArgs> SelectedMessageChanged;
        public event EventHandler WritingMessageResetted;
        public event EventHandler<object> WritingRecipientsChanged;
        public event EventHandler<List<MimeEntity>> AttachmentsUpdated;
        /// <summary>
        /// The setter only stores the value and raises no event. SetEmailAreaToFocus sends
        /// "SetFocus" itself after assigning it.
        /// </summary>
        public EmailWriter.EmailAreaToFocus SelectedEmailAreaToFocus
        {
            get { return _selectedEmailAreaToFocus; }
            set
            {
                if (value == _selectedEmailAreaToFocus)
                    return;

                _selectedEmailAreaToFocus = value;
            }
        }

        /// <summary>
        /// The connection values are read from the current settings on every access, so a change to
        /// the settings applies to the next call. If EmailSettings is null these throw, which is
        /// why the download task checks for null first.
        /// </summary>
        private string _provider
        {
            get { return UserSettings.EmailSettings.Server; }
        }
        private string _username
        {
            get { return UserSettings.EmailSettings.UserEmail; }
        }
        private string _password
        {
            get { return UserSettings.EmailSettings.UserPassword; }
        }
        private int _port
        {
            get { return UserSettings.EmailSettings.Port; }
        }

        public EmailsManager EmailsManager { get; set; }
        /// <summary>
        /// Unlike the private connection properties, this one returns null when UserSettings itself
        /// is null.
        /// </summary>
        public EMailSettings SelectedMailSettings
        {
            get { return UserSettings?.EmailSettings; }
        }
        /// <summary>
        /// The setter replaces the list without taking the lock and raises nothing. Assigning a new
        /// list while a download is running would split the threads between two lists.
        /// </summary>
        public List<MailMessage> LocalMessages
        {
            get { return _localMessages; }
            set
            {
                _localMessages = value;
            }
        }
        /// <summary>
        /// The check compares references, so only a new list instance reaches ListFromUserSettings.
        /// Both callers therefore build a fresh list rather than changing this one in place.
        /// </summary>
        public List<MailMessage> OrderedLocalMessages
        {
            get { return _orderedLocalMessages; }
            set
            {
                if (value == _orderedLocalMessages)
                    return;

                _orderedLocalMessages = value;
                ListFromUserSettings = value;
            }
        }

        /// <summary>
        /// A different value raises SelectedMessageChanged with that value. After a delete the
        /// value is null.
        /// </summary>
        public dynamic SelectedMessage
        {
            get { return _selectedMessage; }
            set
            {
                if (value == _selectedMessage)
                    return;

                _selectedMessage = value;
                SelectedMessageChanged?.Invoke(this, new ItemEventArgs(value));
            }
        }
        /// <summary>
        /// This only stores the folder. The switch to another folder happens in
        /// ShowEmailMessagesByFolderAttributes, which compares against this value before restarting
        /// the download.
        /// </summary>
        public FolderAttributes CurrentFolderAttributeRsequested
        {
            get => _currentFolderAttributes;
            set
            {
                if (value == _currentFolderAttributes)
                    return;
                _currentFolderAttributes = value;
            }
        }

        public Dictionary<string, string> ReadingMailRecipients { get => _readingMailRecipients; set { _readingMailRecipients = value; } }
        public Dictionary<string, string> ReadingMailCcRecipients { get => _readingMailCcRecipients; set { _readingMailCcRecipients = value; } }
        public Dictionary<string, string> ReadingMailCcbRecipients { get => _readingMailCcbRecipients; set { _readingMailCcbRecipients = value; } }

        #region Writing Part

        public MimeMessage WritingMessage
        {
            get
            {
                return _writingMessage;
            }
            set
            {
                if (value == _writingMessage)
                    return;

                _writingMessage = value;
            }
        }

        public string WritingMailSubjectText
        {
            get
            {
                return _writingMailSubjectText;
            }
            set
            {
                if (value == _writingMailSubjectText)
                    return;
 
                _writingMailSubjectText = value;
            }
        }
        public string WritingMailBodyText
        {
            get
            {
                return _writingMailBodyText;
            }
            set
            {
                if (value == _writingMailBodyText)
                    return;
 
                _writingMailBodyText = value;
            }
        }
        /// <summary>
        /// Each of the three recipient setters compares references and raises
        /// WritingRecipientsChanged with the new list, which can be null. The add and remove
        /// methods therefore always assign a new list instance instead of editing the current one.
        /// </summary>
        public InternetAddressList WritingMailRecipients
        {
            get
            {
                return _writingMailRecipients;
            }
            set
            {
                if (value == _writingMailRecipients)
                    return;

                _writingMailRecipients = value;
                WritingRecipientsChanged?.Invoke(this, value);
            }
        }
        public InternetAddressList WritingMailCcRecipients
        {
            get
            {
                return _writingMailCcRecipients;
            }
            set
            {
                if (value == _writingMailCcRecipients)
                    return;

                _writingMailCcRecipients = value;
                WritingRecipientsChanged?.Invoke(this, value);
            }
        }
        public InternetAddressList WritingMailBccRecipients
        {
            get
            {
                return _writingMailBccRecipients;
            }
            set
            {
                if (value == _writingMailBccRecipients)
                    return;

                _writingMailBccRecipients = value;
                WritingRecipientsChanged?.Invoke(this, value);
            }
        }
        /// <summary>
        /// The setter raises nothing. AddAttachment and ClearAttachments change the list in place
        /// and raise AttachmentsUpdated themselves.
        /// </summary>
        public List<MimeEntity> WritingMailAttachments
        {
            get
            {
                return _writingMailAttachments;
            }
            set
            {
                if (value == _writingMailAttachments)
                    return;

                _writingMailAttachments = value;
            }
        }

        #endregion

        #region Manage Messages

        /// <summary>
        /// The constructor subscribes to a static event, so the helper stays referenced by
        /// ImapCalls until Dispose removes the handler.
        /// </summary>
        public EmailsHelper()
        {
            EmailsManager = new EmailsManager();
            LocalMessages = new List<MailMessage>();
            ListItemContentType = "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview";

            ImapCalls.EmailFileAdded += ImapCalls_EmailFileAdded;
        }

        /// <summary>
        /// Neither call is awaited, so the folders are prepared here and again inside the download
        /// task. Errors from DownloadMessages are not observed by this method.
        /// </summary>
        internal async void InitMailMessages()
        {
            InitFoldersPaths();
            DownloadMessages(CurrentFolderAttributeRsequested);
        }

        /// <summary>
        /// The sender is the parsed MimeMessage, and the MailSummary carries the local file path
        /// and the server info. Events that arrive while no IMAP download is active, or after it
        /// was cancelled, are dropped. This keeps a cancelled folder from refilling the list that
        /// StartNewMessagesDownload just cleared.
        /// </summary>
        private void ImapCalls_EmailFileAdded(object sender, MailSummary e)
        {
            if (_isDownloadingEmailsToken != null)
            {
                // The download task can clear the token between the null check and this line. In
                // that case the ?. yields null, ?? turns it into false, and the event is dropped.
                if (!_isDownloadingEmailsToken?.IsCancellationRequested ?? false)
                {
                    LocalMessageAdding((MimeMessage)sender, e);
                }
            }
        }

        /// <summary>
        /// Builds a MailMessage marked as new from the IMAP summary and merges it into
        /// LocalMessages. A message equal to one already held replaces it only when its read state
        /// differs; otherwise it is ignored. Any change reorders the list and redraws it with
        /// LastShownIndex, so the current page stays.
        /// </summary>
        private void LocalMessageAdding(MimeMessage mimeMessage, MailSummary summary)
        {
            MailMessage newLocalMessage = new MailMessage(mimeMessage, true, summary.LocalPath);
            if (summary.Info != null)
            {
                newLocalMessage.Index = summary.Info.Index;
                newLocalMessage.uid = summary.Info.UniqueId;
                // The message is tagged with the folder requested now, not with the folder the
                // download started with.
                newLocalMessage.Folder = CurrentFolderAttributeRsequested;
                // A message flagged Seen is read whatever other flags it has (for example
                // Answered).
                if ((summary.Info.Flags & MessageFlags.Seen) != MessageFlags.Seen)
                {
                    newLocalMessage.ToRead = true;
                }
                else
                {
                    newLocalMessage.ToRead = false;
                }
            }
            // The lock keeps this handler, which runs on the download thread, from racing
            // LoadMessages, DeleteMessage and StartNewMessagesDownload.
            lock (_localMessagesLock)
            {
                MailMessage equalLocalMail = LocalMessages.Where(x => x.Equals(newLocalMessage)).FirstOrDefault();
                if (equalLocalMail != null)
                {
                    // For example, a message first reported without Seen has ToRead true. When it
                    // is reported again with Seen, the old entry is swapped for the new one with
                    // ToRead false, and the list is redrawn.
                    if (equalLocalMail.ToRead != newLocalMessage.ToRead)
                    {
                        LocalMessages.Remove(equalLocalMail);
                        LocalMessages.Add(newLocalMessage);
                        RefreshOrderedLocalMessages();
                        SetAutoConfiguration(LastShownIndex);
                    }
                }
                else
                {
                    LocalMessages.Add(newLocalMessage);
                    RefreshOrderedLocalMessages();
                    SetAutoConfiguration(LastShownIndex);
                }
            }
        }

        public void RefreshOrderedLocalMessages()
        {

            // With a null list the ordered list keeps its previous content; an empty list, as
            // after the last message is deleted, empties it.
            if (LocalMessages != null)
            {
                // Newest messages come first. OrderByDescending is stable, so messages with equal
                // dates keep the order in which they were added. The callers in this class call
                // this under _localMessagesLock.
                List<MailMessage> localMessages = LocalMessages.OrderByDescending(c => c.Date).ToList();
                // A new list instance lets the OrderedLocalMessages setter pass its reference
                // check and update ListFromUserSettings.
                OrderedLocalMessages = new List<MailMessage>(localMessages);
            }
        }

        #endregion

        #region SubToMC & unsubscribe

        /// <summary>
        /// Every subscription here has a matching Unsubscribe call below, with the same sender
        /// type, payload type and key. A subscription added here without its counterpart keeps
        /// calling this helper after UnsubscribeFromMessaging.
        /// </summary>
        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // Both focus messages pass their payload string to SetEmailAreaToFocus. The area is
            // chosen by that payload, not by which message was received.
            MessagingCenter.Subscribe<PluginBase, string>(this, "EditEmailSubject", (s, m) =>
            {
                SetEmailAreaToFocus(m);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "EditEmailBody", (s, m) =>
            {
                SetEmailAreaToFocus(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextMails", (s, m) =>
            {
                NextItems(m);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousMails", (s, m) =>
            {
                PreviousItems(m);
            });
            // DE_Download clears the loaded messages and restarts the download for the folder
            // requested now.
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_Download", (s, m) =>
            {
                RefreshMessages();
            });
            // This is the only subscription whose sender type is DEmailPlugin and whose payload is
            // a FolderAttributes. Its Unsubscribe call must use the same type arguments to remove
            // it.
            MessagingCenter.Subscribe<DEmailPlugin, FolderAttributes>(this, "ShowEmailMessagesByFolderAttributes", (s, arg) =>
            {
                ShowEmailMessagesByFolderAttributes(arg);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_DeleteMessage", (s, e) =>
            {
                DeleteMessage();
            });


            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_NewMessage", (s, e) =>
            {
                ResetWritingMail();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "SaveEmailContact", (s, m) =>
            {
                SaveEmailContact();
            });

            // ContactsHelper sends the address to drop. Only its Address is matched, so any entry
            // with that address is removed whatever its display name.
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailTarget", (s, arg) =>
            {
                ManageRecipientsRemoval("RemoveMailTarget", arg);
            });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailCc", (s, arg) =>
            {
                ManageRecipientsRemoval("RemoveMailCc", arg);
            });
            MessagingCenter.Subscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailBcc", (s, arg) =>
            {
                ManageRecipientsRemoval("RemoveMailBcc", arg);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearRecipients", (s, m) =>
            {
                RemoveMailTargets();
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearCc", (s, m) =>
            {
                RemoveMailCc();
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearBcc", (s, m) =>
            {
                RemoveMailBcc();
            });
            
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearAllRecipients", (s, m) =>
            {
                RemoveAllMailRecipients();
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_AddEmailAttachment", (s, arg) =>
            {
                AddAttachment();
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "DE_ClearEmailAttachments", (s, arg) =>
            {
                ClearAttachments();
            });

           

        }

        /// <summary>
        /// These calls must list every key subscribed above, each with the same type arguments.
        /// </summary>
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "EditEmailSubject");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "EditEmailBody");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextMails");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousMails");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_Download");
            MessagingCenter.Unsubscribe<DEmailPlugin, FolderAttributes>(this, "ShowEmailMessagesByFolderAttributes");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_DeleteMessage");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_NewMessage");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "SaveEmailContact");

            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailTarget");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailCc");
            MessagingCenter.Unsubscribe<ContactsHelper, MailboxAddress>(this, "RemoveMailBcc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearRecipients");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearCc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearBcc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearAllRecipients");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_AddEmailAttachment");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DE_ClearEmailAttachments");
        }

        #endregion

        #region Writing Actions
        /// <summary>
        /// Each recipient setter that held a list raises WritingRecipientsChanged with null, and
        /// only then is WritingMessageResetted raised. The attachments are cleared without raising
        /// AttachmentsUpdated.
        /// </summary>
        internal void ResetWritingMail()
        {
            WritingMessage = null;
            WritingMailSubjectText = null;
            WritingMailBodyText = null;
            WritingMailRecipients = null;
            WritingMailCcRecipients = null;
            WritingMailBccRecipients = null;
            WritingMailAttachments = null;
            
            WritingMessageResetted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The action string picks the list: "NewMailRecipient", "NewMailCc" or "NewMailBcc"; any
        /// other action does nothing. An empty address is ignored. Entries are cast to
        /// MailboxAddress, so each list must hold only that type. An entry with the same address
        /// and name is not added again. An entry with the same address but a different name is
        /// replaced, so the display name gets updated.
        /// </summary>
        public void ManageWritingMailRecipientsAddition(string action, MailboxAddress recipientInfo)
        {
            if (string.IsNullOrEmpty(recipientInfo.Address))
                return;
            if (action == "NewMailRecipient")
            {
                // Creating the empty list goes through the setter and raises
                // WritingRecipientsChanged. The first recipient added to an empty field therefore
                // raises the event twice.
                if (WritingMailRecipients == null)
                    WritingMailRecipients = new InternetAddressList();

                if (WritingMailRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address && element.Name == recipientInfo.Name))
                    return;

                if (WritingMailRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address))
                    ManageRecipientsRemoval("RemoveMailTarget", recipientInfo);

                // The list is copied and the collection initializer appends the address, so the
                // setter receives a new reference and raises its event.
                WritingMailRecipients = new InternetAddressList(WritingMailRecipients) { recipientInfo };
            }
            else if (action == "NewMailCc")
            {
                if (WritingMailCcRecipients == null)
                    WritingMailCcRecipients = new InternetAddressList();

                if (WritingMailCcRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address && element.Name == recipientInfo.Name))
                    return;

                if (WritingMailCcRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address))
                    ManageRecipientsRemoval("RemoveMailCc", recipientInfo);

                WritingMailCcRecipients = new InternetAddressList(WritingMailCcRecipients) { recipientInfo };
            }
            else if (action == "NewMailBcc")
            {
                if (WritingMailBccRecipients == null)
                    WritingMailBccRecipients = new InternetAddressList();

                if (WritingMailBccRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address && element.Name == recipientInfo.Name))
                    return;

                if (WritingMailBccRecipients.Any(element => ((MailboxAddress)element).Address == recipientInfo.Address))
                    ManageRecipientsRemoval("RemoveMailBcc", recipientInfo);

                WritingMailBccRecipients = new InternetAddressList(WritingMailBccRecipients) { recipientInfo };
            }
        }

        /// <summary>
        /// The action string picks the list, and any other action does nothing. Only the first
        /// entry whose Address matches is removed, whatever its name. The removal is made on a
        /// copy, so the assigned list is a new reference and WritingRecipientsChanged fires.
        /// </summary>
        private void ManageRecipientsRemoval(string action, MailboxAddress recipientInfo)
        {
            if (string.IsNullOrEmpty(recipientInfo.Address))
                return;
            if (action == "RemoveMailTarget")
            {
                // A missing or empty list has nothing to remove, so the setter is not called and
                // no event is raised.
                if (WritingMailRecipients == null || WritingMailRecipients?.Count < 1)
                    return;

                InternetAddress oldRecipient = WritingMailRecipients.Where(element => ((MailboxAddress)element).Address == recipientInfo.Address).FirstOrDefault();
                InternetAddressList newRecipientsList = new InternetAddressList(WritingMailRecipients);
                newRecipientsList.Remove(oldRecipient);
                WritingMailRecipients = newRecipientsList;
            }
            else if (action == "RemoveMailCc")
            {
                if (WritingMailCcRecipients == null || WritingMailCcRecipients?.Count < 1)
                    return;

                InternetAddress oldCcRecipient = WritingMailCcRecipients.Where(element => ((MailboxAddress)element).Address == recipientInfo.Address).FirstOrDefault();
                InternetAddressList newCcRecipientsList = new InternetAddressList(WritingMailCcRecipients);
                newCcRecipientsList.Remove(oldCcRecipient);
                WritingMailCcRecipients = newCcRecipientsList;
            }
            else if (action == "RemoveMailBcc")
            {
                if (WritingMailBccRecipients == null || WritingMailBccRecipients?.Count < 1)
                    return;

                InternetAddress oldCcbRecipient = WritingMailBccRecipients.Where(element => ((MailboxAddress)element).Address == recipientInfo.Address).FirstOrDefault();
                InternetAddressList newCcbRecipientsList = new InternetAddressList(WritingMailBccRecipients);
                newCcbRecipientsList.Remove(oldCcbRecipient);
                WritingMailBccRecipients = newCcbRecipientsList;
            }
        }

        /// <summary>
        /// These clear methods set the field to null rather than emptying it, so listeners receive
        /// null. RemoveAllMailRecipients raises three events, one for each list.
        /// </summary>
        public void RemoveMailTargets()
        {
            WritingMailRecipients = null;
        }

        public void RemoveMailCc()
        {
            WritingMailCcRecipients = null;
        }

        public void RemoveMailBcc()
        {
            WritingMailBccRecipients = null;
        }

        public void RemoveAllMailRecipients()
        {
            RemoveMailTargets();
            RemoveMailCc();
            RemoveMailBcc();
        }

        /// <summary>
        /// The file to attach is whatever PlayerService last selected. A CrossFileInfo becomes
        /// application/pdf when its extension is ".pdf", and "application" with an empty subtype
        /// otherwise. A StorageFile uses its content type, or "application/" plus its FileType when
        /// that is empty. Any exception is written to the console, and AttachmentsUpdated is still
        /// raised after the catch.
        /// </summary>
        private async void AddAttachment()
        {
            try
            {
                string attachmentType = string.Empty;
                string attachmentExtension = string.Empty;
                // With no file selected the method returns before raising AttachmentsUpdated.
                if (AppViewModel.App.PlayerService.LastFileSelected == null)
                    return;
                WritingMailAttachments = WritingMailAttachments ?? new List<MimeEntity>();
                MimePart attachment = new MimePart();
                if (AppViewModel.App.PlayerService.LastFileSelected is CrossFileInfo crossFileInfo)
                {
                    // The open stream becomes the part's content and is not closed here.
                    Stream attachmentStream = crossFileInfo.FileStream;

                    if (crossFileInfo.Extension == ".pdf")
                    {
                        attachmentType = "application";
                        attachmentExtension = "pdf";
                    }
                    else
                    {
                        attachmentType = "application";
                        attachmentExtension = "";
                    }

                    attachment = new MimePart(attachmentType, attachmentExtension)
                    {
                        Content = new MimeContent(attachmentStream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = Path.GetFileName(crossFileInfo.Name)
                    };
                }
                else if (AppViewModel.App.PlayerService.LastFileSelected is StorageFile storageFile)
                {
                    IFolderManager folderManager = DependencyService.Get<IFolderManager>(DependencyFetchTarget.GlobalInstance);
                    Stream attachmentStream = await storageFile.OpenStreamForReadAsync();

                    // For example, "image/png" splits into "image" and "png". A type that does not
                    // split into exactly two parts makes the method return before the part is
                    // added and before AttachmentsUpdated is raised.
                    string contentType = string.IsNullOrEmpty(storageFile.ContentType) ? "application/" + storageFile.FileType : storageFile.ContentType;
                    string[] parsed = contentType.Split('/');
                    if (parsed.Length != 2)
                        return;

                    string mimeType = parsed[0];
                    string mimeSubType = parsed[1];
                    attachment = new MimePart(mimeType, mimeSubType)
                    {
                        Content = new MimeContent(attachmentStream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = Path.GetFileName(storageFile.Name)
                    };
                }

                WritingMailAttachments.Add(attachment);
            }
            catch (Exception)
            {
                Console.WriteLine("error AddAttachment");
            }

            AttachmentsUpdated?.Invoke(this, WritingMailAttachments);
        }
        /// <summary>
        /// The list is emptied in place. AttachmentsUpdated is raised with the same list, or with
        /// null if no attachment was ever added.
        /// </summary>
        private void ClearAttachments()
        {
            WritingMailAttachments?.Clear();
            AttachmentsUpdated?.Invoke(this, WritingMailAttachments);
        }


        #endregion

        /// <summary>
        /// This text is only kept here, between StoreEmailRecipientsManagerInputText and
        /// GetEmailRecipientsManagerInputText.
        /// </summary>
        private string _emailRecipientsManagerInputText;

        public void StoreEmailRecipientsManagerInputText(string text)
        {
            _emailRecipientsManagerInputText = text;
        }

        public string GetEmailRecipientsManagerInputText()
        {
            return _emailRecipientsManagerInputText;
        }
        /// <summary>
        /// This runs on every appearance. DownloadMessages returns the running task instead of
        /// starting another while a download is still active.
        /// </summary>
        internal override void OnPlayerGridAppeared()
        {
            InitMailMessages();
        }

        /// <summary>
        /// Every folder lives under AppViewModel.Folder: Imap, Inbox, and Deleted, New and Read
        /// inside Inbox. Existing folders are kept, so calling this again is harmless. Failures
        /// while creating Imap or Inbox are swallowed, and the property keeps its previous value.
        /// </summary>
        private void InitFoldersPaths()
        {
            string appFolder = Path.Combine(AppViewModel.Folder);
            try
            {
                string imapFolder = Path.Combine(appFolder, "Imap");
                if (!Directory.Exists(imapFolder))
                    Directory.CreateDirectory(imapFolder);
                ImapFolder = imapFolder;
            }
            catch (Exception)
            {
            }
            try
            {
                string inboxFolder = Path.Combine(appFolder, "Inbox");
                if (!Directory.Exists(inboxFolder))
                    Directory.CreateDirectory(inboxFolder);
                InboxFolder = inboxFolder;
            }
            catch (Exception)
            {
            }
            // If InboxFolder was never set, Path.Combine receives null and throws
            // ArgumentNullException. That exception escapes this method.
            DeletedFolder = Path.Combine(InboxFolder, "Deleted");
            NewFolder = Path.Combine(InboxFolder, "New");
            ReadFolder = Path.Combine(InboxFolder, "Read");

            if (!Directory.Exists(InboxFolder))
                Directory.CreateDirectory(InboxFolder);
            if (!Directory.Exists(DeletedFolder))
                Directory.CreateDirectory(DeletedFolder);
            if (!Directory.Exists(NewFolder))
                Directory.CreateDirectory(NewFolder);
            if (!Directory.Exists(ReadFolder))
                Directory.CreateDirectory(ReadFolder);
        }

        /// <summary>
        /// If a download is running and its token is not cancelled, the caller gets that running
        /// task back, even if it is for another folder. Otherwise the shown range resets to 0 and a
        /// new task runs on the thread pool. IMAP fills the list through events during
        /// ImapCalls.DownloadMessages, while POP3 loads the saved files afterwards.
        /// </summary>
        protected Task DownloadMessages(FolderAttributes folderAttributes)
        {
            // A cancelled token counts as finished. After StartNewMessagesDownload cancels, the
            // restart is not blocked by the old task still winding down.
            if (_isDownloadingEmails == null || _isDownloadingEmails.IsCompleted || _isDownloadingEmailsToken?.IsCancellationRequested == true)
            {
                FirstShownIndex = 0;
                LastShownIndex = 0;
                _isDownloadingEmails = Task.Run(async () =>
                {
                    InitFoldersPaths();
                    // Without email settings the task ends with nothing loaded.
                    if (UserSettings.EmailSettings == null)
                        return;

                    if (UserSettings.EmailSettings.IMAP)
                    {
                        // The token is stored before the download starts, so
                        // ImapCalls_EmailFileAdded accepts the events that the download raises.
                        var token = _isDownloadingEmailsToken = new CancellationTokenSource();

                        try
                        {
                            await ImapCalls.DownloadMessages(_provider, _username, _password, _port, 1000, folderAttributes, token.Token);

                            if (ImapFolder == null)
                                InitFoldersPaths();
                        }
                        finally
                        {
                            // Cleared even if the download was cancelled or failed, so the next
                            // request sees no active download; a download started in its place
                            // keeps its own.
                            token.Dispose();
                            if (_isDownloadingEmailsToken == token)
                                _isDownloadingEmailsToken = null;
                        }
                    }
                    else
                    {
                        // POP3 fills local files first, then loads them, also those kept when the
                        // download fails. The IMAP path fills the list through EmailFileAdded events
                        // instead.
                        try
                        {
                            // Whatever this throws still reaches the finally block below. It then
                            // leaves the task faulted after the local files have been loaded.
                            await Pop3Calls.DownloadAsync(_provider, _username, _password, _port, true);
                        }
                        finally
                        {
                            if (NewFolder == null)
                                InitFoldersPaths();
                            // Files in New load with ToRead set and files in Read without it. The
                            // Read folder is loaded second, after New has finished.
                            await LoadMessages(NewFolder, true);
                            await LoadMessages(ReadFolder);
                        }
                    }
                });
            }
            return _isDownloadingEmails;
        }

        /// <summary>
        /// Reads every file in the folder as a MimeMessage and appends it to LocalMessages. Files
        /// that cannot be opened or parsed are skipped silently. The newest-first copy is then
        /// rebuilt. Directory.GetFiles throws if the folder does not exist, which faults the
        /// returned task.
        /// </summary>
        public Task LoadMessages(string path, bool newMessage = false)
        {
            return Task.Run(() =>
            {
                // Runs on a worker thread, so LocalMessages is changed and read under its lock,
                // as the IMAP event handler and the UI thread do.
                List<string> messagesFilesList = Directory.GetFiles(path).ToList();
                // An empty folder returns before the ordering step, so OrderedLocalMessages keeps
                // its previous content.
                if (messagesFilesList == null || messagesFilesList.Count < 1)
                    return;

                foreach (string messageFilename in messagesFilesList)
                {
                    try
                    {
                        using (FileStream fs = File.Open(messageFilename, FileMode.Open, FileAccess.Read))
                        {
                            // Every file takes the flag passed for its folder: POP3's New folder
                            // loads as new, its Read folder as read.
                            MailMessage newLocalMessage = new MailMessage(MimeMessage.Load(fs), newMessage, messageFilename);
                            lock (_localMessagesLock)
                                LocalMessages.Add(newLocalMessage);
                        }
                    }
                    catch (Exception)
                    {}
                }

                lock (_localMessagesLock)
                {
                    if (LocalMessages?.Count > 0)
                    {
                        List<MailMessage> tmpMessagesList = LocalMessages.OrderByDescending(c => c.Date).ToList();
                        // SequenceEqual uses MailMessage's Equals. When the order has not changed,
                        // OrderedLocalMessages and ListFromUserSettings are left alone. Unlike
                        // RefreshOrderedLocalMessages, this never calls SetAutoConfiguration.
                        if (OrderedLocalMessages != null && tmpMessagesList.SequenceEqual(OrderedLocalMessages))
                            return;

                        OrderedLocalMessages = new List<MailMessage>(tmpMessagesList);
                    }
                }
            });
        }
        /// <summary>
        /// A message must be selected. For IMAP the server call is the whole job. For POP3,
        /// Pop3Calls.SetAsRead is given ReadFolder, and MessagePath is then rewritten to the same
        /// file name inside ReadFolder.
        /// </summary>
        public void SetSelectedAsRead()
        {
            if (UserSettings.EmailSettings.IMAP)
            {
                ImapCalls.SignAsRead(SelectedMessage, _provider, _username, _password, _port);
                return;
            }

            Pop3Calls.SetAsRead(SelectedMessage, ReadFolder);

            FileInfo fileInfo = new FileInfo(SelectedMessage.MessagePath);
            SelectedMessage.MessagePath = Path.Combine(ReadFolder, fileInfo.Name);
        }

        /// <summary>
        /// MessageDeleting is raised before any work and MessageDeleted with the result afterwards.
        /// The deletion itself runs on a worker thread: IMAP uses the server and POP3 uses
        /// DeletedFolder. Any exception is swallowed, and an exception before the result skips
        /// MessageDeleted.
        /// </summary>
        public async void DeleteMessage()
        {
            try
            {
                if (SelectedMessage == null)
                    return;

                MessageDeleting?.Invoke(this, new ItemEventArgs(SelectedMessage));

                var deleted = await Task.Run(() =>
                {
                    bool isDeleted = false;
                    if (UserSettings.EmailSettings.IMAP)
                        isDeleted = ImapCalls.SignAsDeleted(SelectedMessage, _provider, _username, _password, _port);
                    else
                        isDeleted = Pop3Calls.SetAsDeleted(SelectedMessage, DeletedFolder);
                    return isDeleted;
                });

                MessageDeleted?.Invoke(this, new BoolEventArgs(deleted));
                if (deleted)
                {
                    // After a successful delete only that message leaves the local list, the
                    // ordered list is rebuilt without it, and the previews are drawn again from
                    // the first page.
                    lock (_localMessagesLock)
                    {
                        // Remove matches with MailMessage's Equals. Clearing the selection raises
                        // SelectedMessageChanged, so its handlers run while the lock is held.
                        LocalMessages.Remove(SelectedMessage);
                        SelectedMessage = null;
                        RefreshOrderedLocalMessages();
                        SetAutoConfiguration(0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clears the loaded messages under the lock and draws the empty list. LastShownIndex takes
        /// the value that SetListItemsConfiguration returns. While an IMAP download runs, it is
        /// cancelled and the restart waits for MessagesDownloadEnd; otherwise a download starts at
        /// once.
        /// </summary>
        protected void StartNewMessagesDownload()
        {
            lock (_localMessagesLock)
            {
                LocalMessages.Clear();

                LastShownIndex = SetListItemsConfiguration(ListItemContentType, LocalMessages, OrderedCellContainers);
            }

            // Token is a struct, so this test is true exactly when a token source is set, that is
            // while an IMAP download runs.
            if (_isDownloadingEmailsToken?.Token !=  null)
            {
                // Removing the handler before adding it keeps a second refresh during the abort
                // from attaching it twice.
                ImapCalls.MessagesDownloadEnd -= ImapCalls_MessagesDownloadAborted;
                ImapCalls.MessagesDownloadEnd += ImapCalls_MessagesDownloadAborted;
                _isDownloadingEmailsToken.Cancel();
            }
            else
                DownloadMessages(CurrentFolderAttributeRsequested);
        }

        /// <summary>
        /// The handler detaches itself, so one abort leads to one restart. The restart uses the
        /// folder requested at the time the download ends.
        /// </summary>
        private void ImapCalls_MessagesDownloadAborted(object sender, EventArgs e)
        {
            DownloadMessages(CurrentFolderAttributeRsequested);

            ImapCalls.MessagesDownloadEnd -= ImapCalls_MessagesDownloadAborted;
        }

        public void RefreshMessages()
        {
            StartNewMessagesDownload();
        }

        /// <summary>
        /// Asking again for the folder already requested does nothing. DE_Download is the way to
        /// reload the same folder.
        /// </summary>
        public void ShowEmailMessagesByFolderAttributes(FolderAttributes folderAttributes)
        {
            if (folderAttributes != CurrentFolderAttributeRsequested)
            {
                CurrentFolderAttributeRsequested = folderAttributes;
                StartNewMessagesDownload();
            }
        }

        /// <summary>
        /// Adds the sender of the selected message as a contact and saves the settings. It writes
        /// the whole settings as JSON to CurrentStateService first, then to the user record in the
        /// repository. The method is async void, so a failure in the repository step is not
        /// reported to the caller, and the in-memory contact remains.
        /// </summary>
        public async void SaveEmailContact()
        {
            if (SelectedMessage == null)
                return;
                
            UserSettings userSettings = UserSettings;
            if (userSettings == null)
                return;
            UserContact contact = userSettings.CreateNewContact();
            if (contact == null)
                return;
            // From is read through the dynamic SelectedMessage, so Address is bound at run time to
            // the actual address type of the first sender.
            contact.ContactName = SelectedMessage.MimeMessage.From[0].Name;
            contact.ContactEmailAddress = SelectedMessage.MimeMessage.From[0].Address;
            userSettings.AddContact(contact);
            string serializedSettings = JsonConvert.SerializeObject(UserSettings);
            CurrentStateService.SetCurrentUserSettings(serializedSettings);
            User userLog = await userRepository.GetByIdAsync(CurrentStateService.CurrentUser.ID);
            userLog.UserSettings = serializedSettings;
            await userRepository.UpdateAsync(CurrentStateService.CurrentUser.ID, userLog);
        }

        /// <summary>
        /// Loads messages from the local folders without contacting any server. IMAP reads
        /// ImapFolder with every message marked new. POP3 reads New as new, then Read as read.
        /// </summary>
        public Task ShowAllMessages()
        {
            return Task.Run(async () =>
            {
                if (UserSettings.EmailSettings.IMAP)
                {
                    if(ImapFolder == null)
                        InitFoldersPaths();
                    await LoadMessages(ImapFolder, true);
                }
                else
                {
                    if (NewFolder == null)
                        InitFoldersPaths();
                    await LoadMessages(NewFolder, true);
                    await LoadMessages(ReadFolder);
                }


            });
        }

        /// <summary>
        /// The payload chooses Subject or Body. Any other string keeps the current area. "SetFocus"
        /// is sent in every case, even when the area did not change.
        /// </summary>
        public void SetEmailAreaToFocus(string message)
        {
            EmailWriter.EmailAreaToFocus emailAreaToFocus;
            switch (message)
            {
                case "EditEmailSubject":
                    emailAreaToFocus = EmailWriter.EmailAreaToFocus.Subject;
                    break;
                case "EditEmailBody":
                    emailAreaToFocus = EmailWriter.EmailAreaToFocus.Body;
                    break;
                default:
                    emailAreaToFocus = SelectedEmailAreaToFocus;
                    break;
            }
            SelectedEmailAreaToFocus = emailAreaToFocus;
            MessagingCenter.Send(this, "SetFocus");
        }
        #region Dispose
        /// <summary>
        /// Both ImapCalls events are static, so their handlers must be removed here. Otherwise this
        /// helper stays referenced and keeps reacting to downloads. A running IMAP download is
        /// cancelled before its token source is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            EmailsManager = null;
            ImapCalls.EmailFileAdded -= ImapCalls_EmailFileAdded;
            ImapCalls.MessagesDownloadEnd -= ImapCalls_MessagesDownloadAborted;

            if (_isDownloadingEmailsToken?.Token != null)
            {
                _isDownloadingEmailsToken.Cancel();
                _isDownloadingEmailsToken.Dispose();
            }
        }
        #endregion
    }
}
