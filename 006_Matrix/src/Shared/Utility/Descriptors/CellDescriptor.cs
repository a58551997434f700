/*
 * Ties one Cell model to a view model that previews one of its contents. The constructor shows the
 * cell's first content, and each change of DisplayedContent re-subscribes to "ContentValueChanged"
 * messages and rebuilds the view model. getInstances builds that view model by matching the
 * content's ContentType string to a concrete class and setting its Current. Changes on the view
 * model's CurrentValue are forwarded as DisplayedContentPropertyChanged, and the cell is pushed
 * into the view model's CurrentParent whenever either side changes. Dispose removes the
 * subscriptions, disposes the view model, clears the handlers and drops the cell.
 */
using System;
using Matrix.Shared.Models;
using Xamarin.Forms;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Matrix.View.Controls.IControls.DEmail.EmailPreview;
using Matrix.View.Controls.IControls.DEmail.EmailReader;
using Matrix.View.Controls.IControls.DEmail.EmailWriter;
using Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager;
using Matrix.View.Controls.IControls.DPdfReader.PdfReader;
using Matrix.View.Controls.IControls.DPdfReader.PdfPreview;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DDocs.TextDocumentPreview;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.DPrediction.PhrasePreview;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.PredictionCell;
using Matrix.View.Controls.IControls.DCamera;
using Matrix.View.Controls.IControls.PhotoSlide;
using Matrix.View.Controls.IControls.Photos.Photo;
using Matrix.View.Controls.IControls.DClock;
using Matrix.View.Controls.IControls.DDate;
using Matrix.View.Controls.IControls.DMonitor;
using Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer;
using Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer;
using Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer;
using Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad;
using Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo;
using Matrix.View.Controls.IControls.Phone.Calls.CallContactHint;
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview;
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Internet;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;
using Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Documents;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Text;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Camera;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images;
using Matrix.Shared.ViewModels.EditorIControlPreviews.TimeAndDate;
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.Utility.Descriptors
{
    /// <summary>
    /// Holds two state slots, the cell and the displayed content, and derives the third, the view
    /// model, from them; views listen through PropertyChanged and the two public delegate fields.
    /// </summary>
    public class CellDescriptor : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised by the current view model's CurrentValue; the property name in e is dropped and
        /// listeners only get EventArgs.Empty, so they must re-read whatever they need.
        /// </summary>
        private void CurrentValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DisplayedContentPropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        private Cell associatedCell;
        /// <summary>
        /// Set only by the constructor and by Dispose, which passes null.
        /// </summary>
        public Cell AssociatedCell
        {
            get => associatedCell;
            private set
            {
                // Assigning the same cell again is a no-op, so CurrentParent is not touched.
                if (associatedCell == value)
                {
                    return;
                }

                associatedCell = value;
                // Keeps the view model's CurrentParent in step with the new cell; with no view
                // model yet, or with a null cell, the call returns at once.
                refreshDisplayedIControlViewModelContentParent();
            }
        }
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also assign or clear
        /// it; Dispose sets it to null.
        /// </summary>
        public EventHandler DisplayedContentPropertyChanged;
        private Content displayedContent;
        public Content DisplayedContent
        {
            get => displayedContent;
            private set
            {
                var oldValue = displayedContent;
                // Re-setting the same content does nothing, so it neither re-subscribes nor
                // rebuilds the view model.
                if (value == oldValue) return;
                displayedContent = value;
                onCurrentContentChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Typed dynamic because the view models share no declared base here; members such as
        /// CurrentValue, Current, CurrentParent and ResetCurrentConfiguration are resolved at run
        /// time.
        /// </summary>
        private dynamic displayedIControlViewModel;
        public dynamic DisplayedIControlViewModel
        {
            get => displayedIControlViewModel;
            set
            {
                dynamic oldValue = displayedIControlViewModel;
                // Returns only when the new value matches the old one in type and by ==; two nulls
                // also return here, since both type checks give null.
                if (value?.GetType() == displayedIControlViewModel?.GetType() && value == displayedIControlViewModel) return;
                displayedIControlViewModel = value;
                // Notification goes out before the CurrentValue handlers are swapped, so listeners
                // already see the new view model.
                OnPropertyChanged(nameof(DisplayedIControlViewModel));
                // The outgoing view model must expose CurrentValue as a ConfigBase so that its
                // handler can be detached.
                if (oldValue != null)
                {
                    (oldValue.CurrentValue as ConfigBase).PropertyChanged -= CurrentValuePropertyChanged;
                }
                // Assigning null only detaches the old handler; nothing is attached and
                // CurrentParent is left alone.
                if (value != null)
                {
                    (value.CurrentValue as ConfigBase).PropertyChanged += CurrentValuePropertyChanged;
                    // A new view model has no parent yet, so the current cell is pushed into it
                    // here.
                    refreshDisplayedIControlViewModelContentParent();
                }
            }
        }

        /// <summary>
        /// With a null cell nothing is set and the descriptor stays empty; a cell with no contents
        /// gets a cell but no view model.
        /// </summary>
        public CellDescriptor(Cell associatedCell)
        {
            if (associatedCell != null)
            {
                // Set before the content, so the parent refresh here finds no view model; the
                // parent is pushed later by the view model setter.
                AssociatedCell = associatedCell;
                if (associatedCell.Contents != null && associatedCell.Contents.Count > 0)
                {
                    // Only the first content is shown at start; others appear only through
                    // SetDisplayedContent.
                    Content content = associatedCell.Contents?[0];
                    SetDisplayedContent(content);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The only caller shown is the DisplayedIControlViewModel setter, so that is the one
        /// property listeners are told about.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void onCurrentContentChanged(Content oldValue, Content newValue)
        {
            // Removing first keeps one handler per descriptor; without it, each content change
            // would add another handler and every message would be forwarded again for each one.
            MessagingCenter.Unsubscribe<Content, PropertyValueChangedEventArgs>(this, "ContentValueChanged");
            // The source filter is null, so messages from any Content sender are forwarded, not
            // only those from DisplayedContent.
            MessagingCenter.Subscribe<Content, PropertyValueChangedEventArgs>(this, "ContentValueChanged",
            (Content sender, PropertyValueChangedEventArgs args) =>
            {
                ContentPropertyChanged?.Invoke(this, args);
            }, null);

            // The setter has already ruled out equal values, so in effect this only skips null;
            // setting null content leaves the last view model in place.
            if (newValue != null && newValue != oldValue)
            {
                RefreshDisplayedContent();
            }
        }

        /// <summary>
        /// Carries the message arguments unchanged; also a public field, cleared in Dispose.
        /// </summary>
        public EventHandler<PropertyValueChangedEventArgs> ContentPropertyChanged;

        /// <summary>
        /// Public entry to the private DisplayedContent setter, with the same no-op on equal
        /// content.
        /// </summary>
        public void SetDisplayedContent(Content content)
        {
            DisplayedContent = content;
        }

        /// <summary>
        /// Rebuilds from the content even if it has not changed: getInstances creates a fresh view
        /// model, so the view model is replaced.
        /// </summary>
        public void RefreshDisplayedContent()
        {
            setCurrentIControlViewModel(DisplayedContent);
        }

        private void refreshDisplayedIControlViewModelContentParent()
        {
            // Needs both a cell and a view model, so it does nothing before the first view model
            // exists or after Dispose clears the cell.
            if (AssociatedCell == null || DisplayedIControlViewModel == null) return;
            dynamic iControlViewModel = DisplayedIControlViewModel;
            // Assigns only when the parent differs, so an equal parent does not trigger the view
            // model's setter.
            if (iControlViewModel.CurrentParent != AssociatedCell)
                iControlViewModel.CurrentParent = AssociatedCell;
        }

        private void setCurrentIControlViewModel(Content content)
        {
            // A null content leaves the current view model unchanged.
            if (content != null)
            {
                dynamic instance = getInstances(content);
                // Since getInstances always builds a new object, the reset runs whenever a view
                // model is already shown; the first view model built is not reset.
                if (instance != null && DisplayedIControlViewModel != null && instance != DisplayedIControlViewModel)
                    instance.ResetCurrentConfiguration();
                // An unknown ContentType gives null here, which clears the shown view model and
                // detaches its CurrentValue handler.
                DisplayedIControlViewModel = instance;
            }
        }

        /// <summary>
        /// Matches ContentType exactly and case-sensitively against full type names, e.g.
        /// "Matrix.View.Controls.IControls.DClock.DClock" yields a new ClockEditorPreviewViewModel;
        /// any string with no case returns null.
        /// </summary>
        private dynamic getInstances(Content content)
        {
            if (content == null) return null;

            string controlType = content.ContentType;
            dynamic instance = null;

            switch (controlType)
            {
                // Each case creates a new instance on every call; nothing is cached between
                // contents or calls.
                case "Matrix.View.Controls.IControls.TextImage.TextImage":
                    instance = new TextImageViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview":
                    instance = new ContactPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditor":
                    instance = new ContactEditorEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser":
                    instance = new DBrowserViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview":
                    instance = new FavoriteWebsitePreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview":
                    instance = new EmailPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader":
                    instance = new EmailReaderEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DEmail.EmailWriter.EmailWriter":
                    instance = new EmailWriterEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager.EmailRecipientsManager":
                    instance = new EmailRecipientsManagerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReader":
                    instance = new PdfReaderEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview":
                    instance = new PdfPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DDocs.DDocs":
                    instance = new DocumentEditorEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview":
                    instance = new TextDocumentPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview":
                    instance = new AudioPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer":
                    instance = new AudioPlayerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer":
                    instance = new VideoPlayerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview":
                    instance = new VideoPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview":
                    instance = new PicturePreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer.PictureViewer":
                    instance = new PictureViewerEditorPreviewViewModel();
                    break;
                // Class names do not always follow the control name: DPrediction maps to
                // TextAreaEditorPreviewViewModel, PhotoSlide to
                // ImageSlideshowEditorPreviewViewModel and Photo to
                // ImagePreviewEditorPreviewViewModel.
                case "Matrix.View.Controls.IControls.DPrediction.DPrediction":
                    instance = new TextAreaEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview":
                    instance = new PhrasePreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea":
                    instance = new DSymbolAreaEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.PredictionCell.PredictionCell":
                    instance = new PredictionCellEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DCamera.DCamera":
                    instance = new CameraEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.PhotoSlide.PhotoSlide":
                    instance = new ImageSlideshowEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Photos.Photo.Photo":
                    instance = new ImagePreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DClock.DClock":
                    instance = new ClockEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DDate.DDate":
                    instance = new DDateViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DMonitor.DMonitor":
                    instance = new DMonitorViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer.SystemVolumeViewer":
                    instance = new Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings.SystemVolumeViewerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer.SystemBrightnessViewer":
                    instance = new Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings.SystemBrightnessViewerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer.BatteryViewer":
                    instance = new Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings.BatteryViewerEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad.NumericKeypad":
                    instance = new NumericKeypadEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo.CurrentPhoneCallInfo":
                    instance = new CurrentPhoneCallInfoEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint":
                    instance = new CallContactHintEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview":
                    instance = new LoggedCallPreviewEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails.LoggedCallDetails":
                    instance = new LoggedCallDetailsEditorPreviewViewModel();
                    break;
                case "Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea":
                    instance = new BrowserSearchAreaEditorPreviewViewModel();
                    break;
            };

            // Bound at run time through dynamic, so every class above must have a Current property
            // that accepts a Content.
            if (instance != null)
                instance.Current = content;

            return instance;
        }

        /// <summary>
        /// Order matters: messages are unsubscribed first, then the CurrentValue handler is
        /// detached and the view model disposed, and only then are the delegates and the cell
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Content, PropertyValueChangedEventArgs>(this, "ContentValueChanged");
            if (DisplayedIControlViewModel != null)
            {
                ConfigBase currentValueOldValue = DisplayedIControlViewModel.CurrentValue as ConfigBase;
                // Detached here because the view model setter that would otherwise do it runs
                // later, on the main thread.
                if (currentValueOldValue != null) currentValueOldValue.PropertyChanged -= CurrentValuePropertyChanged;

                // Disposes only view models that implement IDisposable; others are just dropped.
                if (DisplayedIControlViewModel is IDisposable) (DisplayedIControlViewModel as IDisposable).Dispose();
                // The null assignment is queued on the main thread, so DisplayedIControlViewModel
                // can still hold the disposed view model when Dispose returns; when it runs, the
                // setter removes the already-removed handler again, which does nothing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayedIControlViewModel = null;
                });
            }

            // Clearing the handlers stops the descriptor from reaching listeners after disposal.
            PropertyChanged = null;
            DisplayedContentPropertyChanged = null;
            ContentPropertyChanged = null;

            // Goes through the setter, whose parent refresh returns at once because the cell is
            // now null.
            AssociatedCell = null;
        }
    }
}
