/*
 * Shows, inside a Grid, the view that matches the runtime type of whatever view model becomes its
 * binding context. When the context changes, displayIControlView asks getIControlView for a
 * freshly built view, and stops if none matches. Otherwise it stores on the view model the full
 * name of the editor type declared by the view's EditorIControl attribute. It then stretches both
 * the view and the Grid and makes the view the Grid's only child. The new child inherits the
 * Grid's binding context, so it binds to the same view model that selected it.
 */
using Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactEditorEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.DBrowserEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.FavoriteWebsitePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.BrowserSearchAreaEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailReaderEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailWriterEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailRecipientsManagerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfReaderEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Documents.DocumentEditorEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Documents.TextDocumentPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPlayerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPlayerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PicturePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PictureViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Text.PhrasePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Text.DSymbolAreaEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.CameraEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImageSlideshowEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImagePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.TimeAndDate.ClockEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemVolumeViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemBrightnessViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.BatteryViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.NumericKeypadEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CurrentPhoneCallInfoEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CallContactHintEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallDetailsEditorPreview;
using System.Linq;
using System.Reflection;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;
using Matrix.View.Controls.IControls.DMonitor;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Internet;
using Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Documents;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Text;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Camera;
using Matrix.Shared.ViewModels.EditorIControlPreviews.TimeAndDate;
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs;
using Xamarin.Forms;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.View.Controls.IControls.DDate;
using Matrix.View.Controls.EditorIControlPreviews;

namespace Matrix.View.Controls.IControls
{
    /// <summary>
    /// Grid that hosts at most one child view, which is swapped out whenever a matching view model
    /// is bound.
    /// </summary>
    public class IControlViewsManager : Grid
    {
        /// <summary>
        /// Nothing is set up here, so until a matching view model arrives the Grid keeps its
        /// default layout options and background and has no children.
        /// </summary>
        public IControlViewsManager()
        {
            
        }


        protected override void OnBindingContextChanged()
        {
            // The base call runs first so that BindingContextChanged is still raised for
            // subscribers before the child is replaced.
            base.OnBindingContextChanged();
            // A null context is ignored rather than clearing the Grid, so the last displayed view
            // stays on screen after the context is removed.
            if(BindingContext != null)
            {
                displayIControlView(BindingContext);
            }
        }


        /// <summary>
        /// Builds and installs the view for the given view model; it is called on each non-null
        /// binding context change, and each call creates a new view instance.
        /// </summary>
        private void displayIControlView(object IControlViewModel)
        {
            // Every call gets a brand-new view, so state held by a previously displayed view is
            // not carried over to the next one.
            Xamarin.Forms.View viewToDisplay = getIControlView(IControlViewModel);
            // An unknown view model type returns here before anything is touched, so the Grid's
            // children, layout options and background stay as they were.
            if (viewToDisplay == null) { return; }

            (IControlViewModel as IEditorViewProvider).EditorViewFilePath = (viewToDisplay.GetType()?.GetCustomAttribute<EditorIControl>()?.getEditorType())?.FullName;

            // The view is told to fill the whole Grid on both axes so it takes all the space the
            // parent layout gives the host.
            viewToDisplay.HorizontalOptions = LayoutOptions.FillAndExpand;
            viewToDisplay.VerticalOptions = LayoutOptions.FillAndExpand;

            // The Grid's own options are set on every display rather than once, so a host that has
            // never shown a view still uses its defaults.
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            // Both branches leave exactly one child: the first time the view is simply added, and
            // later the previous view is removed before the new one goes in.
            if (!Children.Any())
            {
                Children.Add(viewToDisplay);
            }else
            {
                // Clearing before adding keeps the old view from staying stacked under the new one
                // in the same Grid cell.
                Children.Clear();
                Children.Add(viewToDisplay);
            }
        }


        /// <summary>
        /// Maps a view model instance to a new view through a chain of type tests and returns null
        /// when none of them matches. Because the tests use "is", a view model that derives from a
        /// listed type also matches. Only the first matching branch in top-to-bottom order counts,
        /// so a derived view model type must be tested before its base type to get its own view.
        /// For example, a DDateViewModel yields a new DDate.DDate, and a TextImageViewModel yields
        /// a TextImage.TextImage.
        /// </summary>
        private Xamarin.Forms.View getIControlView(object IControlViewModel)
        {
            // Stays null unless one branch below assigns it, and that null is the signal
            // displayIControlView checks to skip displaying.
            Xamarin.Forms.View viewToBeReturned = null;

            // Most branches pair a view model with the view class of the same stem, but not all of
            // them. A DBrowserViewModel gets a DBrowserEditorPreview, and a DMonitorViewModel gets
            // a DMonitorEditor. When adding a type, append a branch here and import both
            // namespaces.
            if (IControlViewModel is TextImageViewModel) { viewToBeReturned = new TextImage.TextImage(); }
            else if (IControlViewModel is ContactPreviewEditorPreviewViewModel) { viewToBeReturned = new ContactPreviewEditorPreview(); }
            else if (IControlViewModel is ContactEditorEditorPreviewViewModel) { viewToBeReturned = new ContactEditorEditorPreview(); }
            else if (IControlViewModel is DBrowserViewModel) { viewToBeReturned = new DBrowserEditorPreview(); }
            else if (IControlViewModel is FavoriteWebsitePreviewEditorPreviewViewModel) { viewToBeReturned = new FavoriteWebsitePreviewEditorPreview(); }
            else if (IControlViewModel is EmailPreviewEditorPreviewViewModel) { viewToBeReturned = new EmailPreviewEditorPreview(); }
            else if (IControlViewModel is EmailReaderEditorPreviewViewModel) { viewToBeReturned = new EmailReaderEditorPreview(); }
            else if (IControlViewModel is EmailWriterEditorPreviewViewModel) { viewToBeReturned = new EmailWriterEditorPreview(); }
            else if (IControlViewModel is EmailRecipientsManagerEditorPreviewViewModel) { viewToBeReturned = new EmailRecipientsManagerEditorPreview(); }
            else if (IControlViewModel is PdfReaderEditorPreviewViewModel) { viewToBeReturned = new PdfReaderEditorPreview(); }
            else if (IControlViewModel is PdfPreviewEditorPreviewViewModel) { viewToBeReturned = new PdfPreviewEditorPreview(); }
            else if (IControlViewModel is DocumentEditorEditorPreviewViewModel) { viewToBeReturned = new DocumentEditorEditorPreview(); }
            else if (IControlViewModel is TextDocumentPreviewEditorPreviewViewModel) { viewToBeReturned = new TextDocumentPreviewEditorPreview(); }
            else if (IControlViewModel is AudioPreviewEditorPreviewViewModel) { viewToBeReturned = new AudioPreviewEditorPreview(); }
            else if (IControlViewModel is AudioPlayerEditorPreviewViewModel) { viewToBeReturned = new AudioPlayerEditorPreview(); }
            else if (IControlViewModel is VideoPlayerEditorPreviewViewModel) { viewToBeReturned = new VideoPlayerEditorPreview(); }
            else if (IControlViewModel is VideoPreviewEditorPreviewViewModel) { viewToBeReturned = new VideoPreviewEditorPreview(); }
            else if (IControlViewModel is PicturePreviewEditorPreviewViewModel) { viewToBeReturned = new PicturePreviewEditorPreview(); }
            else if (IControlViewModel is PictureViewerEditorPreviewViewModel) { viewToBeReturned = new PictureViewerEditorPreview(); }
            else if (IControlViewModel is TextAreaEditorPreviewViewModel) { viewToBeReturned = new TextAreaEditorPreview(); }
            else if (IControlViewModel is PhrasePreviewEditorPreviewViewModel) { viewToBeReturned = new PhrasePreviewEditorPreview(); }
            else if (IControlViewModel is DSymbolAreaEditorPreviewViewModel) { viewToBeReturned = new DSymbolAreaEditorPreview(); }
            else if (IControlViewModel is PredictionCellEditorPreviewViewModel) { viewToBeReturned = new PredictionCellEditorPreview(); }
            else if (IControlViewModel is CameraEditorPreviewViewModel) { viewToBeReturned = new CameraEditorPreview(); }
            else if (IControlViewModel is ImageSlideshowEditorPreviewViewModel) { viewToBeReturned = new ImageSlideshowEditorPreview(); }
            else if (IControlViewModel is ImagePreviewEditorPreviewViewModel) { viewToBeReturned = new ImagePreviewEditorPreview(); }
            else if (IControlViewModel is ClockEditorPreviewViewModel) { viewToBeReturned = new ClockEditorPreview(); }
            else if (IControlViewModel is DDateViewModel) { viewToBeReturned = new DDate.DDate(); }
            else if (IControlViewModel is DMonitorViewModel) { viewToBeReturned = new DMonitorEditor(); }
            else if (IControlViewModel is SystemVolumeViewerEditorPreviewViewModel) { viewToBeReturned = new SystemVolumeViewerEditorPreview(); }
            else if (IControlViewModel is SystemBrightnessViewerEditorPreviewViewModel) { viewToBeReturned = new SystemBrightnessViewerEditorPreview(); }
            else if (IControlViewModel is BatteryViewerEditorPreviewViewModel) { viewToBeReturned = new BatteryViewerEditorPreview(); }
            else if (IControlViewModel is NumericKeypadEditorPreviewViewModel) { viewToBeReturned = new NumericKeypadEditorPreview(); }
            else if (IControlViewModel is CurrentPhoneCallInfoEditorPreviewViewModel) { viewToBeReturned = new CurrentPhoneCallInfoEditorPreview(); }
            else if (IControlViewModel is CallContactHintEditorPreviewViewModel) { viewToBeReturned = new CallContactHintEditorPreview(); }
            else if (IControlViewModel is LoggedCallPreviewEditorPreviewViewModel) { viewToBeReturned = new LoggedCallPreviewEditorPreview(); }
            else if (IControlViewModel is LoggedCallDetailsEditorPreviewViewModel) { viewToBeReturned = new LoggedCallDetailsEditorPreview(); }
            else if (IControlViewModel is BrowserSearchAreaEditorPreviewViewModel) { viewToBeReturned = new BrowserSearchAreaEditorPreview(); }

            // The caller reads this view's EditorIControl attribute, so each view returned here
            // should carry that attribute if its view model is meant to receive a non-null editor
            // type name.
            return viewToBeReturned;
        }
    }
}
