/*
 * Composes an email in the UI: it shows the recipient lists, subject and body editors, and a row
 * of coloured attachment tiles. The constructor calls InitAsync, which hooks the editors' unfocus
 * events and subscribes to MessagingCenter, so later "SetFocus" and "ExpandCollapseMessageBody"
 * messages reach SetFocus and ExpandCollapseMessageBody. SetFocus reads the bound
 * EmailWriterViewModel to choose which editor gets focus, and leaving an editor calls it again.
 * Recipient labels are kept as text, with entries appended and removed in one fixed format.
 * Dispose strips bindings, styles, triggers, subscriptions and handlers, then disposes the view
 * model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Plugins;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.ComboBox;
using MimeKit;
using Matrix.Shared.Utility;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.DEmail.EmailWriter
{
    using Editor = Xamarin.Forms.Editor;
    [Description("it-IT", "Visualizza un'area di scrittura email")]
    [Description("us-US", "Shows a email writer area")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailWriter : ContentView, IControl, IDisposable, IPlayerIControl
    {
        /// <summary>
        /// Backing field for AttachmentsGrid; it stays null until DisplayAttachments first builds a
        /// preview.
        /// </summary>
        Grid _attachmentsGrid;

        #region Public base, binding and state properties
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }
        #endregion

        #region Public specific properties
        public Grid AttachmentsGrid
        {
            get
            {
                return _attachmentsGrid;
            }
            set
            {
                // Assigning the same grid again raises no property-change notification.
                if (value == _attachmentsGrid)
                    return;

                _attachmentsGrid = value;
                OnPropertyChanged();
            }
        }

        public IList Attachments
        {
            get => (IList)GetValue(AttachmentsProperty);
            // Assigning null through this property stores a new empty list, so readers of this
            // property after such an assignment get an empty list rather than null.
            set
            {
                if (value == null)
                {
                    SetValue(AttachmentsProperty, new List<object>());
                    return;
                }

                SetValue(AttachmentsProperty, value);
            }
        }
        #endregion

        #region Constructors
        public EmailWriter()
        {
            // InitializeComponent must run first, because InitAsync hooks events on the editors
            // that the XAML creates.
            InitializeComponent();
            // The returned task is discarded; InitAsync has no await, so it runs to completion
            // inside this call.
            _ = InitAsync();
        }
        #endregion

        #region Methods

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        void EmailWriter_BindingContextChanged(object sender, EventArgs e)
        {
            SetFocus();
        }

        internal void SubscribeToMessaging()
        {
            // "SetFocus" is accepted from two sender types, PluginBase and EmailsHelper, and both
            // route to the same SetFocus method.
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", (s) => { SetFocus(); });
            MessagingCenter.Subscribe<EmailsHelper>(this, "SetFocus", (s) => { SetFocus(); });
            // The string argument of this message is ignored; any such message toggles the body
            // editor.
            MessagingCenter.Subscribe<PluginBase, string>(this, "ExpandCollapseMessageBody", (s, m) => { ExpandCollapseMessageBody(); });
        }

        /// <summary>
        /// Each unsubscribe mirrors one subscription above, using the same sender type and message
        /// name.
        /// </summary>
        internal void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
            MessagingCenter.Unsubscribe<EmailsHelper>(this, "SetFocus");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ExpandCollapseMessageBody");
        }

        /// <summary>
        /// Entry_Unfocused calls SetFocus, so leaving either editor re-applies the focus chosen by
        /// the view model.
        /// </summary>
        void HookEvents()
        {
            BindingContextChanged += EmailWriter_BindingContextChanged;
            MailSubjectEditor.Unfocused += Entry_Unfocused;
            MailMessageEditor.Unfocused += Entry_Unfocused;
        }

        void UnhookEvents()
        {
            BindingContextChanged -= EmailWriter_BindingContextChanged;
            MailSubjectEditor.Unfocused -= Entry_Unfocused;
            MailMessageEditor.Unfocused -= Entry_Unfocused;
        }

        /// <summary>
        /// An empty or null list only takes the existing preview grid out of MainGrid. Otherwise
        /// the grid is emptied and rebuilt, so repeated calls never stack old tiles.
        /// </summary>
        internal void DisplayAttachments(IEnumerable<MimeEntity> emailAttachments)
        {
            if (emailAttachments == null || (emailAttachments != null && emailAttachments.Count() < 1))
            {
                if (AttachmentsGrid != null)
                    MainGrid.Children.Remove(AttachmentsGrid);

                return;
            }

            if (AttachmentsGrid != null)
            {
                MainGrid.Children.Remove(AttachmentsGrid);
                AttachmentsGrid.Children.Clear();
                AttachmentsGrid.ColumnDefinitions.Clear();
            }

            // Attachment i goes in column i of a single row, so three attachments give three
            // auto-width columns, numbered 0 to 2.
            for (int i = 0; i < emailAttachments.Count(); i++)
            {
                var attachment = emailAttachments.ToList()[i];
                var attachmentPreview = CreateAttachmentPreview(attachment);

                if (attachmentPreview != null)
                {
                    // The preview grid is created only when the first preview is made, and reused
                    // afterwards, emptied above on each call.
                    AttachmentsGrid = AttachmentsGrid != null ? AttachmentsGrid : new Grid() { ColumnSpacing = 8 };
                    AttachmentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    AttachmentsGrid.Children.Add(attachmentPreview, i, 0);
                }
            }

            // The tiles sit in the last row of MainGrid and span every column, or one column when
            // MainGrid defines none.
            MainGrid.Children.Add(AttachmentsGrid, 0, MainGrid.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(AttachmentsGrid, MainGrid.ColumnDefinitions.Count == 0 ? 1 : MainGrid.ColumnDefinitions.Count);
        }

        /// <summary>
        /// Builds one tile: the media type on the first row, the file name on the second with
        /// middle truncation, and a background chosen by the top-level media type.
        /// </summary>
        Xamarin.Forms.View CreateAttachmentPreview(MimeEntity attachment)
        {
            var layout = new Grid() { Padding = new Thickness(4) };
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The file name comes from the part when the entity is a MimePart, otherwise from the
            // content disposition or content type, and may be null.
            var attachmentObj = attachment as MimePart;
            Label titleLbl = new Label { Text = (attachmentObj?.FileName ?? attachment.ContentDisposition?.FileName ?? attachment.ContentType?.Name), LineBreakMode = LineBreakMode.MiddleTruncation, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
            Label mediaTypeLbl = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
            mediaTypeLbl.Text = attachment.ContentType.MediaType;
            // Cyan is also the fallback, so media types the switch below does not match keep this
            // colour.
            layout.BackgroundColor = Color.Cyan;

            switch (attachment.ContentType.MediaType)
            {
                case "image":
                    layout.BackgroundColor = Color.Cyan;
                    break;

                case "audio":
                    layout.BackgroundColor = Color.Orange;
                    break;

                case "video":
                    layout.BackgroundColor = Color.LightGreen;
                    break;

                case "txt":
                    layout.BackgroundColor = Color.LightGray;
                    break;

                case "application":
                    // Only application/pdf is red; any other application subtype is grey.
                    if (attachment.ContentType.MediaSubtype == "pdf")
                        layout.BackgroundColor = Color.Red;
                    else
                        layout.BackgroundColor = Color.Gray;
                    break;
            }

            layout.Children.Add(mediaTypeLbl, 0, 0);
            layout.Children.Add(titleLbl, 0, 1);

            // CreateAttachmentPreview always returns a Frame here, never null.
            return new Frame() { Content = layout, Padding = 0, CornerRadius = 2, BorderColor = Color.Black };
        }

        /// <summary>
        /// Without an EmailWriterViewModel as binding context this does nothing. The highlighted
        /// editor gets a fixed colour, and the other editor is reset to the view model's current
        /// background colour.
        /// </summary>
        public void SetFocus()
        {
            if (!(BindingContext is EmailWriterViewModel currentBindingContext))
                return;

            switch (currentBindingContext.CurrentIControlHelper.SelectedEmailAreaToFocus)
            {
                case EmailAreaToFocus.None:
                    // Unfocusing raises Unfocused, whose handler calls SetFocus again. Unhooking
                    // the handlers first keeps this step from re-entering itself, and they are
                    // hooked back afterwards.
                    UnhookEvents();
                    MailSubjectEditor.Unfocus();
                    MailMessageEditor.Unfocus();
                    HookEvents();
                    break;
                case EmailAreaToFocus.Subject:
                    MailSubjectEditor.BackgroundColor = Color.FromHex("FFE2EDF8");
                    MailSubjectEditor.Focus();
                    MailMessageEditor.BackgroundColor = Color.FromHex(currentBindingContext.CurrentValue.BackgroundColor);
                    break;
                case EmailAreaToFocus.Body:
                    MailMessageEditor.BackgroundColor = Color.FromHex("FFE2EDF8");
                    MailMessageEditor.Focus();
                    MailSubjectEditor.BackgroundColor = Color.FromHex(currentBindingContext.CurrentValue.BackgroundColor);
                    break;
                default:
                    break;
            }
        }

        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            SetFocus();
        }

        public void ExpandCollapseMessageBody()
        {
            // This holds the editor's row, not its span. With four rows, an editor in row 3 moves
            // to row 0 and spans all four rows. An editor in row 0 returns to row 3 with a span of
            // 1.
            var currentRowSpan = Grid.GetRow(MailMessageEditor);

            if (currentRowSpan > 0)
            {
                Grid.SetRow(MailMessageEditor, 0);
                Grid.SetRowSpan(MailMessageEditor, MainGrid.RowDefinitions.Count);
            }
            else if (currentRowSpan == 0)
            {
                Grid.SetRow(MailMessageEditor, MainGrid.RowDefinitions.Count - 1);
                Grid.SetRowSpan(MailMessageEditor, 1);
            }
        }

        void AddRecipient(Label displaingLabel, object mailAccountInfo)
        {
            KeyValuePair<string, string> mailInfo;
            if (mailAccountInfo is KeyValuePair<string, string>)
                mailInfo = (KeyValuePair<string, string>)mailAccountInfo;
            else
                return;

            var mail = mailInfo.Key;
            var name = mailInfo.Value;
            displaingLabel.Text += $" {name} <{mail}>;";
        }

        /// <summary>
        /// Null or empty dictionaries add nothing; each other entry goes through AddRecipient in
        /// the dictionary's enumeration order.
        /// </summary>
        void AddRecipients(Label displaingLabel, Dictionary<string, string> mailAccountInfos)
        {
            if (mailAccountInfos == null)
                return;

            if (mailAccountInfos?.Count < 1)
                return;

            foreach (var account in mailAccountInfos)
            {
                var accountInfo = new KeyValuePair<string, string>(account.Key, account.Value);
                AddRecipient(displaingLabel, accountInfo);
            }
        }

        /// <summary>
        /// The item passed in the view model's event must be a string pair for anything to be
        /// shown.
        /// </summary>
        void EmailWriterVM_MailTargetAdded(object sender, ItemEventArgs e)
        {
            AddRecipient(MailTargetInfoLabel, e.Item);
        }

        void EmailWriterVM_MailCcAdded(object sender, ItemEventArgs e)
        {
            AddRecipient(MailCcInfoLabel, e.Item);
        }

        void EmailWriterVM_MailBccAdded(object sender, ItemEventArgs e)
        {
            AddRecipient(MailBccInfoLabel, e.Item);
        }

        /// <summary>
        /// The built text must match what AddRecipient appended exactly, including the leading
        /// space and trailing semicolon, or nothing is removed. Replace removes every matching
        /// occurrence.
        /// </summary>
        void EmailWriterVM_MailTargetRemoved(object sender, ItemEventArgs e)
        {
            KeyValuePair<string, string> mailInfo;
            if (e.Item is KeyValuePair<string, string>)
                mailInfo = (KeyValuePair<string, string>)e.Item;
            else
                return;

            var mail = mailInfo.Key;
            var name = mailInfo.Value;

            var itemToRemove = $" {name} <{mail}>;";
            MailTargetInfoLabel.Text = MailTargetInfoLabel.Text.Replace(itemToRemove, "");
        }

        /// <summary>
        /// Same removal as for targets, applied to the Cc label.
        /// </summary>
        void EmailWriterVM_MailCcRemoved(object sender, ItemEventArgs e)
        {
            KeyValuePair<string, string> mailInfo;
            if (e.Item is KeyValuePair<string, string>)
                mailInfo = (KeyValuePair<string, string>)e.Item;
            else
                return;

            var mail = mailInfo.Key;
            var name = mailInfo.Value;

            var itemToRemove = $" {name} <{mail}>;";
            MailCcInfoLabel.Text = MailCcInfoLabel.Text.Replace(itemToRemove, "");
        }

        /// <summary>
        /// Same removal as for targets, applied to the Bcc label.
        /// </summary>
        void EmailWriterVM_MailBccRemoved(object sender, ItemEventArgs e)
        {
            KeyValuePair<string, string> mailInfo;
            if (e.Item is KeyValuePair<string, string>)
                mailInfo = (KeyValuePair<string, string>)e.Item;
            else
                return;

            var mail = mailInfo.Key;
            var name = mailInfo.Value;

            var itemToRemove = $" {name} <{mail}>;";
            MailBccInfoLabel.Text = MailBccInfoLabel.Text.Replace(itemToRemove, "");
        }

        /// <summary>
        /// Bindings, styles and triggers on each named element are cleared before the messaging
        /// subscriptions and event handlers are detached.
        /// </summary>
        public void Dispose()
        {
            RemoveBinding(AttachmentsProperty);
            this.Resources.Clear();

            SenderMailAddressLabel.Style = null;
            SenderMailAddressLabel.RemoveBinding(IsVisibleProperty);
            SenderMailAddressSpan.RemoveBinding(Span.TextProperty);

            MailTargetsTitleLabel.Style = null;
            MailTargetInfoLabel.Style = null;
            MailTargetInfoLabel.RemoveBinding(Label.TextProperty);
            MailTargetInfoLabel.Triggers.Clear();
            MailCcInfoGrid.Triggers.Clear();

            MailCcTitleLabel.Style = null;
            MailCcTitleLabel.RemoveBinding(IsVisibleProperty);
            MailCcInfoLabel.Style = null;
            MailCcInfoLabel.RemoveBinding(Label.TextProperty);
            MailCcInfoLabel.Triggers.Clear();
            MailBccInfoGrid.Triggers.Clear();

            MailBccTitleLabel.Style = null;
            MailBccTitleLabel.RemoveBinding(IsVisibleProperty);
            MailBccInfoLabel.Style = null;
            MailBccInfoLabel.RemoveBinding(Label.TextProperty);
            MailBccInfoLabel.Triggers.Clear();

            MailSubjectFrame.Triggers.Clear();
            MailSubjectEditor.Style = null;
            MailSubjectEditor.RemoveBinding(Editor.TextProperty);
            MailSubjectEditor.Triggers.Clear();

            MailMessageFrame.Triggers.Clear();
            MailMessageEditor.Style = null;
            MailMessageEditor.RemoveBinding(Editor.TextProperty);

            UnsubscribeFromMessaging();
            UnhookEvents();

            // The view model is disposed only when it is the EmailWriterViewModel type; any other
            // binding context is left as it is.
            if (BindingContext is EmailWriterViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        void IControl.Focus() { }
        #endregion

        /// <summary>
        /// Marked async but contains no await, so both steps finish before the caller continues.
        /// </summary>
        public async Task InitAsync()
        {
            HookEvents();
            SubscribeToMessaging();
        }
    }
}
