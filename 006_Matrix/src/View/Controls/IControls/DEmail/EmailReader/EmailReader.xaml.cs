/*
 * Displays one email in Xamarin.Forms: a CC line, a row of attachment tiles and a loading overlay
 * shown while a message is being deleted. The constructor calls InitAsync, which hooks
 * ContentGrid's BindingContextChanged. Whenever that grid's context becomes a MimeMessage,
 * DisplayAttachments rebuilds the attachment tiles into AttachmentsGrid, which is reused across
 * messages. OnBindingContextChanged attaches the deletion handlers to the view model's
 * CurrentIControlHelper. Dispose detaches those handlers and the grid handler, then disposes the
 * view model.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

#pragma warning disable CS4014
#pragma warning disable CS1591

namespace Matrix.View.Controls.IControls.DEmail.EmailReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT",
        "Visualizza un'area di lettura email")]
    [Description("us-US",
        "Shows a email reader area")]
    [EditorIControl(null,
                   typeof(EmailReaderConfiguration),
                   typeof(EmailReaderViewModel),
                   2)]
    public partial class EmailReader : ContentView, IControl, IDisposable, IPlayerIControl
    {
        /// <summary>
        /// The property-changed callback copies each new value into MessageBodyContentView.Content;
        /// a value that is not a View leaves that slot empty.
        /// </summary>
        public static readonly BindableProperty EmailBodyViewProperty =
            BindableProperty.Create(
                nameof(EmailBodyView),
                typeof(Xamarin.Forms.View),
                typeof(CustomListView),
                null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((EmailReader)bindable).MessageBodyContentView.Content = newValue as Xamarin.Forms.View;
                });

        public Xamarin.Forms.View EmailBodyView
        {
            get => (Xamarin.Forms.View)GetValue(EmailBodyViewProperty);
            set => SetValue(EmailBodyViewProperty, value);
        }

        Grid _attachmentsGrid;
        /// <summary>
        /// Created lazily by DisplayAttachments on the first previewed attachment, then cleared and
        /// reused for later messages; the setter raises a change only when the reference differs.
        /// </summary>
        public Grid AttachmentsGrid
        {
            get => _attachmentsGrid;
            set
            {
                if (value == _attachmentsGrid)
                    return;

                _attachmentsGrid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Non-null only between a MessageDeleting and the following MessageDeleted, while the
        /// overlay sits in MainGrid.
        /// </summary>
        LoadingView _loadingView
        {
            get;
            set;
        }

        public string Binder
        {
            set;
            get;
        }
        public string Binder1
        {
            set;
            get;
        }
        public string Binder2
        {
            set;
            get;
        }
        public string Binder3
        {
            set;
            get;
        }
        public string Binder4
        {
            set;
            get;
        }

        public object Value
        {
            set;
            get;
        }

        public object ControlImage
        {
            set;
            get;
        }

        public object Context
        {
            set;
            get;
        }

        int _scrollY
        {
            get;
            set;
        }

        object IPlayerIControl.BindingContext
        {
            get => base.BindingContext;
            set => base.BindingContext = value;
        }

        public EmailReader()
        {
            InitializeComponent();

            // InitAsync contains no await, so the subscription it makes is in place before the
            // constructor returns.
            InitAsync();//We don't want to await it
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as EmailReaderViewModel;
            if (viewModel != null)
            {
                var emailsHelper = viewModel.CurrentIControlHelper;
                if (emailsHelper != null)
                {
                    // Removing before adding keeps exactly one subscription per handler when the
                    // context is set again with the same helper; removing a handler that was never
                    // added has no effect.
                    emailsHelper.MessageDeleting -= EMailsHelper_MessageDeleting;
                    emailsHelper.MessageDeleted -= EMailsHelper_MessageDeleted;
                    emailsHelper.MessageDeleting += EMailsHelper_MessageDeleting;
                    emailsHelper.MessageDeleted += EMailsHelper_MessageDeleted;
                }
            }
        }

        /// <summary>
        /// Expects a preceding MessageDeleting, so that _loadingView refers to the overlay added to
        /// MainGrid; the overlay is removed, disposed and cleared.
        /// </summary>
        void EMailsHelper_MessageDeleted(object sender, BoolEventArgs e)
        {
            MainGrid.Children.Remove(_loadingView);
            _loadingView.Dispose();
            _loadingView = null;
        }

        void EMailsHelper_MessageDeleting(object sender, ItemEventArgs e)
        {
            // The overlay is added as a child of MainGrid, where it covers the reader until
            // MessageDeleted removes it.
            _loadingView = new LoadingView();
            MainGrid.Children.Add(_loadingView);
        }

        void MainGrid_BindingContextChanged(object sender, EventArgs e)
        {
            if (sender is Grid viewGrid)
            {
                // Only a MimeMessage context triggers a rebuild; any other context leaves the
                // current attachment row as it is.
                if (viewGrid.BindingContext is MimeMessage item)
                    DisplayAttachments(item.Attachments);
            }
        }

        internal void DisplayAttachments(IEnumerable<MimeEntity> emailAttachments)
        {
            // For a null or empty list the row is taken off ContentGrid, but the grid object is
            // kept for reuse.
            if (emailAttachments == null || (emailAttachments != null && emailAttachments.Count() < 1))
            {
                if(AttachmentsGrid != null)
                    ContentGrid.Children.Remove(AttachmentsGrid);

                return;
            }

            // The old row is detached and emptied first, so no tiles or columns from the previous
            // message remain.
            if (AttachmentsGrid != null)
            {
                ContentGrid.Children.Remove(AttachmentsGrid);
                AttachmentsGrid.Children.Clear();
                AttachmentsGrid.ColumnDefinitions.Clear();
            }

            // Each attachment gets the column matching its position. With three attachments, three
            // Auto columns are added and the tiles go in columns 0, 1 and 2 of row 0.
            for (int i = 0; i < emailAttachments.Count(); i++)
            {
                var attachment = emailAttachments.ToList()[i];
                var previewAttachment = CreateAttachmentPreview(attachment);
                if(previewAttachment != null)
                {
                    AttachmentsGrid = AttachmentsGrid ?? new Grid { ColumnSpacing = 8 };
                    AttachmentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    AttachmentsGrid.Children.Add(previewAttachment, i, 0);            
                }
            }

            // The row goes into the last row of ContentGrid, at column 0, spanning every column,
            // or a single column when ContentGrid defines none. CreateAttachmentPreview always
            // returns a tile, so AttachmentsGrid exists here once any attachment was present.
            ContentGrid.Children.Add(AttachmentsGrid, 0, ContentGrid.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(AttachmentsGrid, ContentGrid.ColumnDefinitions.Count == 0 ? 1 : ContentGrid.ColumnDefinitions.Count);
        }

        /// <summary>
        /// Builds a tile with the media type on top and the file name below, truncated in the
        /// middle, inside a black-bordered frame. The background colour is chosen from the
        /// top-level media type.
        /// </summary>
        Xamarin.Forms.View CreateAttachmentPreview(MimeEntity attachment)
        {
            Grid previewGrid = new Grid();

            previewGrid.Padding = new Thickness(4);

            previewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            previewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // FileName is not declared on MimeEntity; other entities fall back to the content
            // disposition's file name.
            Label fileNameLabel = new Label()
            {
                Text                    = (attachment as MimePart)?.FileName ?? attachment.ContentDisposition?.FileName,
                LineBreakMode           = LineBreakMode.MiddleTruncation,
                VerticalTextAlignment   = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            Label mediaTypeLabel = new Label()
            {
                VerticalTextAlignment   = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            mediaTypeLabel.Text = attachment.ContentType.MediaType;

            // This default stays for any media type without a case below, such as "multipart".
            previewGrid.BackgroundColor = Color.Cyan;

            switch (attachment.ContentType.MediaType)
            {
                case "image":
                    previewGrid.BackgroundColor = Color.Cyan;
                    break;
                case "audio":
                    previewGrid.BackgroundColor = Color.Orange;
                    break;
                case "video":
                    previewGrid.BackgroundColor = Color.LightGreen;
                    break;
                case "txt":
                    previewGrid.BackgroundColor = Color.LightGray;
                    break;
                case "application":
                    // Within "application", only the "pdf" subtype is red. For example,
                    // "application/zip" falls to gray.
                    if(attachment.ContentType.MediaSubtype == "pdf")
                        previewGrid.BackgroundColor = Color.Red;
                    else
                        previewGrid.BackgroundColor = Color.Gray;
                    break;
            }

            previewGrid.Children.Add(mediaTypeLabel, 0, 0);
            previewGrid.Children.Add(fileNameLabel, 0, 1);

            Frame bkg = new Frame() { Content = previewGrid };
            bkg.Padding = 0;
            bkg.CornerRadius = 2.0f;
            bkg.BorderColor = Color.Black;

            return bkg;
        }

        public void DisplayEmail(Shared.Utility.EmailHelper.MailMessage mailMessage, EmailReaderViewModel viewModel)
        {
            // Returns early for a null message or one already shown by the passed view model. The
            // parameter is used only for this check; the new message is stored on the view model
            // found in BindingContext.
            if (mailMessage == null || mailMessage == viewModel.DisplayedMailMessage)
                return;

            DisplayMailCC(mailMessage.MimeMessage.Cc);

            var viewModel1 = BindingContext as EmailReaderViewModel;
            if (viewModel1 != null)
                viewModel1.DisplayedMailMessage = mailMessage;
        }

        internal void DisplayMailCC(IEnumerable<object> addressList)
        {
            // A null or empty list hides the CC label instead of showing an empty prefix.
            if (addressList == null || (addressList != null && addressList.Count() < 1))
            {
                CcInfoLabel.IsVisible = false;
                return;
            }

            // Each InternetAddress is appended as a space, its string form and a comma. Two
            // addresses give "Cc: <first>, <second>,", trailing comma included; items of other
            // types are skipped.
            string to = "Cc:";
            foreach (var item in addressList)
            {
                if (item is MimeKit.InternetAddress address)
                    to += $" {address},";
            }

            CcInfoLabel.Text = to;
            CcInfoLabel.IsVisible = true;
        }

        public void Dispose()
        {
            // Removes any "SetFocus" subscription registered for this instance with a PluginBase
            // sender and a string argument.
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "SetFocus");
            // Undoes the subscription made in InitAsync, so the grid no longer calls back into a
            // disposed control.
            ContentGrid.BindingContextChanged -= MainGrid_BindingContextChanged;

            var viewModel = BindingContext as EmailReaderViewModel;
            if (viewModel != null)
            {
                var emailsHelper = viewModel.CurrentIControlHelper;
                if (emailsHelper != null)
                {
                    emailsHelper.MessageDeleting -= EMailsHelper_MessageDeleting;
                    emailsHelper.MessageDeleted -= EMailsHelper_MessageDeleted;
                }

                // The control disposes its view model, so that view model should not be shared
                // with a control that outlives this one.
                viewModel.Dispose();
                viewModel = null;
            }
        }

        /// <summary>
        /// Explicit IControl.Focus is intentionally empty; focusing the control has no effect.
        /// </summary>
        void IControl.Focus()
        {

        }

        /// <summary>
        /// Runs synchronously despite the async signature; Dispose removes this subscription.
        /// </summary>
        public async Task InitAsync()
        {
            ContentGrid.BindingContextChanged += MainGrid_BindingContextChanged;
        }
    }
}
