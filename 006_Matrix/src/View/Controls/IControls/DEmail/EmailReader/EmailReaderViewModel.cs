/*
 * Shows one email message held by a shared EmailsHelper and reacts to string messages that
 * PluginBase senders post through Xamarin.Forms MessagingCenter. Init must run first: it creates
 * or reuses the helper on the player service, subscribes to the helper's SelectedMessageChanged
 * event and to seven messaging names, sets the default layout flags and marks the selected message
 * as read. The selection moves both ways: the helper's event sets SelectedMailMessage, and that
 * setter writes the value back to the helper. Reply and forward build a new MimeMessage through
 * the helper's EmailsManager and load it into the helper's writing fields. Dispose removes the
 * subscriptions made in Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Plugins;
using Xamarin.Essentials;
using Matrix.Shared.Utility.EmailHelper;
using MimeKit;
using Matrix.View.Controls.IControls.DEmail.EmailWriter;
using Matrix.Shared.Utility;
using System.IO;
using MailKit.Search;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Autofac;
using MimeKit.Utils;

namespace Matrix.View.Controls.IControls.DEmail.EmailReader
{
    public class EmailReaderViewModel : VMPluginContent<EmailReaderConfiguration>
    {
        /// <summary>
        /// Backing field for the selection that is kept in step with
        /// CurrentIControlHelper.SelectedMessage.
        /// </summary>
        MailMessage _selectedMailMessage;
        MailMessage _displayedMailMessage;

        /// <summary>
        /// True whenever the current selection is null; set by Init and by
        /// OnSelectedMailMessageChanged.
        /// </summary>
        bool _isNoMessageViewVisible;

        /// <summary>
        /// Subject and recipients flags are set to true by Init; the body flag keeps its default of
        /// false until a messaging handler toggles it.
        /// </summary>
        bool _isSubjectExpanded;
        bool _isRecipientsAreaVisible;

        bool _isMessageBodyExpanded;

        /// <summary>
        /// Same instance as PlayerService.CurrentEmailsHelper after Init, so selection and draft
        /// fields set here are seen by any other code that reads that property.
        /// </summary>
        public EmailsHelper CurrentIControlHelper { get; set; }

        public MailMessage SelectedMailMessage
        {
            get
            {
                return this._selectedMailMessage;
            }
            set
            {
                // Assigning the instance already held returns early, so neither the change notice
                // nor the write-back to the helper happens; if the helper re-raises its event on
                // that write-back with the same value, this check ends the loop.
                if (value == this._selectedMailMessage)
                {
                    return;
                }
                var oldValue = this._selectedMailMessage;
                this._selectedMailMessage = value;
                this.OnPropertyChanged(oldValue);
                // Runs after the change notice, and keeps the helper and the no-message flag in
                // step with the new value.
                this.OnSelectedMailMessageChanged(oldValue: oldValue, newValue: value);
            }
        }

        public MailMessage DisplayedMailMessage
        {
            get
            {
                return this._displayedMailMessage;
            }
            set
            {
                if (value == this._displayedMailMessage)
                {
                    return;
                }
                var oldValue = this._displayedMailMessage;
                this._displayedMailMessage = value;
                // Unlike SelectedMailMessage, this only raises the change notice and does not
                // touch the helper.
                this.OnPropertyChanged(oldValue);
            }
        }

        public bool IsNoMessageViewVisible
        {
            get
            {
                return this._isNoMessageViewVisible;
            }
            set
            {
                if (value == this._isNoMessageViewVisible)
                {
                    return;
                }
                var oldValue = this._isNoMessageViewVisible;
                this._isNoMessageViewVisible = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Flipped by ExpandCollapseMessageSubject when the matching message arrives.
        /// </summary>
        public bool IsSubjectExpanded
        {
            get
            {
                return this._isSubjectExpanded;
            }
            set
            {
                if (value == this._isSubjectExpanded)
                {
                    return;
                }
                var oldValue = this._isSubjectExpanded;
                this._isSubjectExpanded = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Flipped by ShowHideRecipientsArea when the matching message arrives.
        /// </summary>
        public bool IsRecipientsAreaVisible
        {
            get
            {
                return this._isRecipientsAreaVisible;
            }
            set
            {
                if (value == this._isRecipientsAreaVisible)
                {
                    return;
                }
                var oldValue = this._isRecipientsAreaVisible;
                this._isRecipientsAreaVisible = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Flipped by ExpandCollapseMessageBody when the matching message arrives.
        /// </summary>
        public bool IsMessageBodyExpanded
        {
            get
            {
                return this._isMessageBodyExpanded;
            }
            set
            {
                if (value == this._isMessageBodyExpanded)
                {
                    return;
                }
                var oldValue = this._isMessageBodyExpanded;
                this._isMessageBodyExpanded = value;
                this.OnPropertyChanged(oldValue);
            }
        }



        /// <summary>
        /// Passes a query that is false for every Content, no includes, and NoSetCurrent set to
        /// true.
        /// </summary>
        public EmailReaderViewModel() : base(x => false, null, true)
        {
        }

        public EmailReaderViewModel(Expression<Func<Content, bool>> query = default,
                            Includes<Content> Includes = null,
                            bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent of another view model into the base
        /// constructor.
        /// </summary>
        public EmailReaderViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The helper is created once and kept on the player service, so later readers reuse it
            // instead of getting a fresh one.
            if (AppViewModel.App.PlayerService.CurrentEmailsHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentEmailsHelper = new EmailsHelper();
            }

            this.CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentEmailsHelper;

            base.Init();
            // Subscribing before the current selection is read means changes made after this point
            // also reach the reader.
            this.CurrentIControlHelper.SelectedMessageChanged += this.CurrentIControlHelper_SelectedMessageChanged;
            this.SubscribeToMessaging();

            this.IsSubjectExpanded = true;
            this.IsRecipientsAreaVisible = true;

            // The "as" cast turns a selected item of any other type into null; the setter then
            // writes that null back to the helper and the no-message view is shown.
            this.SelectedMailMessage = this.CurrentIControlHelper.SelectedMessage as MailMessage;
            if (this.SelectedMailMessage == null)
            {
                this.IsNoMessageViewVisible = true;
                return;
            }
            // Marking as read happens only when a MailMessage is selected, because the null case
            // returned above.
            this.CurrentIControlHelper.SetSelectedAsRead();
        }

        /// <summary>
        /// The names here must match those in SubscribeToMessaging exactly, or a subscription
        /// outlives Dispose.
        /// </summary>
        internal void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "ExpandCollapseReadingMessageSubject");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "ShowHideReadingRecipientsArea");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "ExpandCollapseReadingMessageBody");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "DownloadAllAttachments");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "EmailReply");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "EmailReplyToAll");
            MessagingCenter.Unsubscribe<PluginBase, string>(subscriber: this, message: "EmailForwardMessage");
        }

        /// <summary>
        /// Each callback receives the string argument of the message, not its name. The toggle
        /// handlers ignore it, while DownloadAttachments and ReplyMailMessage act only when the
        /// argument equals a name they switch on, for example "EmailReplyToAll" for a reply to all.
        /// </summary>
        internal void SubscribeToMessaging()
        {
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "ExpandCollapseReadingMessageSubject", callback: (s, m) => this.ExpandCollapseMessageSubject(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "ShowHideReadingRecipientsArea", callback: (s, m) => this.ShowHideRecipientsArea(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "ExpandCollapseReadingMessageBody", callback: (s, m) => this.ExpandCollapseMessageBody(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "DownloadAllAttachments", callback: (s, m) => this.DownloadAttachments(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "EmailReply", callback: (s, m) => this.ReplyMailMessage(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "EmailReplyToAll", callback: (s, m) => this.ReplyMailMessage(message: m));
            MessagingCenter.Subscribe<PluginBase, string>(subscriber: this, message: "EmailForwardMessage", callback: (s, m) => this.ForwardMailMessage(message: m));
        }

        /// <summary>
        /// Both a null item and an item that is not a MailMessage end in a null selection.
        /// </summary>
        void CurrentIControlHelper_SelectedMessageChanged(object sender, ItemEventArgs e)
        {
            if (e.Item == null)
            {
                this.SelectedMailMessage = null;
                return;
            }
            this.SelectedMailMessage = e.Item as MailMessage;
        }

        void OnSelectedMailMessageChanged(MailMessage oldValue, MailMessage newValue)
        {
            // Writing back to the helper keeps its selection the same as this one, including when
            // it is cleared.
            this.CurrentIControlHelper.SelectedMessage = newValue;
            if (newValue == null)
            {
                this.IsNoMessageViewVisible = true;
                return;
            }
            this.IsNoMessageViewVisible = false;
        }

        /// <summary>
        /// Writes every attachment of the selected message to a folder under the current user's
        /// name, chosen by its extension. Being async void, it lets no exception reach the caller:
        /// a failing attachment is caught inside the loop so the rest are still written, and any
        /// other error is caught by the outer block.
        /// </summary>
        async void DownloadAttachments(string message)
        {
            try
            {
                switch (message)
                {
                    case "DownloadAllAttachments":
                        // Requires a selected message with a MimeMessage and at least one
                        // attachment.
                        if (this.SelectedMailMessage != null && this.SelectedMailMessage?.MimeMessage != null && this.SelectedMailMessage?.MimeMessage?.Attachments != null && this.SelectedMailMessage?.MimeMessage?.Attachments.Count() >= 1)
                        {
                            // Snapshot of the attachments taken before the loop.
                            var attachments = this.SelectedMailMessage?.MimeMessage?.Attachments.ToList();
                            foreach (var item in attachments)
                            {
                                try
                                {
                                    // An attached message is written whole through WriteTo, not
                                    // decoded as a file part.
                                    if (item is MessagePart)
                                    {
                                        // Path.GetFileName keeps only the last part of the header
                                        // name, so the file stays inside the chosen folder; a
                                        // missing name gives null and falls back to the default
                                        // name.
                                        var fileName = Path.GetFileName(item.ContentDisposition?.FileName);
                                        var rfc822 = (MessagePart)item;

                                        if (string.IsNullOrEmpty(fileName))
                                            fileName = "attached-message.eml";

                                        // The message file is saved under the current user's
                                        // folder inside the documents folder, like other documents.
                                        var folderManager = DependencyService.Get<IFolderManager>();
                                        var stateService = App.Container.Resolve<ICurrentStateService>();
                                        // For an embedded message with no name this gives
                                        // documents folder, then user name, then
                                        // "attached-message.eml".
                                        var outputFilePath = Path.Combine(folderManager.GetDocumentsMatrixProfilesFolderPath(), stateService.CurrentUser.Name, fileName);
                                        using (var stream = await folderManager.OpenStreamForWrite(outputFilePath))
                                            rfc822.Message.WriteTo(stream);
                                    }
                                    else
                                    {
                                        // An entity that is neither a MessagePart nor a MimePart
                                        // makes this cast throw; the inner catch then skips only
                                        // that attachment.
                                        var mime = (MimePart)item;
                                        var nameExtention = Path.GetFileName(mime.FileName);
                                        // The leading dot is removed and the text is lowercased,
                                        // so "Photo.JPG" gives "jpg" and goes to the pictures
                                        // folder; a name with no extension gives an empty string
                                        // and takes the default branch.
                                        var extention = Path.GetExtension(nameExtention).TrimStart('.').ToLowerInvariant();
                                        var folderManager = DependencyService.Get<IFolderManager>();

                                        var folderPath = string.Empty;
                                        // Unlisted extensions, like the document ones, go to the
                                        // documents folder.
                                        switch (extention)
                                        {
                                            case "docx":
                                            case "xlsx":
                                            case "pptx":
                                            case "doc":
                                            case "pdf":
                                            case "ppt":
                                            case "txt":
                                            case "odf":
                                            case "ods":
                                            case "xls":
                                                folderPath = folderManager.GetDocumentsMatrixProfilesFolderPath();
                                                break;

                                            case "jpeg":
                                            case "webp":
                                            case "tiff":
                                            case "heif":
                                            case "heic":
                                            case "indd":
                                            case "png":
                                            case "psd":
                                            case "tif":
                                            case "jpg":
                                            case "gif":
                                            case "raw":
                                            case "bmp":
                                            case "svg":
                                            case "eps":
                                                folderPath = folderManager.GetPicturesMatrixProfilesFolderPath();
                                                break;
                                            case "mp4":
                                            case "mov":
                                            case "mkv":
                                            case "avi":
                                                folderPath = folderManager.GetVideosMatrixProfilesFolderPath();
                                                break;
                                            case "flac":
                                            case "mp3":
                                            case "m4a":
                                            case "aac":
                                            case "wav":
                                                folderPath = folderManager.GetMusicMatrixProfilesFolderPath();
                                                break;
                                            default:
                                                folderPath = folderManager.GetDocumentsMatrixProfilesFolderPath();
                                                break;
                                        }

                                        var stateService = App.Container.Resolve<ICurrentStateService>();

                                        // The user's name is a subfolder under the type folder,
                                        // e.g. pictures folder, then user name, then "Photo.JPG".
                                        var outputFilePath = Path.Combine(folderPath, stateService.CurrentUser.Name, nameExtention);

                                        // DecodeTo writes the decoded content, so a base64
                                        // transfer encoding is undone in the saved file.
                                        using (var stream = await folderManager.OpenStreamForWrite(outputFilePath))
                                            mime.Content.DecodeTo(stream);


                                    }
                                }catch(Exception ex)
                                {

                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds a reply draft in the helper; the argument chooses between a reply to the sender
        /// and a reply to all.
        /// </summary>
        void ReplyMailMessage(string message)
        {
            if (this.SelectedMailMessage == null)
            {
                return;
            }
            // The user's address from the selected mail settings is used both as display name and
            // as address.
            var userMailBox = new MailboxAddress(this.CurrentIControlHelper.SelectedMailSettings.UserEmail, this.CurrentIControlHelper.SelectedMailSettings.UserEmail);

            MimeMessage writingMessage = null;

            switch (message)
            {
                case "EmailReply":
                    writingMessage = this.CurrentIControlHelper.EmailsManager.PrepareEmailToReply(message: this.SelectedMailMessage.MimeMessage, from: userMailBox, replyToAll: false);
                    break;
                case "EmailReplyToAll":
                    writingMessage = this.CurrentIControlHelper.EmailsManager.PrepareEmailToReply(message: this.SelectedMailMessage.MimeMessage, from: userMailBox, replyToAll: true);
                    break;
                default:
                    break;
            }
            // When the argument matches neither case, or the manager returns null, the helper's
            // draft is left as it was.
            if (writingMessage == null)
            {
                return;
            }
            // The old draft is cleared before the new one is loaded so its fields do not mix with
            // the reply.
            this.CurrentIControlHelper.ResetWritingMail();
            this.CurrentIControlHelper.WritingMessage = writingMessage;
            this.CurrentIControlHelper.WritingMailSubjectText = writingMessage.Subject;

            // Each recipient builds a new list from the previous one plus one address and assigns
            // it, so the setter runs once per address: with two To addresses it runs twice and the
            // final list holds both.
            foreach (dynamic recipient in writingMessage.To)
            {
                this.CurrentIControlHelper.WritingMailRecipients ??= new InternetAddressList();
                this.CurrentIControlHelper.WritingMailRecipients = new InternetAddressList(this.CurrentIControlHelper.WritingMailRecipients) { new MailboxAddress(recipient.Name, recipient.Address) };
            }

            // Cc recipients are copied the same way into the Cc list.
            foreach (dynamic recipient in writingMessage.Cc)
            {
                this.CurrentIControlHelper.WritingMailCcRecipients ??= new InternetAddressList();
                this.CurrentIControlHelper.WritingMailCcRecipients = new InternetAddressList(this.CurrentIControlHelper.WritingMailCcRecipients) { new MailboxAddress(recipient.Name, recipient.Address) };
            }
        }

        /// <summary>
        /// Builds a forward draft from the selected message in the helper; the string argument is
        /// not read.
        /// </summary>
        void ForwardMailMessage(string message)
        {
            if (this.SelectedMailMessage == null)
            {
                return;
            }
            var userMailBox = new MailboxAddress(this.CurrentIControlHelper.SelectedMailSettings.UserEmail, this.CurrentIControlHelper.SelectedMailSettings.UserEmail);

            MimeMessage writingMessage = null;

            // The manager receives the original MimeMessage and the user's mailbox as sender.
            writingMessage = this.CurrentIControlHelper.EmailsManager.PrepareEmailToForward(originalMessage: this.SelectedMailMessage.MimeMessage, from: userMailBox);
            if (writingMessage == null)
            {
                return;
            }
            // As in a reply, the old draft is cleared before the forward is loaded.
            this.CurrentIControlHelper.ResetWritingMail();
            this.CurrentIControlHelper.WritingMessage = writingMessage;
            this.CurrentIControlHelper.WritingMailSubjectText = writingMessage.Subject;

            if (writingMessage.Attachments != null)
            {
                // The draft's attachments are copied into a new list, which the helper holds as
                // the draft's attachment list.
                this.CurrentIControlHelper.WritingMailAttachments = new List<MimeEntity>(writingMessage.Attachments);
            }

        }

        /// <summary>
        /// Toggles the subject area; the argument is ignored.
        /// </summary>
        public void ExpandCollapseMessageSubject(string message)
        {
            this.IsSubjectExpanded = !this.IsSubjectExpanded;
        }

        public void ShowHideRecipientsArea(string message)
        {
            this.IsRecipientsAreaVisible = !this.IsRecipientsAreaVisible;
        }

        public void ExpandCollapseMessageBody(string message)
        {
            this.IsMessageBodyExpanded = !this.IsMessageBodyExpanded;
        }

        /// <summary>
        /// Undoes both kinds of subscription made in Init before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            this.UnsubscribeFromMessaging();
            this.CurrentIControlHelper.SelectedMessageChanged -= this.CurrentIControlHelper_SelectedMessageChanged;
            base.Dispose();
        }
    }
}
