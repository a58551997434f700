using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls;
using Matrix.View.Controls.IControls.Contacts;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DEmail;
using Matrix.View.Controls.IControls.DPdfReader;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.Internet;
using Matrix.View.Controls.IControls.Multimedia.Audios;
using Matrix.View.Controls.IControls.Multimedia.Pictures;
using Matrix.View.Controls.IControls.Multimedia.Videos;
using Matrix.View.Controls.IControls.Phone;
using Matrix.View.Controls.IControls.Phone.CallLogs;
using Matrix.View.Controls.IControls.Phone.Calls;
using Matrix.View.Controls.IControls.Photos;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.Shared.Services
{
    /// <summary>
    /// Represents a player service for managing various controls and their states.
    /// </summary>
    internal class PlayerService : IPlayerService, IDisposable
    {
        // String buffer for current dprediction service text.
        private string _currentDpredictionText;

        // Current text helper, abstracts text editor controls.
        private TextHelper _currentTextHelper;

        // Current pdf-helper, abstracts pdf-reader controls.
        private PdfHelper _currentPdfHelper;

        // Current contacts helper, abstracts contacts controls.
        private ContactsHelper _currentContactsHelper;

        // Current emails helper, abstracts emails controls.
        private EmailsHelper _currentEmailsHelper;

        // Current text helper, abstracts text editor documents controls.
        private TextDocumentsHelper _currentTextDocumentsHelper;

        // Current internet helper, abstracts internet controls.
        private InternetHelper _currentInternetHelper;

        // Current audios helper, abstracts multimedia audios controls.
        private AudiosHelper _currentAudiosHelper;

        // Current videos helper, abstracts multimedia videos controls.
        private VideosHelper _currentVideosHelper;

        // Current pictures helper, abstracts multimedia pictures controls.
        private PicturesHelper _currentPicturesHelper;

        // Current photos helper, abstracts photos controls.
        private PhotosHelper _currentPhotosHelper;

        // Current phonecalls helper, abstracts phonecalls controls.
        private PhoneCallsHelper _currentPhoneCallsHelper;

        // Current calllogs helper, abstracts calllogs controls.
        private CallLogsHelper _currentCallLogsHelper;

        // Current phone helper, abstracts phone controls.
        private PhoneHelper _currentPhoneHelper;

        // Current symbol area helper, abstracts symbol area controls.
        private DSymbolAreaHelper _currentDSymbolAreaHelper;

        // Buffer for current shift state from main window.
        private PluginExecutionState _currentShiftKeyState;

        // Flag if already disposed.
        private bool disposedValue;

        // Last selected click type from side toolbar.
        private ClickTypes _lastSelectedClickType;

        // Last selected click execution mode from side toolbar.
        private ClickExecutionModes _lastSelectedClickExecutionMode;

        // Current plugin execution state for automating clicks.
        private PluginExecutionState _currentSimulatedClickState;

        // Flag if there is an active click simulation.
        private bool _isDeviceControlSimulatingClick;

        // Current gaze/mouse coordinate keyboard is observing.
        private Point _currentGridPointerCoordinates;

        // Previous shape container.
        private ShapeContainer previousShapeContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerService"/> class.
        /// </summary>
        public PlayerService()
        {
            // Only the background-operation collection is created here. LoadedIControlHelpers and
            // CurrentContentManagers stay null until something assigns them, and the helper
            // setters and Dispose tolerate that through their null checks.
            LoadedBackgroundOperationIControls = new ObservableCollection<IBackgroundOperation>();
            // Subscribing here means a new service reacts to key messages right away.
            // StartListeningForKeyUp unsubscribes first, so a later call does not add a second
            // handler.
            StartListeningForKeyUp();
        }

        /// <summary>
        /// Resets the player service.
        /// </summary>
        public void ResetPlayerService()
        {
            // Dispose stops keyboard listening, disposes the loaded helpers and resets shift and
            // click state. Because of the disposedValue guard, this does nothing on an instance
            // that was already disposed.
            Dispose();

            // Clearing the app's reference means code that reads AppViewModel.App.PlayerService
            // afterwards gets null instead of this disposed instance.
            AppViewModel.App.PlayerService = null;
        }

        /// <inheritdoc/>
        public event EventHandler<PropertyValueChangedEventArgs<string>> CurrentDpredictionTextChanged;

        /// <inheritdoc/>
        public string CurrentDpredictionText
        {
            get => _currentDpredictionText;

            set
            {
                var currentDpredictionTextOldValue = _currentDpredictionText;

                // The default string comparer compares by value, so assigning equal text, or null
                // over null, returns without raising the event.
                if (EqualityComparer<string>.Default.Equals(currentDpredictionTextOldValue, value))
                {
                    return;
                }
                _currentDpredictionText = value;

                // The event is raised after the field is updated, so handlers that read
                // CurrentDpredictionText already see the new text.
                OnCurrentDpredictionTextChanged(currentDpredictionTextOldValue, value);
            }
        }

        /// <summary>
        /// Fires the CurrentDpredictionTextChanged event (if it is not null).
        /// </summary>
        /// <param name="oldValue">The old value of the CurrentDpredictionText property.</param>
        /// <param name="newValue">The new value of the CurrentDpredictionText property.</param>
        // ReSharper disable once UnusedParameter.Local
        private void OnCurrentDpredictionTextChanged(string oldValue, string newValue)
        {
            // The null-conditional call makes raising a no-op when nobody is subscribed.
            CurrentDpredictionTextChanged?.Invoke(this,
                new PropertyValueChangedEventArgs<string>(oldValue, newValue));
        }

        /// <inheritdoc/>
        public ObservableCollection<IControlHelperBase> LoadedIControlHelpers { get; set; }

        /// <inheritdoc/>
        public ObservableCollection<ContentManager> CurrentContentManagers { get; set; }

        /// <inheritdoc/>
        public ObservableCollection<IBackgroundOperation> LoadedBackgroundOperationIControls { get; set; }

        /// <inheritdoc/>
        public TextHelper CurrentTextHelper
        {
            get => _currentTextHelper;
            set
            {
                var oldValue = _currentTextHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The early return matters: without it, the loop below would dispose and
                    // remove the very helper being kept, then add it back in a disposed state.
                    return;
                }

                // Set backing store to new value.
                _currentTextHelper = value;

                #region Remove- and Append-Logic

                // Entered when any element is a TextHelper (derived types included, because the
                // test uses is), or when clearing to null. In the null case with none loaded, the
                // filtered list is simply empty.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is TextHelper)) || value == null))
                {
                    // ToList copies the matches first, because removing from LoadedIControlHelpers
                    // while enumerating the live Where query would throw.
                    var loadedTextControls = LoadedIControlHelpers.Where(element => element is TextHelper)?.ToList();
                    if (loadedTextControls != null && loadedTextControls.Any())
                    {
                        // Counts down from the end. With two matches, the condition tests 2 and
                        // decrements i to 1, so the body sees index 1 and then 0, and the loop
                        // stops when i-- tests 0.
                        for (var i = loadedTextControls.Count; i-- > 0;)
                        {
                            var loadedTextControl = loadedTextControls[i];
                            // The old helper is disposed before it is removed, so handlers of the
                            // collection's change notification receive an item that is already
                            // disposed.
                            loadedTextControl.Dispose();
                            // Remove takes the first matching entry from the live collection. The
                            // copied list only drives the loop.
                            LoadedIControlHelpers.Remove(loadedTextControl);
                            loadedTextControl = null;
                        }
                    }
                }

                // A null value clears the slot: the old helpers are gone and nothing replaces
                // them.
                if (value != null)
                {
                    // The new helper goes to the end of the collection. If LoadedIControlHelpers
                    // is null, only the field is set and nothing is tracked, so Dispose will not
                    // reach this helper.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public PdfHelper CurrentPdfHelper
        {
            get => _currentPdfHelper;
            set
            {
                var oldValue = _currentPdfHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Assigning the same instance stops here, so a loaded PdfHelper is never
                    // disposed only to be added again.
                    return;
                }

                // Set backing store to new value.
                _currentPdfHelper = value;

                #region Remove- and Append-Logic

                // The field is already set when this runs. If a Dispose here throws, the property
                // returns the new helper while the collection still holds old ones and lacks the
                // new one.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is PdfHelper)) || value == null))
                {
                    // The matches are copied so the live collection can be changed inside the
                    // loop.
                    var loadedPdfControls = LoadedIControlHelpers.Where(element => element is PdfHelper)?.ToList();
                    if (loadedPdfControls != null && loadedPdfControls.Any())
                    {
                        for (var i = loadedPdfControls.Count; i-- > 0;)
                        {
                            var loadedPdfControl = loadedPdfControls[i];
                            loadedPdfControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedPdfControl);
                            loadedPdfControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // Appended after the old PDF helpers are gone, leaving exactly one PdfHelper,
                    // the new one.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public ContactsHelper CurrentContactsHelper
        {
            get => _currentContactsHelper;
            set
            {
                var oldValue = _currentContactsHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The reference check keeps the current ContactsHelper from being disposed
                    // when it is reassigned.
                    return;
                }

                // Set backing store to new value.
                _currentContactsHelper = value;

                #region Remove- and Append-Logic

                // Example: with one ContactsHelper loaded and a new one assigned, the old one is
                // disposed and removed and then the new one is added, so the collection ends with
                // one ContactsHelper.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is ContactsHelper)) || value == null))
                {
                    var loadedContactsControls = LoadedIControlHelpers.Where(element => element is ContactsHelper)?.ToList();
                    if (loadedContactsControls != null && loadedContactsControls.Any())
                    {
                        for (var i = loadedContactsControls.Count; i-- > 0;)
                        {
                            var loadedContactsControl = loadedContactsControls[i];
                            loadedContactsControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedContactsControl);
                            loadedContactsControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // Skipped for null, so clearing contacts only removes helpers.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public EmailsHelper CurrentEmailsHelper
        {
            get => _currentEmailsHelper;
            set
            {
                var oldValue = _currentEmailsHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Same-reference assignment returns before any disposal.
                    return;
                }

                // Set backing store to new value.
                _currentEmailsHelper = value;

                #region Remove- and Append-Logic

                // The second clause only matters for null: setting null with no EmailsHelper
                // loaded still enters, finds an empty list and removes nothing.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is EmailsHelper)) || value == null))
                {
                    var loadedEmailsControls = LoadedIControlHelpers.Where(element => element is EmailsHelper)?.ToList();
                    if (loadedEmailsControls != null && loadedEmailsControls.Any())
                    {
                        for (var i = loadedEmailsControls.Count; i-- > 0;)
                        {
                            var loadedEmailsControl = loadedEmailsControls[i];
                            // Each old e-mail helper is disposed before it leaves the collection.
                            loadedEmailsControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedEmailsControl);
                            loadedEmailsControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public TextDocumentsHelper CurrentTextDocumentsHelper
        {
            get => _currentTextDocumentsHelper;
            set
            {
                var oldValue = _currentTextDocumentsHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Reassigning the same documents helper is a no-op.
                    return;
                }

                // Set backing store to new value.
                _currentTextDocumentsHelper = value;

                #region Remove- and Append-Logic

                // This removal touches only elements that are TextDocumentsHelper. The text-editor
                // slot is managed by CurrentTextHelper.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is TextDocumentsHelper)) || value == null))
                {
                    var loadedTextDocumentsControls = LoadedIControlHelpers.Where(element => element is TextDocumentsHelper)?.ToList();
                    if (loadedTextDocumentsControls != null && loadedTextDocumentsControls.Any())
                    {
                        for (var i = loadedTextDocumentsControls.Count; i-- > 0;)
                        {
                            var loadedTextDocumentsControl = loadedTextDocumentsControls[i];
                            loadedTextDocumentsControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedTextDocumentsControl);
                            loadedTextDocumentsControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // The new documents helper becomes the only loaded TextDocumentsHelper.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public InternetHelper CurrentInternetHelper
        {
            get => _currentInternetHelper;
            set
            {
                var oldValue = _currentInternetHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // An unchanged reference returns before the collection is touched.
                    return;
                }

                // Set backing store to new value.
                _currentInternetHelper = value;

                #region Remove- and Append-Logic

                // Old internet helpers are removed by type, not by comparing them with the
                // previous field value, so any stray InternetHelper in the collection goes too.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is InternetHelper)) || value == null))
                {
                    var loadedInternetControls = LoadedIControlHelpers.Where(element => element is InternetHelper)?.ToList();
                    if (loadedInternetControls != null && loadedInternetControls.Any())
                    {
                        for (var i = loadedInternetControls.Count; i-- > 0;)
                        {
                            var loadedInternetControl = loadedInternetControls[i];
                            // A caller that still holds the replaced helper elsewhere is now
                            // holding a disposed object.
                            loadedInternetControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedInternetControl);
                            loadedInternetControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public AudiosHelper CurrentAudiosHelper
        {
            get => _currentAudiosHelper;
            set
            {
                var oldValue = _currentAudiosHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Reassigning the current audio helper returns early and keeps it alive.
                    return;
                }

                // Set backing store to new value.
                _currentAudiosHelper = value;

                #region Remove- and Append-Logic

                // Every AudiosHelper already loaded is disposed and removed before the new one is
                // appended.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is AudiosHelper)) || value == null))
                {
                    var loadedAudiosControls = LoadedIControlHelpers.Where(element => element is AudiosHelper)?.ToList();
                    if (loadedAudiosControls != null && loadedAudiosControls.Any())
                    {
                        for (var i = loadedAudiosControls.Count; i-- > 0;)
                        {
                            var loadedAudiosControl = loadedAudiosControls[i];
                            loadedAudiosControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedAudiosControl);
                            loadedAudiosControl = null;
                        }
                    }
                }

                // Null skips the append, so setting null empties the audio slot.
                if (value != null)
                {
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public VideosHelper CurrentVideosHelper
        {
            get => _currentVideosHelper;
            set
            {
                var oldValue = _currentVideosHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The same instance returns here without disposal.
                    return;
                }

                // Set backing store to new value.
                _currentVideosHelper = value;

                #region Remove- and Append-Logic

                // Matching is by type, so every element that is a VideosHelper is disposed,
                // whichever instance the field held before.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is VideosHelper)) || value == null))
                {
                    var loadedVideosControls = LoadedIControlHelpers.Where(element => element is VideosHelper)?.ToList();
                    if (loadedVideosControls != null && loadedVideosControls.Any())
                    {
                        for (var i = loadedVideosControls.Count; i-- > 0;)
                        {
                            var loadedVideosControl = loadedVideosControls[i];
                            loadedVideosControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedVideosControl);
                            loadedVideosControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // The replacement is appended after removal, keeping one VideosHelper in the
                    // collection.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public PicturesHelper CurrentPicturesHelper
        {
            get => _currentPicturesHelper;
            set
            {
                var oldValue = _currentPicturesHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Identity check: reassigning the same pictures helper changes nothing.
                    return;
                }

                // Set backing store to new value.
                _currentPicturesHelper = value;

                #region Remove- and Append-Logic

                // Example: two PicturesHelper entries loaded and null assigned; both are disposed
                // from the last to the first, and nothing is added.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is PicturesHelper)) || value == null))
                {
                    var loadedPicturesControls = LoadedIControlHelpers.Where(element => element is PicturesHelper)?.ToList();
                    if (loadedPicturesControls != null && loadedPicturesControls.Any())
                    {
                        for (var i = loadedPicturesControls.Count; i-- > 0;)
                        {
                            var loadedPicturesControl = loadedPicturesControls[i];
                            loadedPicturesControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedPicturesControl);
                            loadedPicturesControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // Only a non-null pictures helper is tracked.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public PhotosHelper CurrentPhotosHelper
        {
            get => _currentPhotosHelper;
            set
            {
                var oldValue = _currentPhotosHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The photos helper being kept is protected from disposal by this early
                    // return.
                    return;
                }

                // Set backing store to new value.
                _currentPhotosHelper = value;

                #region Remove- and Append-Logic

                // Removal runs before the append, so the new PhotosHelper is never disposed by its
                // own assignment.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is PhotosHelper)) || value == null))
                {
                    var loadedPhotosControls = LoadedIControlHelpers.Where(element => element is PhotosHelper)?.ToList();
                    if (loadedPhotosControls != null && loadedPhotosControls.Any())
                    {
                        for (var i = loadedPhotosControls.Count; i-- > 0;)
                        {
                            var loadedPhotosControl = loadedPhotosControls[i];
                            loadedPhotosControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedPhotosControl);
                            loadedPhotosControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // If the collection is null, this adds nothing and Dispose will not reach the
                    // helper.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public PhoneCallsHelper CurrentPhoneCallsHelper
        {
            get => _currentPhoneCallsHelper;
            set
            {
                var oldValue = _currentPhoneCallsHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Reassigning the same call helper returns without touching the collection.
                    return;
                }

                // Set backing store to new value.
                _currentPhoneCallsHelper = value;

                #region Remove- and Append-Logic

                // Every loaded PhoneCallsHelper is disposed and removed in reverse order of the
                // copied list.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is PhoneCallsHelper)) || value == null))
                {
                    var loadedPhoneCallsControls = LoadedIControlHelpers.Where(element => element is PhoneCallsHelper)?.ToList();
                    if (loadedPhoneCallsControls != null && loadedPhoneCallsControls.Any())
                    {
                        for (var i = loadedPhoneCallsControls.Count; i-- > 0;)
                        {
                            var loadedPhoneCallsControl = loadedPhoneCallsControls[i];
                            loadedPhoneCallsControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedPhoneCallsControl);
                            loadedPhoneCallsControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // The new call helper is added as the single PhoneCallsHelper.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public CallLogsHelper CurrentCallLogsHelper
        {
            get => _currentCallLogsHelper;
            set
            {
                var oldValue = _currentCallLogsHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The same call-log helper returns early and keeps its place in the
                    // collection.
                    return;
                }

                // Set backing store to new value.
                _currentCallLogsHelper = value;

                #region Remove- and Append-Logic

                // Removal is by runtime type, so only CallLogsHelper entries are affected here.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is CallLogsHelper)) || value == null))
                {
                    var loadedCallLogsControls = LoadedIControlHelpers.Where(element => element is CallLogsHelper)?.ToList();
                    if (loadedCallLogsControls != null && loadedCallLogsControls.Any())
                    {
                        for (var i = loadedCallLogsControls.Count; i-- > 0;)
                        {
                            var loadedCallLogsControl = loadedCallLogsControls[i];
                            loadedCallLogsControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedCallLogsControl);
                            loadedCallLogsControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // Null clears the call-log slot without adding anything.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public PhoneHelper CurrentPhoneHelper
        {
            get => _currentPhoneHelper;
            set
            {
                var oldValue = _currentPhoneHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // Reassigning the same phone helper is a no-op.
                    return;
                }

                // Set backing store to new value.
                _currentPhoneHelper = value;

                #region Remove- and Append-Logic

                // Old PhoneHelper entries are disposed before the new one appears, so the two
                // never both sit in the collection.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is PhoneHelper)) || value == null))
                {
                    var loadedPhoneControls = LoadedIControlHelpers.Where(element => element is PhoneHelper)?.ToList();
                    if (loadedPhoneControls != null && loadedPhoneControls.Any())
                    {
                        for (var i = loadedPhoneControls.Count; i-- > 0;)
                        {
                            var loadedPhoneControl = loadedPhoneControls[i];
                            loadedPhoneControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedPhoneControl);
                            loadedPhoneControl = null;
                        }
                    }
                }

                if (value != null)
                {
                    // The new phone helper becomes the single PhoneHelper in the collection.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public DSymbolAreaHelper CurrentDSymbolAreaHelper
        {
            get => _currentDSymbolAreaHelper;
            set
            {
                var oldValue = _currentDSymbolAreaHelper;

                // Don't set if new value is the same as old value.
                if (ReferenceEquals(oldValue, value))
                {
                    // The current symbol-area helper is kept alive when it is reassigned.
                    return;
                }

                // Set backing store to new value.
                _currentDSymbolAreaHelper = value;

                #region Remove- and Append-Logic

                // Same dispose-then-append replacement as the other helper slots, applied to every
                // element that is a DSymbolAreaHelper.
                if (LoadedIControlHelpers != null && ((LoadedIControlHelpers.Any(element => element is DSymbolAreaHelper)) || value == null))
                {
                    var loadedIControlHelpersOpened = LoadedIControlHelpers.Where(element => element is DSymbolAreaHelper)?.ToList();
                    if (loadedIControlHelpersOpened != null && loadedIControlHelpersOpened.Any())
                    {
                        for (var i = loadedIControlHelpersOpened.Count; i-- > 0;)
                        {
                            var loadedIControlHelperOpened = loadedIControlHelpersOpened[i];
                            loadedIControlHelperOpened.Dispose();
                            LoadedIControlHelpers.Remove(loadedIControlHelperOpened);
                            loadedIControlHelperOpened = null;
                        }
                    }
                }

                if (value != null)
                {
                    // Null leaves the symbol area without a tracked helper.
                    LoadedIControlHelpers?.Add(value);
                }

                #endregion Remove- and Append-Logic
            }
        }

        /// <inheritdoc/>
        public event EventHandler<PropertyValueChangedEventArgs<PluginExecutionState>> CurrentShiftKeyStateChanged;

        /// <inheritdoc/>
        public PluginExecutionState CurrentShiftKeyState
        {
            get => _currentShiftKeyState;
            set
            {
                var oldValue = _currentShiftKeyState;

                // Don't set and fire event if new value is the same as old value.
                if (oldValue == value)
                {
                    // PluginExecutionState values are compared with ==, so reassigning the current
                    // state raises nothing.
                    return;
                }

                // Set backing store to new value.
                _currentShiftKeyState = value;

                // Fire changed event.
                OnCurrentShiftKeyStateChanged(oldValue, value);
            }
        }

        /// <summary>
        /// shift key state changed.
        /// </summary>
        /// <param name="oldValue">旧值.</param>
        /// <param name="newValue">新的价值.</param>
        private void OnCurrentShiftKeyStateChanged(PluginExecutionState oldValue, PluginExecutionState newValue)
        {
            // Both values are passed, so subscribers can tell a step from OneTime to Blocked apart
            // from one from Disabled to Blocked.
            var args = new PropertyValueChangedEventArgs<PluginExecutionState>(oldValue, newValue);
            RaiseCurrentShiftKeyStateChanged(args);
        }

        /// <summary>
        /// Fires the CurrentShiftKeyStateChanged event (if it is not null).
        /// </summary>
        /// <param name="currentShiftKeyStateChangedEventArgs">The new property value</param>
        private void RaiseCurrentShiftKeyStateChanged(
            PropertyValueChangedEventArgs<PluginExecutionState> currentShiftKeyStateChangedEventArgs = null)
        {
            // Handlers get null args only when this is called without an argument. The caller
            // above always passes a built instance.
            CurrentShiftKeyStateChanged?.Invoke(this, currentShiftKeyStateChangedEventArgs);
        }

        /// <inheritdoc/>
        public void SetCurrentShiftKeyState(PluginExecutionState requiredShiftKeyState)
        {
            // Goes through the property, so direct requests also get the equality check and the
            // change event.
            CurrentShiftKeyState = requiredShiftKeyState;
        }

        /// <inheritdoc/>
        public void IncrementCurrentShiftKeyState()
        {
            // Each call cycles Disabled → OneTime → Blocked → Disabled. A text control's lower case
            // (Deactivated, Idle, Normal) steps as Disabled, its sentence start (Activated, Dormant,
            // Running) as OneTime. Any other state is left unchanged.
            switch (CurrentShiftKeyState)
            {
                case PluginExecutionState.Disabled:
                case PluginExecutionState.Deactivated:
                case PluginExecutionState.Idle:
                case PluginExecutionState.Normal:
                    // Example: from Idle the result is OneTime, and the event reports Idle as the
                    // old value.
                    SetCurrentShiftKeyState(PluginExecutionState.OneTime);
                    break;

                case PluginExecutionState.OneTime:
                case PluginExecutionState.Activated:
                case PluginExecutionState.Dormant:
                case PluginExecutionState.Running:
                    SetCurrentShiftKeyState(PluginExecutionState.Blocked);
                    break;

                case PluginExecutionState.Blocked:
                    // Starting at Disabled, three calls give OneTime, Blocked and Disabled,
                    // raising one event each.
                    SetCurrentShiftKeyState(PluginExecutionState.Disabled);
                    break;

                default:
                    // Returning here skips SetCurrentShiftKeyState, so no change event fires
                    // either.
                    return;
            }
        }

        /// <inheritdoc/>
        public void ResetShiftStatus()
        {
            // The reset raises one last change event, if the state was not already Disabled, while
            // subscribers are still attached.
            SetCurrentShiftKeyState(PluginExecutionState.Disabled);
            // Assigning null detaches every subscriber. Later shift changes go unheard until
            // handlers subscribe again.
            CurrentShiftKeyStateChanged = null;
        }

        /// <inheritdoc/>
        public event EventHandler ClickSimulationPropertiesChanged;

        /// <inheritdoc/>
        public event EventHandler<PropertyValueChangedEventArgs<bool>> IsDeviceControlSimulatingClickChanged;

        /// <inheritdoc/>
        public ClickTypes LastSelectedClickType
        {
            get => _lastSelectedClickType;
            protected set
            {
                var oldValue = _lastSelectedClickType;
                // Stored without any event. SetLastClickSimulationProperties raises
                // ClickSimulationPropertiesChanged for the toolbar pair instead.
                _lastSelectedClickType = value;
            }
        }

        /// <inheritdoc/>
        public ClickExecutionModes LastSelectedClickExecutionMode
        {
            get => _lastSelectedClickExecutionMode;

            protected set
            {
                var oldvalue = _lastSelectedClickExecutionMode;
                _lastSelectedClickExecutionMode = value;
            }
        }

        /// <inheritdoc/>
        public PluginExecutionState CurrentSimulatedClickState
        {
            get => _currentSimulatedClickState;

            protected set
            {
                var oldvalue = _currentSimulatedClickState;
                // Stored without an equality check or event, unlike
                // IsDeviceControlSimulatingClick.
                _currentSimulatedClickState = value;
            }
        }

        /// <inheritdoc/>
        public bool IsDeviceControlSimulatingClick
        {
            get => _isDeviceControlSimulatingClick;

            protected set
            {
                var oldValue = _isDeviceControlSimulatingClick;

                // Don't set and fire event if new value is the same as old value.
                if (_isDeviceControlSimulatingClick == value)
                {
                    // Only a real switch between false and true raises
                    // IsDeviceControlSimulatingClickChanged.
                    return;
                }

                // Set backing store to new value.
                _isDeviceControlSimulatingClick = value;

                // Fire changed event.
                OnIsDeviceControlSimulatingClick(oldValue, value);
            }
        }

        /// <summary>
        /// 设置当前点击模拟状态.
        /// </summary>
        /// <param name="simulatedClickState">Simulated click state.</param>
        private void SetCurrentSimulatedClickState(PluginExecutionState simulatedClickState)
        {
            // Every simulated-click transition in ManageClickSimulation and ResetClickStatus goes
            // through here.
            CurrentSimulatedClickState = simulatedClickState;
        }

        /// <inheritdoc/>
        public void ManageClickSimulation(ClickTypes requestedClickType, AdvancedPluginExecutionModes requestedClickExecutionMode)
        {
            if (!ConsoleLinker.Instance.EyeTrackerActivated)
            {
                // Returns while the eye tracker is off, so the state, the last click type and the
                // events all stay as they were.
                return;
            }

            // Abort previous click simulation.
            if (IsDeviceControlSimulatingClick)
            {
                // A running simulation is stopped first. This also detaches the end handler, so
                // the new request starts with no command active.
                AbortClickSimulation();
            }

            // Set click simulation state according to validated button selection.
            switch (requestedClickExecutionMode)
            {
                // Explicit modes set the state directly and ignore the current one. Modes outside
                // these four cases leave CurrentSimulatedClickState unchanged.
                case AdvancedPluginExecutionModes.Deactivate:
                    SetCurrentSimulatedClickState(PluginExecutionState.Disabled);
                    break;

                case AdvancedPluginExecutionModes.Activate:
                    SetCurrentSimulatedClickState(PluginExecutionState.OneTime);
                    break;

                case AdvancedPluginExecutionModes.Block:
                    SetCurrentSimulatedClickState(PluginExecutionState.Blocked);
                    break;

                case AdvancedPluginExecutionModes.Change:
                    // Change cycles the state only when the same click type is chosen again.
                    // LastSelectedClickType still holds the previous choice here, because it is
                    // updated after this switch.
                    if (LastSelectedClickType == requestedClickType)
                    {
                        // Example: left click chosen three times in Change mode goes
                        // Disabled→OneTime, OneTime→Blocked, then Blocked→Disabled, and the third
                        // call ends the simulation below. Any other state falls through unchanged.
                        switch (CurrentSimulatedClickState)
                        {
                            case PluginExecutionState.Disabled:
                                SetCurrentSimulatedClickState(PluginExecutionState.OneTime);
                                break;

                            case PluginExecutionState.OneTime:
                                SetCurrentSimulatedClickState(PluginExecutionState.Blocked);
                                break;

                            case PluginExecutionState.Blocked:
                                SetCurrentSimulatedClickState(PluginExecutionState.Disabled);
                                break;
                        }
                    }
                    else
                    {
                        // A different click type restarts at OneTime, whatever the previous state
                        // was.
                        SetCurrentSimulatedClickState(PluginExecutionState.OneTime);
                    }

                    break;
            }

            // Set last selected click type.
            LastSelectedClickType = requestedClickType;

            // Exit if button was set to deselect.
            if (CurrentSimulatedClickState == PluginExecutionState.Disabled)
            {
                // Returns before any command is built, so a Disabled state sends nothing to
                // ConsoleLinker. The abort also clears IsDeviceControlSimulatingClick and the end
                // handler.
                AbortClickSimulation();
                return;
            }

            // Set required arguments for universal click command.
            var isBlocked = CurrentSimulatedClickState == PluginExecutionState.Blocked;
            // OneTime gives isBlocked false and Blocked gives true. This flag travels with the
            // command string.
            var requestedClickString = string.Empty;

            // Maps the click type to the command name ConsoleLinker receives. For example,
            // DoubleLeftClick becomes doubleClick.
            switch (requestedClickType)
            {
                case ClickTypes.RightClick:
                    requestedClickString = "rightClick";
                    break;

                case ClickTypes.LeftClick:
                    requestedClickString = "leftClick";
                    break;

                case ClickTypes.DoubleLeftClick:
                    requestedClickString = "doubleClick";
                    break;

                case ClickTypes.LongLeftClick:
                    requestedClickString = "leftLongClick";
                    break;
            }

            // Register in case of one time click mode.
            if (CurrentSimulatedClickState == PluginExecutionState.OneTime)
            {
                // Removing before adding keeps a single subscription however often this runs. The
                // handler resets the state to Disabled once the one click finishes. Blocked mode
                // does not subscribe, so it stays active until it is aborted or changed.
                ConsoleLinker.Instance.ClickSimulationEnded -= ConsoleLinkerInstance_ClickSimulationEnded;
                ConsoleLinker.Instance.ClickSimulationEnded += ConsoleLinkerInstance_ClickSimulationEnded;
            }

            // Start simulating click by pressing button.
            ConsoleLinker.Instance.SetEyeTrackerPluginCellSelectedCommand(requestedClickString, isBlocked);
            // Set after the command is sent. Because any earlier simulation was aborted above,
            // this normally flips false to true and raises the change event.
            IsDeviceControlSimulatingClick = true;
        }

        // Resets data after click simulation has ended.
        private void ConsoleLinkerInstance_ClickSimulationEnded(object sender, EventArgs e)
        {
            // Runs when ConsoleLinker reports that the one-time click finished. It detaches itself
            // and returns the state to Disabled.
            ResetClickStatus();
        }

        /// <inheritdoc/>
        public void ResetClickStatus()
        {
            // Abort runs first, so the end handler is detached and the flag cleared before the
            // state returns to Disabled.
            AbortClickSimulation();
            SetCurrentSimulatedClickState(PluginExecutionState.Disabled);
        }

        /// <inheritdoc/>
        public void AbortClickSimulation()
        {
            // For a standard event, removing a handler that is not attached does nothing, so
            // repeated calls leave no subscription behind.
            ConsoleLinker.Instance.ClickSimulationEnded -= ConsoleLinkerInstance_ClickSimulationEnded;
            ConsoleLinker.Instance.AbortAutoClickCommand();
            // Cleared after the abort command, raising the change event only if a simulation was
            // marked active.
            IsDeviceControlSimulatingClick = false;
        }

        /// <inheritdoc/>
        public void SetLastClickSimulationProperties(ClickTypes clickType, ClickExecutionModes clickExecutionMode)
        {
            // Stores the toolbar's selection without touching CurrentSimulatedClickState or
            // ConsoleLinker.
            LastSelectedClickType = clickType;
            LastSelectedClickExecutionMode = clickExecutionMode;

            // Raised with null EventArgs after both values are stored, so handlers read the
            // updated pair together.
            ClickSimulationPropertiesChanged?.Invoke(this, null);
        }

        /// <inheritdoc/>
        public void SetIsDeviceControlSimulatingClick(bool isActive)
        {
            // The property's equality check still suppresses the event when the flag already has
            // this value.
            IsDeviceControlSimulatingClick = isActive;
        }

        /// <summary>
        /// Fires the IsDeviceControlSimulatingClickChanged event (if it is not null).
        /// </summary>
        /// <param name="IsDeviceControlSimulatingClickChangedEventArgs">The new property value.</param>
        private void RaiseIsDeviceControlSimulatingClick(PropertyValueChangedEventArgs<bool> IsDeviceControlSimulatingClickChangedEventArgs = null)
        {
            // Null-conditional raise. The args are null only if this is called without an
            // argument.
            IsDeviceControlSimulatingClickChanged?.Invoke(this, IsDeviceControlSimulatingClickChangedEventArgs);
        }

        /// <summary>
        /// 当设备控制模拟点击时.
        /// </summary>
        /// <param name="oldValue">旧值.</param>
        /// <param name="newValue">The new value.</param>
        private void OnIsDeviceControlSimulatingClick(bool oldValue, bool newValue)
        {
            // Builds the args from the flag's values captured before and after the change.
            var args = new PropertyValueChangedEventArgs<bool>(oldValue, newValue);
            RaiseIsDeviceControlSimulatingClick(args);
        }

        /// <inheritdoc/>
        public object LastFileSelected { get; set; }

        /// <inheritdoc/>
        public string CurrentPointerDeviceType { get; set; }

        /// <inheritdoc/>
        public Point CurrentGridPointerCoordinates
        {
            get => _currentGridPointerCoordinates;
            set
            {
                // The point (-1, -1) is skipped, so the coordinates last stored stay in place.
                if (value == new Point(-1, -1))
                {
                    return;
                }

                _currentGridPointerCoordinates = value;
            }
        }

        /// <inheritdoc/>
        public ShapeContainer PreviousShapeCont
        {
            get => previousShapeContainer;
            set => previousShapeContainer = value;
        }

        /// <inheritdoc/>
        public bool IsShapeContChanged(ShapeContainer shapeCont)
        {
            // If the next and previous positions are the same, don't do anything
            if (shapeCont == PreviousShapeCont)
                return false;

            // If the previous container is empty, set the position of this one and notify
            if (PreviousShapeCont == null)
            {
                // The first container seen is only recorded and reported as unchanged, since there
                // is nothing to compare it with.
                PreviousShapeCont = shapeCont;
                return false;
            }

            // Set the current container position and notify
            PreviousShapeCont = shapeCont;
            // Example: calls with A, A and B return false (first seen), false (same) and true
            // (switch), and B becomes the stored container.
            return true;
        }

        /// <inheritdoc/>
        public void StartListeningForKeyUp()
        {
            // Unsubscribing first keeps a single subscription when this runs more than once, as it
            // does from the constructor and from later callers.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                // Each keyboard message string goes to the player view model.
                // AppViewModel.App.PlayerVM is read when the message arrives, not when
                // subscribing.
                AppViewModel.App.PlayerVM.OnKeyPressed(args);
            });

            // After this service's handler is in place, the app starts its own key-up listening.
            AppViewModel.App.StartListeningForKeyUp();
        }

        /// <inheritdoc/>
        public void StopListeningForKeyUp()
        {
            // Removes this service's MessagingCenter handler before asking the app to stop
            // listening.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            AppViewModel.App.StopListeningForKeyUp();
        }

        /// <inheritdoc/>
        public bool IsToolbarOpen { get; set; }

        #region Dispose Logic

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue guard makes repeated Dispose calls do nothing, including
            // ResetPlayerService after an earlier Dispose.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // 释放资料管理对象
                    StopListeningForKeyUp();
                    // Helpers are disposed one by one before the collections are cleared. The
                    // Clear below only drops entries this loop left, such as null entries or
                    // entries after an exception.
                    disposeLoadedIControlHelpers();
                    // The background controls are disposed on the main thread, possibly after
                    // Dispose has returned.
                    DisposeLoadedBackgroundOperationIControls();
                    // Content managers are only cleared, not disposed.
                    CurrentContentManagers?.Clear();
                    LoadedIControlHelpers?.Clear();
                    // The shift reset raises a final change event and then drops every shift
                    // subscriber.
                    ResetShiftStatus();
                    // The click reset aborts any running simulation through ConsoleLinker and sets
                    // the simulated state to Disabled.
                    ResetClickStatus();
                }

                // Set whether or not disposing is true, so any later Dispose call does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(disposing) method
            Dispose(true);
            // Tells the runtime not to finalize this object, since cleanup has already run.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose Logic

        #region Helpers

        /// <summary>
        /// Disposes the loaded i controls.
        /// </summary>
        /// <returns><c>true</c> if loaded helpers were disposed, <c>false</c> otherwise.</returns>
        private bool disposeLoadedIControlHelpers()
        {
            // The result is true only when the collection had items and the loop finished without
            // an exception. A null or empty collection gives false.
            var returnValue = false;
            try
            {
                if (LoadedIControlHelpers != null && LoadedIControlHelpers.Any())
                {
                    // Walking from the end keeps the indices of unvisited items valid while items
                    // are removed.
                    for (var i = LoadedIControlHelpers.Count; i-- > 0;)
                    {

                        var loadedIControl = LoadedIControlHelpers[i];
                        // Null entries are skipped and stay in the collection.
                        if (loadedIControl != null)
                        {
                            loadedIControl.Dispose();
                            LoadedIControlHelpers.Remove(loadedIControl);
                            loadedIControl = null;
                        }
                    }

                    returnValue = true;
                }
            }
            catch (Exception)
            {
                // An exception from any helper's Dispose stops the loop, leaves the remaining
                // helpers in place and is reported only as false.
                returnValue = false;
            }

            return returnValue;
        }

        /// <inheritdoc/>
        public void DisposeLoadedBackgroundOperationIControls()
        {
            // Null or empty collections return at once.
            if (LoadedBackgroundOperationIControls == null || !LoadedBackgroundOperationIControls.Any())
            {
                return;
            }

            foreach (var loadedBackgroundIControl in LoadedBackgroundOperationIControls)
            {
                if (loadedBackgroundIControl is IDisposable disposableIControls)
                {
                    // Each Dispose is queued to the main thread rather than run here, so the
                    // controls may still be undisposed when this method returns.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The pattern variable is scoped to one iteration, so each queued call
                        // disposes its own control.
                        disposableIControls.Dispose();
                    });
                }
            }

            // The queued calls hold their own references, so clearing the collection now does not
            // stop them. Clearing inside the foreach would throw.
            LoadedBackgroundOperationIControls.Clear();
        }
        #endregion Helpers
    }
}
