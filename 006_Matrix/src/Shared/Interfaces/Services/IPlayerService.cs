/*
 * Declares the state a player keeps while a grid is played. This covers the loaded control helpers
 * and content managers, one current helper for each control kind, shift-key and simulated-click
 * state, pointer data, and the last file picked. Several properties come with a change event whose
 * PropertyValueChangedEventArgs is typed like the property. Shift state can be changed from
 * outside, but most click-simulation state can only be read and is changed through its methods.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls;
using Matrix.View.Controls.IControls.Contacts;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DEmail;
using Matrix.View.Controls.IControls.DPdfReader;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.Internet;
using Matrix.View.Controls.IControls.Photos;
using Matrix.View.Controls.IControls.Multimedia.Audios;
using Matrix.View.Controls.IControls.Multimedia.Pictures;
using Matrix.View.Controls.IControls.Multimedia.Videos;
using Matrix.View.Controls.IControls.Phone;
using Matrix.View.Controls.IControls.Phone.CallLogs;
using Matrix.View.Controls.IControls.Phone.Calls;
using System;
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces.Services
{
    /// <summary>
    /// Extends IDisposable, so whoever creates the implementation is responsible for disposing it.
    /// </summary>
    public interface IPlayerService : IDisposable
    {
        #region IControls
        /// <summary>
        /// These are ObservableCollections, so bound UI sees items being added and removed. Because
        /// the setters let the whole collection be replaced, anything subscribed to the old
        /// instance does not see the new one.
        /// </summary>
        ObservableCollection<IControlHelperBase> LoadedIControlHelpers { get; set; }
        ObservableCollection<ContentManager> CurrentContentManagers { get; set; }
        ObservableCollection<IBackgroundOperation> LoadedBackgroundOperationIControls { get; set; }

        #region DPrediction Helper
        string CurrentDpredictionText { get; set; }
        event EventHandler<PropertyValueChangedEventArgs<string>> CurrentDpredictionTextChanged;
        /// <summary>
        /// Each Current...Helper property holds a single helper, so only one instance of each
        /// control kind is current at any time.
        /// </summary>
        TextHelper CurrentTextHelper { get; set; }
        #endregion

        #region DPdfReader Helper
        PdfHelper CurrentPdfHelper { get; set; }
        #endregion

        #region Contacts Helper
        ContactsHelper CurrentContactsHelper { get; set; }
        #endregion

        #region DEmail Helper
        EmailsHelper CurrentEmailsHelper { get; set; }
        #endregion

        #region DDocs Helper
        TextDocumentsHelper CurrentTextDocumentsHelper { get; set; }
        #endregion

        #region Internet Helper
        InternetHelper CurrentInternetHelper { get; set; }
        #endregion

        #region Audios Helper
        AudiosHelper CurrentAudiosHelper { get; set; }
        #endregion

        #region Videos Helper
        VideosHelper CurrentVideosHelper { get; set; }
        #endregion

        #region Pictures Helper
        PicturesHelper CurrentPicturesHelper { get; set; }
        #endregion

        #region Photos Helper
        PhotosHelper CurrentPhotosHelper { get; set; }
        #endregion

        #region Phone Calls Helper
        PhoneCallsHelper CurrentPhoneCallsHelper { get; set; }
        #endregion

        #region Call Logs Helper
        CallLogsHelper CurrentCallLogsHelper { get; set; }
        #endregion

        #region Phone Helper
        PhoneHelper CurrentPhoneHelper { get; set; }
        #endregion

        #region DSymbolArea Helper
        DSymbolAreaHelper CurrentDSymbolAreaHelper { get; set; }
        #endregion
        
        #endregion

        #region Shift
        /// <summary>
        /// Shift state can be changed in four ways: the property setter, a direct set method, an
        /// increment and a reset. CurrentShiftKeyStateChanged reports changes to it.
        /// </summary>
        PluginExecutionState CurrentShiftKeyState { get; set; }
        event EventHandler<PropertyValueChangedEventArgs<PluginExecutionState>> CurrentShiftKeyStateChanged;

        void SetCurrentShiftKeyState(PluginExecutionState requiredShiftKeyState);
        void IncrementCurrentShiftKeyState();
        void ResetShiftStatus();
        #endregion

        #region LastFileSelected
        /// <summary>
        /// Typed as object, so readers must check and cast the value themselves.
        /// </summary>
        object LastFileSelected { get; set; }
        #endregion

        #region Pointers
        /// <summary>
        /// The device type is a plain string rather than an enum. The coordinates are a
        /// Xamarin.Forms Point, which holds a double X and Y.
        /// </summary>
        string CurrentPointerDeviceType { get; set; }
        Point CurrentGridPointerCoordinates { get; set; }

        bool IsShapeContChanged(ShapeContainer shapeCont);

        /// <summary>
        /// Exposed as a start/stop pair that returns nothing, so a caller cannot tell from the call
        /// whether listening is already active.
        /// </summary>
        void StartListeningForKeyUp();
        void StopListeningForKeyUp();
        #endregion

        #region Toolbar Simulation
        bool IsToolbarOpen { get; set; }
        #endregion

        #region DeviceControlSimulation
        /// <summary>
        /// Gets a value indicating whether this instance is device control simulating click.
        /// </summary>
        /// <value><c>true</c> if this instance is device control simulating click; otherwise, <c>false</c>.</value>
        bool IsDeviceControlSimulatingClick { get; }
        /// <summary>
        /// Apart from PreviousShapeCont, the click-simulation members are get-only here, so code
        /// using this interface changes them only through ResetClickStatus and
        /// ManageClickSimulation.
        /// </summary>
        event EventHandler<PropertyValueChangedEventArgs<bool>> IsDeviceControlSimulatingClickChanged;
        ClickTypes LastSelectedClickType { get;  }
        PluginExecutionState CurrentSimulatedClickState { get; }
        ShapeContainer PreviousShapeCont { get; set; }

        void ResetClickStatus();
        /// <summary>
        /// Takes both the click type wanted and an AdvancedPluginExecutionModes value for how that
        /// click is run.
        /// </summary>
        void ManageClickSimulation(ClickTypes requestedClickType, AdvancedPluginExecutionModes requestedClickExecutionMode);
        #endregion

        /// <summary>
        /// Separate from IDisposable.Dispose, so callers can tear down just the background
        /// operation controls.
        /// </summary>
        void DisposeLoadedBackgroundOperationIControls();

        void ResetPlayerService();
    }
}
