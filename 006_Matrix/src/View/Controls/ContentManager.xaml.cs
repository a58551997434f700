/*
 * Hosts one content item inside a Xamarin.Forms Grid. It turns the type-name string stored on a
 * Content record into a newly built view and view model, and shows that view as the grid's only
 * child. Setting CellContainer and then DisplayedCellID loads the first Content row for that cell
 * from the repository and makes it the BindingContext. OnBindingContextChanged copies that context
 * into CurrentContent, whose change handler runs Manage and then ActivateViewAndViewModel. That
 * method gets a view and view-model pair from GetInstances (the real control in player mode, an
 * editor preview counterpart otherwise), hands the Content to the view model, swaps the view in
 * and publishes it through CurrentControl. In player mode each instance also registers itself on
 * the player service, and browser, audio player and video player views come from helpers kept on
 * that service instead of being created anew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Documents;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Internet;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Camera;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos;
using Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Text;
using Matrix.Shared.ViewModels.EditorIControlPreviews.TimeAndDate;
using Matrix.View.Controls.EditorIControlPreviews;
using Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactEditorEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.BatteryViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemBrightnessViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemVolumeViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Documents.DocumentEditorEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Documents.TextDocumentPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailReaderEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailRecipientsManagerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Emails.EmailWriterEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.BrowserSearchAreaEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.DBrowserEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Internet.FavoriteWebsitePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPlayerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.CameraEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImagePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImageSlideshowEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PicturePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PictureViewerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPlayerEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfReaderEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallDetailsEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallPreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CallContactHintEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CurrentPhoneCallInfoEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.NumericKeypadEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Text.DSymbolAreaEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.Text.PhrasePreviewEditorPreview;
using Matrix.View.Controls.EditorIControlPreviews.TimeAndDate.ClockEditorPreview;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Matrix.View.Controls.IControls.DCamera;
using Matrix.View.Controls.IControls.DClock;
using Matrix.View.Controls.IControls.DDate;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DDocs.TextDocumentPreview;
using Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer;
using Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer;
using Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer;
using Matrix.View.Controls.IControls.DMonitor;
using Matrix.View.Controls.IControls.DEmail.EmailReader;
using Matrix.View.Controls.IControls.DEmail.EmailWriter;
using Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager;
using Matrix.View.Controls.IControls.DEmail.EmailPreview;
using Matrix.View.Controls.IControls.DPdfReader.PdfPreview;
using Matrix.View.Controls.IControls.DPdfReader.PdfReader;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.DPrediction.PhrasePreview;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.Internet;
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Matrix.View.Controls.IControls.Multimedia.Audios;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer;
using Matrix.View.Controls.IControls.Multimedia.Videos;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview;
using Matrix.View.Controls.IControls.Phone.Calls.CallContactHint;
using Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo;
using Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad;
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails;
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview;
using Matrix.View.Controls.IControls.Photos;
using Matrix.View.Controls.IControls.Photos.Photo;
using Matrix.View.Controls.IControls.PhotoSlide;
using Matrix.View.Controls.IControls.PredictionCell;
using Matrix.View.Controls.IControls.TextImage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls
{
    /// <summary>
    /// The Grid's own Children collection is the display surface. After every successful activation
    /// it holds exactly one view, the active control, and whatever was shown before is removed.
    /// </summary>
    public class ContentManager : Grid
    {
        /// <summary>
        /// Resolved once in the constructor. It is used only by the DisplayedCellID handler to look
        /// up the Content row belonging to a cell.
        /// </summary>
        private IGenericRepository<Content> contentRepository;
        /// <summary>
        /// Shared player service, read once at construction. In player mode GetInstances uses it to
        /// hand out the shared browser, audio player and video player instances, creating their
        /// helpers on first use.
        /// </summary>
        private IPlayerService playerService;
        /// <summary>
        /// Declared dynamic, so the conversion to IPlayerIControl in the CurrentControl getter is
        /// checked at run time, not at compile time.
        /// </summary>
        private dynamic _currentControl;

        #region Constructor
        /// <summary>
        /// Dependencies are fetched from static application state rather than passed in, so both
        /// App.Container and AppViewModel.App must already be set up before any ContentManager is
        /// created, including one created from XAML.
        /// </summary>
        public ContentManager()
        {
            // Autofac throws when the generic repository for Content has not been registered, so
            // construction fails in that case.
            contentRepository = App.Container.Resolve<IGenericRepository<Content>>();
            playerService = AppViewModel.App.PlayerService;

           
            // Only player-mode instances register themselves. In editor mode the service's
            // CurrentContentManagers list never sees this manager. A null service or a null list
            // also skips the registration without error.
            if (AppViewModel.App.IsPlayer && playerService != null)
            {
                if (playerService.CurrentContentManagers != null)
                    playerService.CurrentContentManagers.Add(this);
            }

            // A new instance has no OuterGrid yet, so this always creates one.
            // ActivateViewAndViewModel can then set its layout options and background without a
            // null check.
            OuterGrid = OuterGrid ?? new Grid();

        }
        #endregion


        #region Content

        // Singular
        public static readonly BindableProperty CellContainerProperty =
       BindableProperty.Create("CellContainer", typeof(CellContainer), typeof(ContentManager), propertyChanged: async (bindable, value, newValue) =>
       {
           // The handler only checks that the property was set on a ContentManager and then does
           // nothing more. The container is read later, when DisplayedCellID changes and its
           // handler searches CellContainer.Cells.
           if (bindable == null)
           {
               return;
           }
           var ctrl = bindable as ContentManager;

           if (ctrl == null)
           {
               return;
           }
       },
       defaultBindingMode: BindingMode.OneWay);

        public CellContainer CellContainer
        {
            get { return (CellContainer)GetValue(CellContainerProperty); }
            set { SetValue(CellContainerProperty, value); }
        }

        /// <summary>
        /// Setting this ID is the entry point that loads and shows a cell's content. The handler is
        /// an async lambda, so the caller gets control back before the repository search ends, and
        /// the view appears only once the await completes.
        /// </summary>
        public static readonly BindableProperty DisplayedCellIDProperty =
            BindableProperty.Create("DisplayedCellID", typeof(string), typeof(ContentManager),
                propertyChanged: async (bindable, value, newValue) =>
                {
                    if (bindable == null)
                    {
                        return;
                    }
                    var ctrl = bindable as ContentManager;

                    if (ctrl == null)
                    {
                        return;
                    }

                    // Clearing the ID to null leaves the current BindingContext, and so the
                    // displayed view, unchanged.
                    if (newValue == null)
                    {
                        return;
                    }

                    // The property is typed as string, so this cast only restates the type for the
                    // queries below.
                    var cellId = newValue as string;

                    try
                    {
                        // Every Content whose Cell_ID equals the new ID is fetched, but only the
                        // first result is used below.
                        var contents = await ctrl.contentRepository.SearchAsync(co => co.Cell_ID == cellId);

                        var content = contents.FirstOrDefault();
                        // CellContainer must be set before DisplayedCellID. If it is still null,
                        // the null-conditional yields no cell and the user gets the "Cell not
                        // found" alert instead of the content. Example: a container with cells A
                        // and B and DisplayedCellID set to B's ID selects B.
                        var cell = ctrl.CellContainer?.Cells.Where(c => c.ID == cellId).FirstOrDefault();

                        // The method returns here without changing BindingContext, so the
                        // previously shown content stays on screen.
                        if (cell == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Cell not found", "Ok");
                            return;
                        }

                        // The link is made in both directions: the Content points at its cell, and
                        // the cell gets the Content in its Contents list.
                        content.Cell = cell;
                        // A fresh TableSource replaces any earlier Contents collection, so after
                        // this the cell lists exactly one Content, the one just loaded.
                        cell.Contents = new TableSource<Content>();
                        cell.Contents.Add(content);
                        // This assignment is what builds the view. It triggers
                        // OnBindingContextChanged, which sets CurrentContent, whose handler calls
                        // Manage and then ActivateViewAndViewModel.
                        ctrl.BindingContext = content;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the search, the cell lookup or the activation chain
                        // is caught here and shown as an alert. The message falls back to an empty
                        // string when it is null.
                        await Application.Current.MainPage.DisplayAlert("Error", ex.Message ?? "", "Ok");
                    }
                });

        /// <summary>
        /// Wrapper over DisplayedCellIDProperty. Setting it from code or through a binding runs the
        /// load-and-display handler above.
        /// </summary>
        public string DisplayedCellID
        {
            get { return (string)GetValue(DisplayedCellIDProperty); }
            set { SetValue(DisplayedCellIDProperty, value); }
        }

        // Multi  
        public static readonly BindableProperty CurrentContentProperty =
          BindableProperty.Create("CurrentContent", typeof(Content), typeof(ContentManager),
          propertyChanged: (bindable, value, newValue) =>
          {
              // A null value is ignored, so setting CurrentContent to null does not clear the
              // displayed view.
              if (bindable == null || newValue == null) return;

              var bindableControl = bindable as ContentManager;

              if (bindableControl == null)
              {
                  return;
              }

              var inputContent = newValue as Content;

              if (inputContent == null)
              {
                  return;
              }

              // The new value is compared with the Content already held as BindingContext, not
              // with the previous CurrentContent.
              var currentContent = bindableControl.BindingContext as Content;

              // Only a Content with the same ID as the current BindingContext leads to activation.
              // A Content with another ID assigned directly is stored in the property but shows
              // nothing until BindingContext changes too. The bindable property raises this
              // handler only when the stored value changes, so assigning the same Content object a
              // second time does not rebuild the view.
              if (currentContent.ID != inputContent.ID)
              {
                  return;
              }

              // Manage the Content upon submission or refreshing of ContentManager.CurrentContent
              Manage(bindable, value, newValue);

          });

        /// <summary>
        /// Normally kept in step with BindingContext by OnBindingContextChanged rather than set by
        /// callers.
        /// </summary>
        public Content CurrentContent
        {
            get { return (Content)GetValue(CurrentContentProperty); }
            set { SetValue(CurrentContentProperty, value); }
        }

        /// <summary>
        /// The view, view model and optional editor type picked by the most recent activation. It
        /// is replaced on each activation that finds a control and kept as it was when GetInstances
        /// returns null.
        /// </summary>
        private ContextInfo contextInfo { get; set; }

        /// <summary>
        /// One dictionary reused by every GetInstances call on this manager. It is cleared at the
        /// start of each call and holds at most one view to view-model pair.
        /// </summary>
        private Dictionary<object, object> ControlInstances { get; set; }

        /// <summary>
        /// Created in the constructor and given fill layout options and a transparent background
        /// during each activation.
        /// </summary>
        private Grid OuterGrid { get; set; }

        /// <summary>
        /// Set at the end of ActivateViewAndViewModel to the control just displayed. The raised
        /// PropertyChanged lets a viewer or editor bound to this property pick up the new control.
        /// </summary>
        public IPlayerIControl CurrentControl
        {
            get { return _currentControl; }
            set
            {
                // Stored in the dynamic field; the getter converts it back to IPlayerIControl.
                _currentControl = value;
                // The property name is passed as a literal, so renaming the property means
                // updating this string as well.
                OnPropertyChanged("CurrentControl");
            }
        }

        /// <summary>
        /// In Xamarin.Forms a BindingContext can also be inherited from a parent element, so a
        /// Content set on a containing view reaches this override and activates it too.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            var content = BindingContext as Content;
            // A context that is not a Content, including null, leaves CurrentContent at its
            // earlier value.
            if (content != null)
            {
                // CurrentContent is set before the base call, so the view is rebuilt before the
                // base class passes the new context on.
                CurrentContent = content;
            }
            base.OnBindingContextChanged();
        }

        #endregion

        #region Content Management

        /// <summary>
        /// Static so that the bindable-property change callback can call it. It recovers the
        /// instance from the bindable argument; the old and new values are not read.
        /// </summary>
        private static void Manage(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as ContentManager;
            // Activation needs both a BindingContext and a type name to look up. Without either,
            // the current child view stays as it is.
            if (ctrl.BindingContext == null || ctrl.CurrentContent.ContentType == null)
            {
                return;
            }


            // The same instance is both the target and the argument, so the contextInfo and
            // OuterGrid read inside belong to the same manager whose Children are replaced.
            ctrl.ActivateViewAndViewModel(ctrl);
        }

        // This function associates the content type of the Content.BindingContext with its view
        // and view model. It also binds the details of Binding Context to the view model
        public void ActivateViewAndViewModel(ContentManager contentManager)
        {
            // The guard is repeated because the method is public and can be called directly, not
            // only through Manage.
            if (contentManager.BindingContext == null || contentManager.CurrentContent.ContentType == null)
            {
                return;
            }
            // Stays null on the TextImage path, where the control is stored straight into
            // contextInfo.
            IPlayerIControl control = null;
            Xamarin.Forms.View childView = null;


            // Check view
            // For the TextImage content type
            if (contentManager.CurrentContent.ContentType.Equals("Matrix.View.Controls.IControls.TextImage.TextImage"))
            {
                // TextImage is handled here rather than in GetInstances. The same TextImage view
                // and TextImageViewModel are used in both player and editor mode, and no editor
                // type is recorded for it.
                var view = new TextImage();

                contextInfo = new ContextInfo()
                {
                    ActiveControl = view,
                    ActiveViewModel = new TextImageViewModel()
                };
            }
            else
            {
                // The mode decides the pair: in player mode isEditable is false and the real
                // control is built; in the editor it is true and the EditorPreview counterpart is
                // built.
                var instances = GetInstances(contentManager.CurrentContent.ContentType, !AppViewModel.App.IsPlayer);

                // GetInstances returns null for a type string it does not know, for DContacts, and
                // for DMonitor in editor mode. In those cases the old child, contextInfo and
                // CurrentControl are all left unchanged.
                if (instances == null)
                {
                    return;
                }

                // The dictionary holds one pair, so FirstOrDefault takes it. The view is the key
                // and must implement IPlayerIControl for this cast to succeed.
                control = (IPlayerIControl)instances.FirstOrDefault().Key;
                // The editor type comes from an EditorIControl attribute on the control's runtime
                // class. GetCustomAttribute returns null when there is none, so ActiveEditor is
                // then null.
                var editor = control == null ? null : (EditorIControl)control.GetType().GetCustomAttribute(typeof(EditorIControl));

                // The cast of the value to ContentsViewModel means every view model returned by
                // GetInstances has to derive from it.
                contextInfo = new ContextInfo()
                {
                    ActiveControl = control,
                    ActiveViewModel = (ContentsViewModel)instances.FirstOrDefault().Value,
                    ActiveEditor = editor?.getEditorType()
                };
            }

             


            // If a view is associated with the selected content, go on
            if (contextInfo != null)
            {
                // The active control is cast to a Xamarin.Forms View so it can be added to
                // Children. Every control paired in GetInstances therefore has to be a View.
                childView = (Xamarin.Forms.View)contextInfo.ActiveControl;

                // Activate the view and assign a view model to it; bind the details of binding context to view model
                switch (contextInfo.ActiveViewModel)
                {
                    // The TextImageViewModel arm is tested first, so a TextImageViewModel takes
                    // this arm even if it would also match the ContentsViewModel arm below.
                    case TextImageViewModel tvm:
                        tvm.Current = (Content)contentManager.BindingContext;
                        childView.BindingContext = tvm;
                        break;

                    // Both arms hand the same Content to the view model and make that view model
                    // the child's BindingContext. A view model of any other type would leave the
                    // child's BindingContext unset.
                    case ContentsViewModel cvm:
                        cvm.Current = (Content)contentManager.BindingContext;
                        childView.BindingContext = cvm;
                        break;
                }

                // Fill-and-expand makes the control take the whole area the ContentManager gets
                // from its own parent.
                childView.HorizontalOptions = LayoutOptions.FillAndExpand;
                childView.VerticalOptions = LayoutOptions.FillAndExpand;


                // Styled on every activation; since the constructor created it, no null check is
                // needed here.
                OuterGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                OuterGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                OuterGrid.BackgroundColor = Color.Transparent;


                if(contentManager.CurrentContent.ContentType == null)
                {
                    return;
                }

                // Finally, display the View of the current view model
                if (!contentManager.Children.Any())
                {
                    // Whichever branch runs, the grid ends up with exactly one child, the new
                    // view.
                    contentManager.Children.Add(childView);
                }
                else
                {
                    // Clearing first removes the earlier control, so at most one control is ever
                    // displayed.
                    contentManager.Children.Clear();
                    contentManager.Children.Add(childView);
                }

                // Send the active control instance to the viewer / editor
                contentManager.CurrentControl = contextInfo.ActiveControl;


            }

        }

        /// <summary>
        /// Maps a control's full type name to a new view and its view model, returned as a
        /// one-entry dictionary, or null when nothing matches. Matching is an exact, case-sensitive
        /// string comparison. Example: "Matrix.View.Controls.IControls.DClock.DClock" gives DClock
        /// with DClockViewModel when isEditable is false, and ClockEditorPreview with
        /// ClockEditorPreviewViewModel when it is true.
        /// </summary>
        public Dictionary<object, object> GetInstances(string controlNamespace, bool isEditable = false)
        {
            // The dictionary is created on first use and then reused. A reference returned by an
            // earlier call is therefore emptied and refilled by the next call.
            ControlInstances = ControlInstances ?? new Dictionary<object, object>();
            ControlInstances.Clear();
            object view = null;
            object viewModel = null;

            ////======== EDITABLE CONTROLS ========////

            switch (controlNamespace)
            {
                // ContactPreview
                case "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview":
                    // Each case follows the same rule: when not editable it builds the real
                    // control and its view model, otherwise the EditorPreview control and the
                    // matching preview view model.
                    if (!isEditable)
                    {
                        view = new ContactPreview();
                        viewModel = new ContactPreviewViewModel();
                    }
                    else
                    {
                        view = new ContactPreviewEditorPreview();
                        viewModel = new ContactPreviewEditorPreviewViewModel();
                    }
                    break;


                // ContactEditor
                case "Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditor":
                    if (!isEditable)
                    {
                        view = new ContactEditor();
                        viewModel = new ContactEditorViewModel();
                    }
                    else
                    {
                        view = new ContactEditorEditorPreview();
                        viewModel = new ContactEditorEditorPreviewViewModel();
                    }
                    break;

                // DBrowser
                case "Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser":
                    if (!isEditable)
                    {
                        // Browser instances are not created per manager. The helper is stored on
                        // the player service, so every player-mode ContentManager that shows a
                        // DBrowser gets the same view and view model.
                        if (playerService.CurrentInternetHelper == null)
                        {
                            playerService.CurrentInternetHelper = new InternetHelper();
                        }


                        // EnsureDBrowser is called when either the view or its view model is
                        // missing. Both are then read back from the helper.
                        if (playerService.CurrentInternetHelper.CurrentDBrowser == null || playerService.CurrentInternetHelper.CurrentDBrowserVM == null)
                        {
                            playerService.CurrentInternetHelper.EnsureDBrowser();
                        }

                        view = playerService.CurrentInternetHelper.CurrentDBrowser;
                        viewModel = playerService.CurrentInternetHelper.CurrentDBrowserVM;

                    }
                    else
                    {
                        // The editor preview is paired here with the ordinary DBrowserViewModel,
                        // not with a separate preview view model.
                        view = new DBrowserEditorPreview();
                        viewModel = new DBrowserViewModel();
                    }
                    break;

                // FavoriteWebsitePreview
                case "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview":
                    if (!isEditable)
                    {
                        view = new FavoriteWebsitePreview();
                        viewModel = new FavoriteWebsitePreviewViewModel();
                    }
                    else
                    {
                        view = new FavoriteWebsitePreviewEditorPreview();
                        viewModel = new FavoriteWebsitePreviewEditorPreviewViewModel();
                    }
                    break;

                // EmailPreview
                case "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview":
                    if (!isEditable)
                    {
                        view = new EmailPreview();
                        viewModel = new EmailPreviewViewModel();

                    }
                    else
                    {
                        view = new EmailPreviewEditorPreview();
                        viewModel = new EmailPreviewEditorPreviewViewModel();
                    }
                    break;

                // EmailReader
                case "Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader":
                    if (!isEditable)
                    {
                        view = new EmailReader();
                        viewModel = new EmailReaderViewModel();

                    }
                    else
                    {
                        view = new EmailReaderEditorPreview();
                        viewModel = new EmailReaderEditorPreviewViewModel();
                    }
                    break;

                // EmailWriter
                case "Matrix.View.Controls.IControls.DEmail.EmailWriter.EmailWriter":
                    if (!isEditable)
                    {
                        view = new EmailWriter();
                        viewModel = new EmailWriterViewModel();
                    }
                    else
                    {
                        view = new EmailWriterEditorPreview();
                        viewModel = new EmailWriterEditorPreviewViewModel();

                    }
                    break;

                // EmailRecipientsManager
                case "Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager.EmailRecipientsManager":
                    if (!isEditable)
                    {
                        view = new EmailRecipientsManager();
                        viewModel = new EmailRecipientsManagerViewModel();
                    }
                    else
                    {
                        view = new EmailRecipientsManagerEditorPreview();
                        viewModel = new EmailRecipientsManagerEditorPreviewViewModel();
                    }
                    break;

                // PdfReader
                case "Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReader":
                    if (!isEditable)
                    {
                        view = new PdfReader();
                        viewModel = new PdfReaderViewModel();
                    }
                    else
                    {
                        view = new PdfReaderEditorPreview();
                        viewModel = new PdfReaderEditorPreviewViewModel();
                    }
                    break;

                // PdfPreview
                case "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview":
                    if (!isEditable)
                    {
                        view = new PdfPreview();
                        viewModel = new PdfPreviewViewModel();
                    }
                    else
                    {
                        view = new PdfPreviewEditorPreview();
                        viewModel = new PdfPreviewEditorPreviewViewModel();
                    }
                    break;

                // DDocs
                case "Matrix.View.Controls.IControls.DDocs.DDocs":
                    if (!isEditable)
                    {
                        view = new DDocs();
                        viewModel = new DDocsViewModel();
                    }
                    else
                    {
                        view = new DocumentEditorEditorPreview();
                        viewModel = new DocumentEditorEditorPreviewViewModel();
                    }
                    break;

                // TextDocumentPreview
                case "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview":
                    if (!isEditable)
                    {
                        view = new TextDocumentPreview();
                        viewModel = new TextDocumentPreviewViewModel();
                    }
                    else
                    {
                        view = new TextDocumentPreviewEditorPreview();
                        viewModel = new TextDocumentPreviewEditorPreviewViewModel();
                    }
                    break;

                // AudioPreview
                case "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview":
                    if (!isEditable)
                    {
                        view = new AudioPreview();
                        viewModel = new AudioPreviewViewModel();
                    }

                    else
                    {
                        view = new AudioPreviewEditorPreview();
                        viewModel = new AudioPreviewEditorPreviewViewModel();
                    }
                    break;

                // AudioPlayer
                case "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer":
                    if (!isEditable)
                    {

                        // As with the browser, the audio player comes from a helper kept on the
                        // player service, created here on first use.
                        if (playerService.CurrentAudiosHelper == null)
                        {
                            playerService.CurrentAudiosHelper = new AudiosHelper();
                        }

                        // EnsureAudioPlayer runs only when the player view or its view model is
                        // missing. Otherwise the existing pair is reused.
                        if (playerService.CurrentAudiosHelper.CurrentAudioPlayer == null || playerService.CurrentAudiosHelper.CurrentAudioPlayerVM == null)
                        {
                            playerService.CurrentAudiosHelper.EnsureAudioPlayer();
                        }

                        // Both values come from the shared helper, so an audio player shown by one
                        // manager is the same instance shown by any other manager.
                        view = playerService.CurrentAudiosHelper.CurrentAudioPlayer;
                        viewModel = playerService.CurrentAudiosHelper.CurrentAudioPlayerVM;
                    }
                    else
                    {
                        view = new AudioPlayerEditorPreview();
                        viewModel = new AudioPlayerEditorPreviewViewModel();
                    }
                    break;

                // VideoPlayer
                case "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer":
                    if (!isEditable)
                    {
                        // Video playback uses the same pattern: a helper created once on the
                        // player service and shared by all player-mode managers.
                        if (playerService.CurrentVideosHelper == null)
                        {
                            playerService.CurrentVideosHelper = new VideosHelper();
                        }


                        // EnsureVideoPlayer is called only when the player view or its view model
                        // is missing.
                        if (playerService.CurrentVideosHelper.CurrentVideoPlayer == null || playerService.CurrentVideosHelper.CurrentVideoPlayerVM == null)
                        {
                            playerService.CurrentVideosHelper.EnsureVideoPlayer();
                        }

                        view = playerService.CurrentVideosHelper.CurrentVideoPlayer;
                        viewModel = playerService.CurrentVideosHelper.CurrentVideoPlayerVM;
                    }
                    else
                    {
                        view = new VideoPlayerEditorPreview();
                        viewModel = new VideoPlayerEditorPreviewViewModel();

                    }
                    break;

                // VideoPreview
                case "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview":
                    if (!isEditable)
                    {
                        view = new VideoPreview();
                        viewModel = new VideoPreviewViewModel();
                    }
                    else
                    {
                        view = new VideoPreviewEditorPreview();
                        viewModel = new VideoPreviewEditorPreviewViewModel();
                    }
                    break;

                // PicturePreview
                case "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview":
                    if (!isEditable)
                    {
                        view = new PicturePreview();
                        viewModel = new PicturePreviewViewModel();
                    }
                    else
                    {
                        view = new PicturePreviewEditorPreview();
                        viewModel = new PicturePreviewEditorPreviewViewModel();

                    }
                    break;

                // PictureViewer
                case "Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer.PictureViewer":
                    if (!isEditable)
                    {
                        view = new PictureViewer();
                        viewModel = new PictureViewerViewModel();
                    }
                    else
                    {
                        view = new PictureViewerEditorPreview();
                        viewModel = new PictureViewerEditorPreviewViewModel();
                    }
                    break;

                // DPrediction
                case "Matrix.View.Controls.IControls.DPrediction.DPrediction":
                    if (!isEditable)
                    {
                        view = new DPrediction();
                        viewModel = new DPredictionViewModel();
                    }
                    else
                    {
                        // In editor mode a DPrediction item is shown with the TextArea preview
                        // pair.
                        view = new TextAreaEditorPreview();
                        viewModel = new TextAreaEditorPreviewViewModel();
                    }
                    break;

                // PhrasePreview
                case "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview":
                    if (!isEditable)
                    {
                        view = new PhrasePreview();
                        viewModel = new PhrasePreviewViewModel();
                    }
                    else
                    {
                        view = new PhrasePreviewEditorPreview();
                        viewModel = new PhrasePreviewEditorPreviewViewModel();
                    }
                    break;

                // DSymbolArea
                case "Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea":
                    if (!isEditable)
                    {
                        view = new DSymbolArea();
                        viewModel = new DSymbolAreaViewModel();
                    }
                    else
                    {
                        view = new DSymbolAreaEditorPreview();
                        viewModel = new DSymbolAreaEditorPreviewViewModel();
                    }
                    break;

                // PredictionCell
                case "Matrix.View.Controls.IControls.PredictionCell.PredictionCell":
                    if (!isEditable)
                    {
                        view = new PredictionCell();
                        // This view model receives the ContentManager itself, so the prediction
                        // cell can work with the manager that hosts it.
                        viewModel = new PredictionCellViewModel(this);
                    }
                    else
                    {
                        view = new PredictionCellEditorPreview();
                        viewModel = new PredictionCellEditorPreviewViewModel();

                    }
                    break;

                // DCamera
                case "Matrix.View.Controls.IControls.DCamera.DCamera":
                    if (!isEditable)
                    {
                        view = new DCamera();
                        viewModel = new DCameraViewModel();
                    }
                    else
                    {
                        // Several controls use an editor preview whose name differs from the
                        // control's own: DCamera maps to CameraEditorPreview here, PhotoSlide to
                        // ImageSlideshowEditorPreview and Photo to ImagePreviewEditorPreview.
                        view = new CameraEditorPreview();
                        viewModel = new CameraEditorPreviewViewModel();
                    }
                    break;

                // PhotoSlide
                case "Matrix.View.Controls.IControls.PhotoSlide.PhotoSlide":
                    if (!isEditable)
                    {
                        view = new PhotoSlide();
                        viewModel = new PhotoSlideViewModel();
                    }
                    else
                    {
                        view = new ImageSlideshowEditorPreview();
                        viewModel = new ImageSlideshowEditorPreviewViewModel();
                    }
                    break;

                // Photo
                case "Matrix.View.Controls.IControls.Photos.Photo.Photo":
                    if (!isEditable)
                    {
                        view = new IControls.Photos.Photo.Photo();
                        viewModel = new PhotoViewModel();
                    }
                    else
                    {
                        view = new ImagePreviewEditorPreview();
                        viewModel = new ImagePreviewEditorPreviewViewModel();
                    }
                    break;

                // DClock
                case "Matrix.View.Controls.IControls.DClock.DClock":
                    if (!isEditable)
                    {
                        view = new DClock();
                        viewModel = new DClockViewModel();

                    }
                    else
                    {
                        view = new ClockEditorPreview();
                        viewModel = new ClockEditorPreviewViewModel();
                    }
                    break;

                // DDate
                case "Matrix.View.Controls.IControls.DDate.DDate":

                    // DDate ignores isEditable, so the real control and its view model are built
                    // in both player and editor mode.
                    view = new DDate();
                    viewModel = new DDateViewModel();

                    break;

                // DMonitor
                case "Matrix.View.Controls.IControls.DMonitor.DMonitor":
                    // In editor mode DMonitor leaves view and view model null, so the method
                    // returns null and the caller keeps whatever it was showing.
                    if (isEditable)
                    {
                        break;
                    }

                    view = new DMonitor();
                    viewModel = new DMonitorViewModel();
                    break;


                // SystemVolumeViewer
                case "Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer.SystemVolumeViewer":
                    if (!isEditable)
                    {
                        view = new SystemVolumeViewer();
                        viewModel = new SystemVolumeViewerViewModel();
                    }
                    else
                    {
                        view = new SystemVolumeViewerEditorPreview();
                        viewModel = new SystemVolumeViewerEditorPreviewViewModel();
                    }
                    break;

                // SystemBrightnessViewer
                case "Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer.SystemBrightnessViewer":
                    if (!isEditable)
                    {
                        view = new SystemBrightnessViewer();
                        viewModel = new SystemBrightnessViewerViewModel();
                    }
                    else
                    {
                        view = new SystemBrightnessViewerEditorPreview();
                        viewModel = new SystemBrightnessViewerEditorPreviewViewModel();
                    }
                    break;

                // BatteryViewer
                case "Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer.BatteryViewer":
                    if (!isEditable)
                    {
                        view = new BatteryViewer();
                        viewModel = new BatteryViewerViewModel();
                    }
                    else
                    {
                        view = new BatteryViewerEditorPreview();
                        viewModel = new BatteryViewerEditorPreviewViewModel();
                    }
                    break;

                // NumericKeypad
                case "Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad.NumericKeypad":
                    if (!isEditable)
                    {
                        view = new NumericKeypad();
                        viewModel = new NumericKeypadViewModel();
                    }
                    else
                    {
                        view = new NumericKeypadEditorPreview();
                        viewModel = new NumericKeypadEditorPreviewViewModel();
                    }
                    break;

                // CurrentPhoneCallInfo
                case "Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo.CurrentPhoneCallInfo":
                    if (!isEditable)
                    {
                        view = new CurrentPhoneCallInfo();
                        viewModel = new CurrentPhoneCallInfoViewModel();
                    }
                    else
                    {
                        view = new CurrentPhoneCallInfoEditorPreview();
                        viewModel = new CurrentPhoneCallInfoEditorPreviewViewModel();
                    }
                    break;

                // CallContactHint
                case "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint":
                    if (!isEditable)
                    {
                        view = new CallContactHint();
                        viewModel = new CallContactHintViewModel();
                    }
                    else
                    {
                        view = new CallContactHintEditorPreview();
                        viewModel = new CallContactHintEditorPreviewViewModel();
                    }
                    break;

                // LoggedCallPreview
                case "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview":
                    if (!isEditable)
                    {
                        view = new LoggedCallPreview();
                        viewModel = new LoggedCallPreviewViewModel();
                    }
                    else
                    {
                        view = new LoggedCallPreviewEditorPreview();
                        viewModel = new LoggedCallPreviewEditorPreviewViewModel();
                    }
                    break;

                // LoggedCallDetails
                case "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails.LoggedCallDetails":
                    if (!isEditable)
                    {
                        view = new LoggedCallDetails();
                        viewModel = new LoggedCallDetailsViewModel();
                    }
                    else
                    {
                        view = new LoggedCallDetailsEditorPreview();
                        viewModel = new LoggedCallDetailsEditorPreviewViewModel();
                    }
                    break;

                // BrowserSearchArea
                case "Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea":
                    if (!isEditable)
                    {
                        view = new BrowserSearchArea();
                        viewModel = new BrowserSearchAreaViewModel();
                    }
                    else
                    {
                        view = new BrowserSearchAreaEditorPreview();
                        viewModel = new BrowserSearchAreaEditorPreviewViewModel();
                    }
                    break;

                // DContacts
                case "Matrix.View.Controls.IControls.DContacts.DContacts":
                    // DContacts matches a case but sets nothing, so it always ends with a null
                    // result.
                    break;
            }


            #region Check if both view and view model are null
            // If either half of the pair is missing, null is returned and the shared dictionary
            // stays empty after the Clear above.
            if (view == null || viewModel == null)
            {
                return null;
            }

            // Add the instances to a dictionary
            ControlInstances.Add(view, viewModel);
            #endregion

            // Return the Dictionary of expandable control instances
            return ControlInstances;
        }



        #endregion

        /// <summary>
        /// Returns true when the binding context was cleared without an exception and false
        /// otherwise.
        /// </summary>
        public bool Dispose()
        {
            var isDisposed = false;
            try
            {
                // Setting null runs OnBindingContextChanged, but a null context is not a Content,
                // so CurrentContent and the displayed child keep their values.
                BindingContext = null;

                isDisposed = true;
            }
            catch (Exception)
            {
                isDisposed = false;
            }
            return isDisposed;
        }




        
    }
}
