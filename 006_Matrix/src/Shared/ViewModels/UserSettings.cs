/*
 * Holds one user's settings as a bindable object. Each setter stores a new value and raises
 * PropertyChanged, and most skip the work when the value is unchanged. Several setters also drive
 * other parts of the app: the eye tracker, the AI service, the text-to-speech engine and the
 * remote-control button sets. Some setters feed others in a chain: CurrentScanMode sets
 * SelectedScanMode, which remaps the sensor buttons; GridInteractionType sets
 * SelectedGridInteractionType, which starts or stops tracking; CurrentHomeDevice picks a
 * CurrentRemoteControl, which loads its buttons. Members marked JsonIgnore are left out of JSON
 * serialization and hold working state such as selections and acquisition progress. Contact and
 * favorite-website changes are broadcast through MessagingCenter with the item and its list index.
 */
using Autofac;
using Matrix.Shared.Extensions;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.MatrixAI;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Resources;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.UirtServiceHelperClasses;
using Matrix.Shared.Utility.VoiceForPurpose;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPopupLayout.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Color = Xamarin.Forms.Color;
using Exception = System.Exception;
using Matrix.Services;

namespace Matrix.Shared.ViewModels
{
    public class UserSettings : BaseUserSettings
    {
        #region Fields

        #region Touch and Long touch

        private bool _isTouchOverloadActive;

        #region Touch Overload

        /// <summary>
        /// Starts at three touches. The setter accepts any int and does no range check, so
        /// consumers must handle zero or negative values themselves.
        /// </summary>
        private int _maxTouchThreshold = 3;
        private bool _isLongTouchActive;
        private bool _isTouchAndMouseAudioFeedbackEnabled;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value, separately from
        /// _selectedScanMode. The two fields only agree after CurrentScanMode is assigned, because
        /// that setter copies the enum's name into SelectedScanMode.
        /// </summary>
        private Matrix.Shared.Enums.CellsScanModeEnum _currentScanMode;

        #endregion Touch Overload

        #region Long touch

        /// <summary>
        /// Default idle times for touch overload and long touch. They are plain doubles with no
        /// range check in their setters.
        /// </summary>
        private double _touchOverloadIdleTime = 1;
        private double _longTouchIdleTime = 4;
        private AutoSelectionShape _selectedLongTouchAnimation = AutoSelectionShape.CircleCompletion;
        private int _longTouchAnimationFillingPercentage = 50;
        /// <summary>
        /// A float, so its setter skips a change only when the new value equals this one exactly.
        /// </summary>
        private float _longTouchDurationSeconds = 1.5f;

        #endregion Long touch

        #endregion Touch and Long touch

        #region Autoscan

        /// <summary>
        /// Colors are stored as ARGB hex strings. Setting either one also makes sure
        /// OcularParameters has an instance.
        /// </summary>
        private string _preselectionColor = "#FFFBA026";
        private string _selectionColor = "#FF41A85F";
        /// <summary>
        /// The scan mode is stored as the enum member's name rather than the enum. This is because
        /// UpdateAccessibilityButtonActionValue matches it against nameof values.
        /// </summary>
        private string _selectedScanMode = CellsScanModeEnum.Sequential.ToString();
        private int _scanGroupCount = 1;
        private double _scanTick = 1.0;
        /// <summary>
        /// Typed as object and starting as a boxed false. Its setter therefore compares by
        /// reference: two separately boxed equal values count as a change.
        /// </summary>
        private object _scanEngineMode = false;
        private bool _isManualScanAudioFeedbackEnabled;
        private bool _isAutoScanAudioFeedbackEnabled;

        #endregion Autoscan

        #region Accessibility buttons

        /// <summary>
        /// Default sensor mapping for sequential scanning: F1, F2, F3 and Space move up, down, back
        /// and forward, and Enter selects. The auto-scan and eye-tracking selection buttons also
        /// carry Select, on Enter and Space.
        /// </summary>
        private AccessibilityButton _sensorUpButton = new AccessibilityButton { ButtonName = "SensorUpButton", ButtonKeyValue = "F1", ActionValue = AccessibilityButtonAction.CellUpward };
        private AccessibilityButton _sensorDownButton = new AccessibilityButton { ButtonName = "SensorDownButton", ButtonKeyValue = "F2", ActionValue = AccessibilityButtonAction.CellDownward };
        private AccessibilityButton _sensorLeftButton = new AccessibilityButton { ButtonName = "SensorLeftButton", ButtonKeyValue = "F3", ActionValue = AccessibilityButtonAction.CellBackward };
        private AccessibilityButton _sensorRightButton = new AccessibilityButton { ButtonName = "SensorRightButton", ButtonKeyValue = "Space", ActionValue = AccessibilityButtonAction.CellForward };
        private AccessibilityButton _sensorSelectButton = new AccessibilityButton { ButtonName = "SensorSelectButton", ButtonKeyValue = "Enter", ActionValue = AccessibilityButtonAction.Select };
        private AccessibilityButton _sensorAutoScanSelectionButton = new AccessibilityButton { ButtonName = "SensorAutoScanSelectionButton", ButtonKeyValue = "Enter", ActionValue = AccessibilityButtonAction.Select };
        private AccessibilityButton _sensorEyeTrackingSelectionButton = new AccessibilityButton { ButtonName = "SensorEyeTrackingSelectionButton", ButtonKeyValue = "Space", ActionValue = AccessibilityButtonAction.Select };
        /// <summary>
        /// The three service buttons start with an empty key and no action assigned.
        /// UpdateAccessibilityButtonActionValue has cases for them that change nothing, so their
        /// actions come only from elsewhere.
        /// </summary>
        private AccessibilityButton _sensorServiceButton1 = new AccessibilityButton { ButtonName = "SensorServiceButton1", ButtonKeyValue = "" };
        private AccessibilityButton _sensorServiceButton2 = new AccessibilityButton { ButtonName = "SensorServiceButton2", ButtonKeyValue = "" };
        private AccessibilityButton _sensorServiceButton3 = new AccessibilityButton { ButtonName = "SensorServiceButton3", ButtonKeyValue = "" };

        #endregion Accessibility buttons

        #region Eyetracking

        /// <summary>
        /// Kept as the enum member's name. The setter compares it with Tracker's name to decide
        /// whether to start or stop the eye tracker.
        /// </summary>
        private string _selectedGridInteractionType = GridInteractionType.TouchAndMouse.ToString();        

        private bool _isEyeTrackingAudioFeedbackEnabled;
        private bool _isCellZoomActive;
        private bool _readCellContent;
        private Aspect _aspectList;
        private Aspect _imageAspect;

        #endregion Eyetracking

        #region AI

        /// <summary>
        /// Starting model level. Later changes are forwarded to the AI service by the AIModelLevel
        /// setter.
        /// </summary>
        private AIModelLevel aImodelLevel = AIModelLevel.AILevel3;
        private OcularParameters _ocularParameters;

        #endregion

        #region Voice

        /// <summary>
        /// The brand is kept both as a name string and as an enum. The enum field starts at its
        /// zero value regardless of the string's default, and only the enum setter updates the
        /// string.
        /// </summary>
        private string _selectedTtsBrand = TTSBrandsEnum.System.ToString();
        private TTSBrandsEnum _selectedTtsBrandEnum;
        private int _voiceSpeed = 80;
        private int _voiceBoost = 1;
        private TTSVoiceInfo _currentUserTtsVoice;
        private VoiceForPurposeVoiceInfo _currentVoiceForPurposeVoiceInfo;
        private AutoTTSType _autoTTSSelected;

        #endregion Voice

        #region Email Settings

        /// <summary>
        /// When this is null, IsEmailSettingsConfigured is false. The EmailSettings setter keeps
        /// that flag in step with this field.
        /// </summary>
        private EMailSettings _emailSettings;
        [JsonIgnore]
        private bool _isEmailSettingsConfigured;
        [JsonIgnore]
        private bool _EmailAuthenticationResult;

        #endregion Email Settings

        #region Navigator settings

        private string _favoriteSearchEngine = "Google";
        private string _homePage = "https://www.google.com/";
        private WebsitesInfo _currentWebsite;
        private ObservableCollection<WebsitesInfo> _favoriteWebsites;
        private ObservableCollection<WebsitesInfo> _mobileWebsites;
        private ObservableCollection<WebsitesInfo> _webFilters;
        private AccessMode _selectedWebFiltersAccessMode;

        #endregion Navigator settings

        #region Content Creator Gestual Settings

        private string _currentWord;
        private string _currentAlias;
        /// <summary>
        /// Starts as an empty alias rather than null, so the alias editor has an object to bind to
        /// before anything is selected.
        /// </summary>
        private UserAlias _selectedUserAlias = new UserAlias();
        private ObservableCollection<string> _userPhrases;
        private string _selectedUserPhrases;

        /// <summary>
        /// Replaced in the constructor by the language matching the current culture.
        /// </summary>
        private Language _userPredictionLanguage = Language.English;

        #endregion Content Creator Gestual Settings

        #region Symbols settings

        private string _favoriteSymbolBrand = SymbolsBrandsEnum.SymbolStix.ToString();

        #endregion Symbols settings

        #region Home Settings

        private List<GenericDeviceItem> _buttonsList;
        private bool _canAddRemote = false;
        private string _promptMessage;
        private bool _isAcquiring;
        private bool _isAcquired;
        private RemoteControl _currentRemoteControl;
        private HomeDevice _currentHomeDevice;
        /// <summary>
        /// The default emitter, which is copied onto every remote created by AddRemoteControl.
        /// </summary>
        private EmitterDevice _selectedOutputDevice = new EmitterDevice() { EmitterType = EmittersEnum.UsbUirt };
        private GenericDeviceItem _selectedDeviceButton;
        /// <summary>
        /// Placeholder values shown before any code acquisition. They are strings because the UI
        /// binds to them as text.
        /// </summary>
        private string _acquiredCode = "No code available";
        private string _frequency = "0";
        private string _progress = "0";
        private Color _progressColor = Color.Transparent;
        private string _quality = "0";

        /// <summary>
        /// Looked up in the application resources by the constructor. LoadButtonCode and
        /// OnAcquiringComplete use it to translate the no-code placeholder and the ready prompt.
        /// </summary>
        [JsonIgnore]
        private TranslateConverter translateConverter;

        #endregion Home Settings

        #region Contacts

        private UserContact _currentUserContact;
        private ObservableCollection<UserContact> _userContactsList;
        private bool usePhone;

        #endregion Contacts

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised by EmailAuthenticate, one or the other, depending on EmailAuthenticationResult
        /// after the attempt.
        /// </summary>
        public event EventHandler EmailConnectionCompleted;
        public event EventHandler EmailConnectionFailed;

        #endregion Events

        #region Properties

        #region Touch and Long touch

        #region Touch Overload   

        public bool IsTouchOverloadActive
        {
            get => _isTouchOverloadActive;
            set
            {
                if (_isTouchOverloadActive == value)
                {
                    return;
                }

                _isTouchOverloadActive = value;
                OnPropertyChanged(nameof(IsTouchOverloadActive));
            }
        }

        public int MaxTouchThreshold
        {
            get => _maxTouchThreshold;
            set
            {
                if (_maxTouchThreshold == value)
                {
                    return;
                }

                _maxTouchThreshold = value;
                OnPropertyChanged(nameof(MaxTouchThreshold));
            }
        }

        public double TouchOverloadIdleTime
        {
            get => _touchOverloadIdleTime;
            set
            {
                if (TouchOverloadIdleTime == value)
                {
                    return;
                }

                _touchOverloadIdleTime = value;
                OnPropertyChanged(nameof(TouchOverloadIdleTime));
            }
        }

        #endregion Touch Overload

        #region Long touch

        public bool IsLongTouchActive
        {
            get => _isLongTouchActive;
            set
            {
                if (_isLongTouchActive == value)
                {
                    return;
                }

                _isLongTouchActive = value;
                OnPropertyChanged(nameof(IsLongTouchActive));
            }
        }

        public double LongTouchIdleTime
        {
            get => _longTouchIdleTime;
            set
            {
                if (_longTouchIdleTime == value)
                {
                    return;
                }

                _longTouchIdleTime = value;
                OnPropertyChanged(nameof(LongTouchIdleTime));
            }
        }

        public AutoSelectionShape SelectedLongTouchAnimation
        {
            get => _selectedLongTouchAnimation;
            set
            {
                if (_selectedLongTouchAnimation == value)
                {
                    return;
                }

                _selectedLongTouchAnimation = value;
                OnPropertyChanged(nameof(SelectedLongTouchAnimation));
            }
        }

        public int LongTouchAnimationFillingPercentage
        {
            get => _longTouchAnimationFillingPercentage;
            set
            {
                if (_longTouchAnimationFillingPercentage == value)
                {
                    return;
                }

                _longTouchAnimationFillingPercentage = value;
                OnPropertyChanged(nameof(LongTouchAnimationFillingPercentage));
            }
        }

        public float LongTouchDurationSeconds
        {
            get => _longTouchDurationSeconds;
            set
            {
                if (_longTouchDurationSeconds == value)
                {
                    return;
                }

                _longTouchDurationSeconds = value;
                OnPropertyChanged(nameof(LongTouchDurationSeconds));
            }
        }

        #endregion Long touch

        public bool IsTouchAndMouseAudioFeedbackEnabled
        {
            get => _isTouchAndMouseAudioFeedbackEnabled;
            set
            {
                if (_isTouchAndMouseAudioFeedbackEnabled == value)
                {
                    return;
                }

                _isTouchAndMouseAudioFeedbackEnabled = value;
                OnPropertyChanged(nameof(IsTouchAndMouseAudioFeedbackEnabled));
            }
        }

        #endregion Touch and Long touch

        #region Autoscan

        public string PreselectionColor
        {
            get => _preselectionColor;
            set
            {
                if (_preselectionColor == value)
                {
                    return;
                }

                _preselectionColor = value;
                OnPropertyChanged(nameof(PreselectionColor));
                // Only ensures OcularParameters exists. An existing instance is kept as it is, and
                // this setter does not copy the color into it.
                InstanceOcularParameters();
            }
        }

        public string SelectionColor
        {
            get => _selectionColor;
            set
            {
                if (_selectionColor == value)
                {
                    return;
                }

                _selectionColor = value;
                OnPropertyChanged(nameof(SelectionColor));
                InstanceOcularParameters();
            }
        }

        public string SelectedScanMode
        {
            get => _selectedScanMode;
            set
            {
                if (_selectedScanMode == value)
                {
                    return;
                }

                _selectedScanMode = value;
                OnPropertyChanged(nameof(SelectedScanMode));
                // Remaps the sensor buttons' actions to the new mode, then rebuilds
                // AccessibilityButtonsList. For example, with RowColumn the up and left buttons
                // both step a row backward, and down and right step a row forward.
                this.UpdateAccessibilityButtonActionValue();
            }
        }

        public CellsScanModeEnum CurrentScanMode
        {
            get => _currentScanMode;
            set
            {
                if (_currentScanMode == value)
                {
                    return;
                }

                _currentScanMode = value;
                // Assigning the string triggers the button remapping before this property's own
                // notification goes out. Listeners on CurrentScanMode therefore see buttons that
                // already match the new mode.
                SelectedScanMode = value.ToString();
                OnPropertyChanged(nameof(CurrentScanMode));
            }
        }

        public int ScanGroupCount
        {
            get => _scanGroupCount;
            set
            {
                if (_scanGroupCount == value)
                {
                    return;
                }

                _scanGroupCount = value;
                // Pushes the new span to the movement and service buttons before notifying. For
                // example, ScanGroupCount 3 sets ItemsSpan to 3 on those seven buttons and then
                // reloads the button list.
                this.UpdateSensorButtonStep(value);
                OnPropertyChanged(nameof(ScanGroupCount));
            }
        }

        public double ScanTick
        {
            get => _scanTick;
            set
            {
                if (_scanTick == value)
                {
                    return;
                }

                _scanTick = value;
                OnPropertyChanged(nameof(ScanTick));
            }
        }

        public object ScanEngineMode
        {
            get => _scanEngineMode;
            set
            {
                if (_scanEngineMode == value)
                {
                    return;
                }

                _scanEngineMode = value;
                OnPropertyChanged(nameof(ScanEngineMode));
            }
        }

        public bool IsManualScanAudioFeedbackEnabled
        {
            get => _isManualScanAudioFeedbackEnabled;
            set
            {
                if (_isManualScanAudioFeedbackEnabled == value)
                {
                    return;
                }

                _isManualScanAudioFeedbackEnabled = value;
                OnPropertyChanged(nameof(IsManualScanAudioFeedbackEnabled));
            }
        }

        public bool IsAutoScanAudioFeedbackEnabled
        {
            get => _isAutoScanAudioFeedbackEnabled;
            set
            {
                if (_isAutoScanAudioFeedbackEnabled == value)
                {
                    return;
                }

                _isAutoScanAudioFeedbackEnabled = value;
                OnPropertyChanged(nameof(IsAutoScanAudioFeedbackEnabled));
            }
        }

        #endregion Autoscan

        #region Accessibility buttons

        /// <summary>
        /// Rebuilt by ReloadAccessibilityButtons with eight buttons: four directions, select and
        /// three service buttons. The auto-scan and eye-tracking selection buttons are not in it.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<AccessibilityButton> AccessibilityButtonsList { get; set; }

        public AccessibilityButton SensorUpButton
        {
            get => _sensorUpButton;
            set
            {
                if (_sensorUpButton == value)
                {
                    return;
                }

                // Replacing a whole button instance does not refresh AccessibilityButtonsList. The
                // list keeps the old instance until ReloadAccessibilityButtons runs again.
                _sensorUpButton = value;
                OnPropertyChanged(nameof(SensorUpButton));
            }
        }

        public AccessibilityButton SensorDownButton
        {
            get => _sensorDownButton;
            set
            {
                if (_sensorDownButton == value)
                {
                    return;
                }

                _sensorDownButton = value;
                OnPropertyChanged(nameof(SensorDownButton));
            }
        }

        public AccessibilityButton SensorLeftButton
        {
            get => _sensorLeftButton;
            set
            {
                if (_sensorLeftButton == value)
                {
                    return;
                }

                _sensorLeftButton = value;
                OnPropertyChanged(nameof(SensorLeftButton));
            }
        }

        public AccessibilityButton SensorRightButton
        {
            get => _sensorRightButton;
            set
            {
                if (_sensorRightButton == value)
                {
                    return;
                }

                _sensorRightButton = value;
                OnPropertyChanged(nameof(SensorRightButton));
            }
        }

        public AccessibilityButton SensorSelectButton
        {
            get => _sensorSelectButton;
            set
            {
                if (_sensorSelectButton == value)
                {
                    return;
                }

                _sensorSelectButton = value;
                OnPropertyChanged(nameof(SensorSelectButton));
            }
        }

        public AccessibilityButton SensorAutoScanSelectionButton
        {
            get => _sensorAutoScanSelectionButton;
            set
            {
                if (_sensorAutoScanSelectionButton == value)
                {
                    return;
                }

                _sensorAutoScanSelectionButton = value;
                OnPropertyChanged(nameof(SensorAutoScanSelectionButton));
            }
        }

        public AccessibilityButton SensorEyeTrackingSelectionButton
        {
            get => _sensorEyeTrackingSelectionButton;
            set
            {
                if (_sensorEyeTrackingSelectionButton == value)
                {
                    return;
                }

                _sensorEyeTrackingSelectionButton = value;
                OnPropertyChanged(nameof(SensorEyeTrackingSelectionButton));
            }
        }

        public AccessibilityButton SensorServiceButton1
        {
            get => _sensorServiceButton1;
            set
            {
                if (_sensorServiceButton1 == value)
                {
                    return;
                }

                _sensorServiceButton1 = value;
                OnPropertyChanged(nameof(SensorServiceButton1));
            }
        }

        public AccessibilityButton SensorServiceButton2
        {
            get => _sensorServiceButton2;
            set
            {
                if (_sensorServiceButton2 == value)
                {
                    return;
                }

                _sensorServiceButton2 = value;
                OnPropertyChanged(nameof(SensorServiceButton2));
            }
        }

        public AccessibilityButton SensorServiceButton3
        {
            get => _sensorServiceButton3;
            set
            {
                if (_sensorServiceButton3 == value)
                {
                    return;
                }

                _sensorServiceButton3 = value;
                OnPropertyChanged(nameof(SensorServiceButton3));
            }
        }

        #endregion Accessibility buttons        
        
        #region Eyetracking

        //Eye tracking variables
        private GridInteractionType _gridInteractionType;

        public OcularParameters OcularParameters
        {
            get => _ocularParameters;
            set
            {
                if (_ocularParameters == value)
                {
                    return;
                }

                // This instance is handed to the eye tracker when StartEyeTrackerAsync starts or
                // restarts it.
                _ocularParameters = value;
                OnPropertyChanged(nameof(OcularParameters));
            }
        }

        public bool IsEyeTrackingAudioFeedbackEnabled
        {
            get => _isEyeTrackingAudioFeedbackEnabled;
            set
            {
                if (_isEyeTrackingAudioFeedbackEnabled == value)
                {
                    return;
                }

                _isEyeTrackingAudioFeedbackEnabled = value;
                OnPropertyChanged(nameof(IsEyeTrackingAudioFeedbackEnabled));
            }
        }

        public bool IsCellZoomActive
        {
            get => _isCellZoomActive;
            set
            {
                if (_isCellZoomActive == value)
                {
                    return;
                }

                _isCellZoomActive = value;
                OnPropertyChanged(nameof(IsCellZoomActive));
            }
        }

        public bool ReadCellContent
        {
            get => _readCellContent;
            set
            {
                if (_readCellContent == value)
                {
                    return;
                }

                _readCellContent = value;
                OnPropertyChanged(nameof(ReadCellContent));
            }
        }
        public string SelectedGridInteractionType
        {
            get => _selectedGridInteractionType;
            set
            {
                if (_selectedGridInteractionType == value)
                {
                    return;
                }

                _selectedGridInteractionType = value;
                OnPropertyChanged(nameof(SelectedGridInteractionType));

                // Choosing Tracker starts or restarts eye tracking. Any other interaction type
                // stops it, and the setter continues without waiting for the stop to finish.
                if (_selectedGridInteractionType == GridInteractionType.Tracker.ToString())
                {
                    this.StartEyeTrackerAsync();
                }
                else
                {
                    this.StopEyeTrackerAsync();
                }
            }
        }

        /// <summary>
        /// Does nothing while OcularParameters is null. On the first start it passes the current
        /// DPI along with the parameters. Once the tracker is active, it restarts it with the
        /// parameters and the current interaction type instead.
        /// </summary>
        public void StartEyeTrackerAsync()
        {
            if (OcularParameters == null)
            {
                return;
            }

            if (!ConsoleLinker.Instance.EyeTrackerActivated)
            {
                ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi, OcularParameters);
            }
            else
            {
                ConsoleLinker.Instance.RestartEyeTracker(OcularParameters, this.SelectedGridInteractionType);
            }
        }

        private async Task StopEyeTrackerAsync()
        {
            await ConsoleLinker.Instance.StopEyeTracker();
        }

        #endregion Eyetracking

        #region AI

        /// <summary>
        /// The new level is sent to the AI service only when it differs from the stored one.
        /// Storing the value and raising PropertyChanged happen on every assignment, including
        /// repeats.
        /// </summary>
        public AIModelLevel AIModelLevel
        {
            get => aImodelLevel;
            set
            {
                if (aImodelLevel != value)
                {
                    App.Container.Resolve<IMatrixAIService>().SetAIModelLevel(value);
                }
                else
                {
                    _ = value;
                }

                aImodelLevel = value;
                OnPropertyChanged(nameof(AIModelLevel));
            }
        }

        public GridInteractionType GridInteractionType
        {
            get => _gridInteractionType;
            set
            {
                if (_gridInteractionType == value)
                {
                    return;
                }

                _gridInteractionType = value;
                // Feeds the string property, which holds the start and stop logic for the tracker.
                // Setting the enum therefore has the same side effects as setting the name.
                this.SelectedGridInteractionType = value.ToString();
                OnPropertyChanged(nameof(GridInteractionType));
            }
        }

        #endregion
        public Aspect AspectList
        {
            get => _aspectList;
            set
            {
                if (_aspectList == value)
                {
                    return;
                }

                _aspectList = value;
                OnPropertyChanged(nameof(AspectList));
            }
        }

        public Aspect ImageAspect
        {
            get => _imageAspect;
            set
            {
                if (_imageAspect == value)
                {
                    return;
                }

                _imageAspect = value;
                OnPropertyChanged(nameof(ImageAspect));
            }
        }

        /// <summary>
        /// Gives the four movement buttons and the three service buttons the same step size. The
        /// select and selection buttons keep theirs. It then rebuilds AccessibilityButtonsList so
        /// bound views pick up the change.
        /// </summary>
        private void UpdateSensorButtonStep(int value)
        {
            SensorUpButton.ItemsSpan = value;
            SensorDownButton.ItemsSpan = value;
            SensorLeftButton.ItemsSpan = value;
            SensorRightButton.ItemsSpan = value;
            SensorServiceButton1.ItemsSpan = value;
            SensorServiceButton2.ItemsSpan = value;
            SensorServiceButton3.ItemsSpan = value;

            ReloadAccessibilityButtons();
        }

        private bool matrixAIISActive;

        /// <summary>
        /// Turning this on or off starts or stops the AI service resolved from the container. A
        /// repeated value returns early, so the service is never started twice in a row from here.
        /// </summary>
        public bool MatrixAIIsActive
        {
            get => matrixAIISActive;
            set
            {
                if (matrixAIISActive == value)
                {
                    return;
                }

                matrixAIISActive = value;

                if (value)
                {
                    App.Container.Resolve<IMatrixAIService>().Start();
                }
                else
                {
                    App.Container.Resolve<IMatrixAIService>().Stop();
                }

                OnPropertyChanged(nameof(MatrixAIIsActive));
            }
        }

        #region Voice

        /// <summary>
        /// Filled by RefreshVoiceList with the voices of one brand at a time and left out of JSON.
        /// The constructor gives it an empty collection.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TTSVoiceInfo> VoicesList
        {
            get => _voicesList;
            set
            {
                if (_voicesList == value)
                {
                    return;
                }

                _voicesList = value;
                OnPropertyChanged(nameof(VoicesList));
            }
        }

        private ObservableCollection<TTSVoiceInfo> _voicesList;

        /// <summary>
        /// Read from the shared text-to-speech state in the base class. It is the fallback that
        /// CurrentUserTtsVoice returns when no voice is set.
        /// </summary>
        public TTSVoiceInfo DefaultVoice => CurrentTts.DefaultVoice;

        public string SelectedTtsBrand
        {
            get => _selectedTtsBrand;
            set
            {
                // Null is ignored. Any non-null value is stored and announced even when it equals
                // the current one, because there is no equality check.
                _ = _selectedTtsBrand;
                if (value == null)
                {
                    return;
                }

                _selectedTtsBrand = value;
                OnPropertyChanged(nameof(SelectedTtsBrand));
            }
        }

        public TTSBrandsEnum SelectedTtsBrandEnum
        {
            get => _selectedTtsBrandEnum;
            set
            {
                if (_selectedTtsBrandEnum == value)
                {
                    return;
                }

                // Notifies first, then mirrors the name into SelectedTtsBrand, then asks the
                // text-to-speech service to load the new brand. The load runs asynchronously and
                // the setter does not wait for it.
                _selectedTtsBrandEnum = value;
                OnPropertyChanged(nameof(SelectedTtsBrandEnum));
                SelectedTtsBrand = value.ToString();
                TTSBrandChanged(_selectedTtsBrandEnum);
            }
        }

        public TTSVoiceInfo CurrentUserTtsVoice
        {
            get
            {
                // A null voice is replaced lazily with DefaultVoice through the setter. Reading
                // the property can therefore trigger VoiceChanged and a model load.
                if (_currentUserTtsVoice == null)
                {
                    CurrentUserTtsVoice = DefaultVoice;
                }
                return _currentUserTtsVoice;
            }
            set
            {
                if (_currentUserTtsVoice == value)
                {
                    return;
                }

                _currentUserTtsVoice = value;
                OnPropertyChanged(nameof(CurrentUserTtsVoice));
                // Loads the voice model only when the voice belongs to the selected brand. The
                // setter returns before that load completes.
                VoiceChanged(_currentUserTtsVoice, this);
            }
        }

        public VoiceForPurposeVoiceInfo CurrentVoiceForPurposeVoiceInfo
        {
            get => _currentVoiceForPurposeVoiceInfo;
            set
            {
                if (_currentVoiceForPurposeVoiceInfo == value)
                {
                    return;
                }

                _currentVoiceForPurposeVoiceInfo = value;
                // Re-initialises the purpose-voice service after the new value is stored and
                // before PropertyChanged is raised.
                App.Container.Resolve<VoiceForPurposeService>().Init();
                OnPropertyChanged(nameof(CurrentVoiceForPurposeVoiceInfo));
            }
        }

        public int VoiceSpeed
        {
            get => _voiceSpeed;
            set
            {
                if (_voiceSpeed == value)
                {
                    return;
                }

                _voiceSpeed = value;
                OnPropertyChanged(nameof(VoiceSpeed));
            }
        }

        public int VoiceBoost
        {
            get => _voiceBoost;
            set
            {
                if (_voiceBoost == value)
                {
                    return;
                }

                _voiceBoost = value;
                OnPropertyChanged(nameof(VoiceBoost));
            }
        }

        
        public AutoTTSType AutoTTSSelected
        {
            get => _autoTTSSelected;
            set
            {
                if (_autoTTSSelected == value)
                {
                    return;
                }

                _autoTTSSelected = value;
                OnPropertyChanged(nameof(AutoTTSSelected));
            }
        }

        #endregion Voice

        #region Email Settings

        public EMailSettings EmailSettings
        {
            get => _emailSettings;
            set
            {
                if (_emailSettings == value)
                {
                    return;
                }

                _emailSettings = value;
                OnPropertyChanged(nameof(EmailSettings));

                // The configured flag follows null-ness. For example,
                // RemoveCurrentEmailSettingsCommand passes null, so IsEmailSettingsConfigured
                // becomes false.
                if (value == null)
                {
                    IsEmailSettingsConfigured = false;
                    return;
                }

                IsEmailSettingsConfigured = true;
            }
        }

        [JsonIgnore]
        public bool IsEmailSettingsConfigured
        {
            get => _isEmailSettingsConfigured;
            set
            {
                if (value == _isEmailSettingsConfigured)
                {
                    return;
                }

                _isEmailSettingsConfigured = value;
                OnPropertyChanged(nameof(IsEmailSettingsConfigured));
            }
        }

        [JsonIgnore]
        public bool EmailAuthenticationResult
        {
            get => _EmailAuthenticationResult;
            set
            {
                if (_EmailAuthenticationResult == value)
                {
                    return;
                }

                _EmailAuthenticationResult = value;
                OnPropertyChanged(nameof(EmailAuthenticationResult));
            }
        }

        /// <summary>
        /// The protocol string must match an enum member name, such as the name of Imap or Pop3.
        /// For a blank or unknown protocol no call is made, and the event raised depends on the
        /// result of the previous attempt. The calls run synchronously and need EmailSettings to be
        /// set.
        /// </summary>
        public async void EmailAuthenticate(string protocol)
        {
            if (!string.IsNullOrWhiteSpace(protocol))
            {
                switch (protocol)
                {
                    case nameof(EMailSettings.ProtocolTypeFlag.Imap):
                        EmailAuthenticationResult = Matrix.Shared.Utility.EmailHelper.ImapCalls.Authenticate(EmailSettings.Server, EmailSettings.UserEmail, EmailSettings.UserPassword, EmailSettings.Port);
                        break;

                    case nameof(EMailSettings.ProtocolTypeFlag.Pop3):
                        EmailAuthenticationResult = Matrix.Shared.Utility.EmailHelper.Pop3Calls.Authenticate(EmailSettings.Server, EmailSettings.UserEmail, EmailSettings.UserPassword, EmailSettings.Port);
                        break;
                }
            }

            // Exactly one of the two events fires per call, so listeners can close a progress view
            // on either one.
            if (EmailAuthenticationResult)
            {
                EmailConnectionCompleted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                EmailConnectionFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Crea un'instanza di una EMailSettings preconfigurata
        /// </summary>
        public EMailSettings CreateDefaultEmailSettings(MailProviderEnum mailProvider)
        {
            // New settings always start in IMAP mode. The two preset providers get IMAP on port
            // 993 and SMTP on 465 or 587, with the SMTP port stored as a string. None and Other
            // keep the EMailSettings defaults.
            var mailSettings = new EMailSettings();
            mailSettings.EmailProvider = mailProvider;
            mailSettings.IMAP = true;

            switch (mailProvider)
            {
                case MailProviderEnum.Google:
                    mailSettings.Server = "imap.gmail.com";
                    mailSettings.Port = 993;
                    mailSettings.SMTPServer = "smtp.gmail.com";
                    mailSettings.SMTPPort = 465.ToString();
                    break;
                case MailProviderEnum.Outlook:
                    mailSettings.Server = "outlook.office365.com";
                    mailSettings.Port = 993;
                    mailSettings.SMTPServer = "SMTP.office365.com";
                    mailSettings.SMTPPort = 587.ToString();
                    break;

                case MailProviderEnum.None:
                    break;

                case MailProviderEnum.Other:
                    break;
            }

            return mailSettings;
        }

        public EMailSettings AddEailSettings(MailProviderEnum mailProvider)
        {
            // Creates the preset and makes it current. Through the EmailSettings setter this also
            // marks email as configured.
            var mailSettingsInstance = CreateDefaultEmailSettings(mailProvider);
            SetCurrentMailSettings(mailSettingsInstance);
            return mailSettingsInstance;
        }

        [JsonIgnore]
        public ICommand AddEmailSettingsCommand { get; set; }

        [JsonIgnore]
        public ICommand RemoveCurrentEmailSettingsCommand { get; set; }

        [JsonIgnore]
        public ICommand EmailAuthenticateCommand { get; set; }

        public void SetCurrentMailSettings(EMailSettings mailSettingsInstance) => EmailSettings = mailSettingsInstance;

        public void SetMailSettingsProvider(EMailSettings mailSettings, MailProviderEnum mailProvider)
        {
            if (mailSettings == null)
            {
                return;
            }

            mailSettings.EmailProvider = mailProvider;

            if (mailProvider == MailProviderEnum.None)
            {
                mailSettings = new EMailSettings();
                return;
            }

            // Fills server details according to the protocol already chosen on the settings
            // object, using the provider just assigned.
            if (mailSettings.IMAP)
            {
                SetAutoMailSettingsImap(mailSettings);
            }
            else
            {
                SetAutoMailSettingsPop3(mailSettings);
            }
        }

        public void SetAutoMailSettingsImap(EMailSettings mailSettings)
        {
            if (mailSettings == null)
            {
                return;
            }

            // For None, all server fields are cleared to empty and the ports to zero. The two
            // presets write their IMAP and SMTP endpoints. Other leaves whatever the user typed.
            switch (mailSettings.EmailProvider)
            {
                case MailProviderEnum.None:
                    mailSettings.Server = string.Empty;
                    mailSettings.Port = 0;
                    mailSettings.SMTPServer = string.Empty;
                    mailSettings.SMTPPort = 0.ToString();
                    break;

                case MailProviderEnum.Google:
                    mailSettings.Server = "imap.gmail.com";
                    mailSettings.Port = 993;
                    mailSettings.SMTPServer = "smtp.gmail.com";
                    mailSettings.SMTPPort = 465.ToString();
                    break;

                case MailProviderEnum.Outlook:
                    mailSettings.Server = "outlook.office365.com";
                    mailSettings.Port = 993;
                    mailSettings.SMTPServer = "SMTP.office365.com";
                    mailSettings.SMTPPort = 587.ToString();
                    break;

                case MailProviderEnum.Other:
                    break;
            }
        }

        public void SetAutoMailSettingsPop3(EMailSettings mailSettings)
        {
            if (mailSettings == null)
            {
                return;
            }

            // For POP3, only None changes anything, clearing the fields. Every named provider
            // keeps its current values, so POP3 details must be entered by hand.
            switch (mailSettings.EmailProvider)
            {
                case MailProviderEnum.None:
                    mailSettings.Server = string.Empty;
                    mailSettings.Port = 0;
                    mailSettings.SMTPServer = string.Empty;
                    mailSettings.SMTPPort = 0.ToString();
                    break;

                case MailProviderEnum.Google:
                case MailProviderEnum.Outlook:
                case MailProviderEnum.Other:
                    break;
            }
        }

        #endregion Email Settings

        #region Navigator settings

        public string FavoriteSearchEngine
        {
            get => _favoriteSearchEngine;
            set
            {
                if (_favoriteSearchEngine == value)
                {
                    return;
                }

                _favoriteSearchEngine = value;
                OnPropertyChanged(nameof(FavoriteSearchEngine));
            }
        }

        public string HomePage
        {
            get => _homePage;
            set
            {
                if (_homePage == value)
                {
                    return;
                }

                _homePage = value;
                OnPropertyChanged(nameof(HomePage));
            }
        }

        /// <summary>
        /// The website being edited. AddWebsite replaces it and DeleteWebsite clears it after
        /// removal.
        /// </summary>
        [JsonIgnore]
        public WebsitesInfo CurrentWebsite
        {
            get => _currentWebsite;
            set
            {
                if (_currentWebsite == value)
                {
                    return;
                }

                _currentWebsite = value;
                OnPropertyChanged(nameof(CurrentWebsite));
            }
        }

        public ObservableCollection<WebsitesInfo> FavoriteWebsites
        {
            get => _favoriteWebsites;
            set
            {
                if (_favoriteWebsites == value)
                {
                    return;
                }

                _favoriteWebsites = value;
                OnPropertyChanged(nameof(FavoriteWebsites));
            }
        }

        public ObservableCollection<WebsitesInfo> MobileWebsites
        {
            get => _mobileWebsites;
            set
            {
                if (_mobileWebsites == value)
                {
                    return;
                }

                _mobileWebsites = value;
                OnPropertyChanged(nameof(MobileWebsites));
            }
        }

        public ObservableCollection<WebsitesInfo> WebFilters
        {
            get => _webFilters;
            set
            {
                if (_webFilters == value)
                {
                    return;
                }

                _webFilters = value;
                OnPropertyChanged(nameof(WebFilters));
            }
        }

        public AccessMode SelectedWebFiltersAccessMode
        {
            get => _selectedWebFiltersAccessMode;
            set
            {
                if (_selectedWebFiltersAccessMode == value)
                {
                    return;
                }

                _selectedWebFiltersAccessMode = value;
                OnPropertyChanged(nameof(SelectedWebFiltersAccessMode));
            }
        }

        #endregion Navigator settings

        #region Content Creator Gestual Settings

        [JsonIgnore]
        public string CurrentWord
        {
            get => _currentWord;
            set
            {
                if (_currentWord == value)
                {
                    return;
                }

                _currentWord = value;
                OnPropertyChanged(nameof(CurrentWord));
            }
        }

        [JsonIgnore]
        public string CurrentAlias
        {
            get => _currentAlias;
            set
            {
                if (_currentAlias == value)
                {
                    return;
                }

                _currentAlias = value;
                OnPropertyChanged(nameof(CurrentAlias));
            }
        }

        [JsonIgnore]
        public UserAlias SelectedUserAlias
        {
            get => _selectedUserAlias;
            set
            {
                if (_selectedUserAlias == value)
                {
                    return;
                }

                _selectedUserAlias = value;
                OnPropertyChanged(nameof(SelectedUserAlias));

                // Copies the selected alias into the editable word and alias fields, or nulls both
                // when the selection is cleared. AddUserAlias and RemoveUserAlias read those
                // fields.
                CurrentWord = _selectedUserAlias?.Word;
                CurrentAlias = _selectedUserAlias?.Alias;
            }
        }

        /// <summary>
        /// Serialized along with the settings. The constructor gives it an empty collection, so
        /// AddUserAlias can add without null checks.
        /// </summary>
        public ObservableCollection<UserAlias> UserAliases { get; set; }

        public ObservableCollection<TextImageSuggestion> UserSymbols { get; set; }

        public ObservableCollection<string> UserPhrases
        {
            get => _userPhrases;
            set
            {
                if (_userPhrases == value)
                {
                    return;
                }

                _userPhrases = value;
                OnPropertyChanged(nameof(UserPhrases));
            }
        }

        [JsonIgnore]
        public string SelectedUserPhrase
        {
            get => _selectedUserPhrases;
            set
            {
                if (_selectedUserPhrases == value)
                {
                    return;
                }

                _selectedUserPhrases = value;
                OnPropertyChanged(nameof(SelectedUserPhrase));
            }
        }

        public Language UserPredictionLanguage
        {
            get => _userPredictionLanguage;
            set
            {
                if (_userPredictionLanguage == value)
                {
                    return;
                }

                _userPredictionLanguage = value;
                OnPropertyChanged(nameof(UserPredictionLanguage));
            }
        }

        #endregion Content Creator Gestual Settings

        #region Symbols settings

        public string FavoriteSymbolBrand
        {
            get => _favoriteSymbolBrand;
            set
            {
                // This one brand name is mapped to SymbolStix before the equality check. Assigning
                // it never stores it, and it raises no change when SymbolStix is already set.
                if (value == "Arasaac")
                {
                    value = SymbolsBrandsEnum.SymbolStix.ToString();
                }

                if (_favoriteSymbolBrand == value)
                {
                    return;
                }

                _favoriteSymbolBrand = value;
                OnPropertyChanged(nameof(FavoriteSymbolBrand));
            }
        }

        #endregion Symbols settings

        #region Home Settings

        /// <summary>
        /// Provides the full default button lists for each device type, which GetRemoteButtonsList
        /// filters and copies.
        /// </summary>
        private SharedResources SharedRes { get; set; } = new SharedResources();

        [JsonIgnore]
        public List<GenericDeviceItem> ButtonsList
        {
            get => _buttonsList;
            set
            {
                if (_buttonsList == value)
                {
                    return;
                }

                _buttonsList = value;
                OnPropertyChanged(nameof(ButtonsList));
            }
        }

        /// <summary>
        /// Per-type button lists that LoadButtonsSet passes to CheckButtonsIntegrity to reconcile
        /// the current remote's buttons.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<GenericDeviceItem> TvButtonsList { get; set; }

        [JsonIgnore]
        public ObservableCollection<GenericDeviceItem> AirConditioningButtonsList { get; set; }


        [JsonIgnore]
        public ObservableCollection<GenericDeviceItem> HiFiButtonsList { get; set; }


        [JsonIgnore]
        public ObservableCollection<GenericDeviceItem> DvdPlayerButtonsList { get; set; }


        [JsonIgnore]
        public ObservableCollection<GenericDeviceItem> DecoderButtonsList { get; set; }

        /// <summary>
        /// Serialized with the settings. CurrentHomeDevice adds to it, and the remote methods look
        /// devices up in it by reference.
        /// </summary>
        public ObservableCollection<HomeDevice> UserHomeDevices { get; set; }

        [JsonIgnore]
        public bool CanAddRemote
        {
            get => _canAddRemote;
            set
            {
                if (_canAddRemote == value)
                {
                    return;
                }

                _canAddRemote = value;
                OnPropertyChanged(nameof(CanAddRemote));
            }
        }

        [JsonIgnore]
        public string PromptMessage
        {
            get => _promptMessage;
            set
            {
                if (_promptMessage == value)
                {
                    return;
                }

                _promptMessage = value;
                OnPropertyChanged(nameof(PromptMessage));
            }
        }

        [JsonIgnore]
        public bool IsAcquiring
        {
            get => _isAcquiring;
            set
            {
                if (_isAcquiring == value)
                {
                    return;
                }

                _isAcquiring = value;
                OnPropertyChanged(nameof(IsAcquiring));
            }
        }

        [JsonIgnore]
        public bool IsAcquired
        {
            get => _isAcquired;
            set
            {
                if (_isAcquired == value)
                {
                    return;
                }

                _isAcquired = value;
                OnPropertyChanged(nameof(IsAcquired));
            }
        }

        [JsonIgnore]
        public RemoteControl CurrentRemoteControl
        {
            get => _currentRemoteControl;
            set
            {
                if (_currentRemoteControl == value)
                {
                    return;
                }

                _currentRemoteControl = value;
                OnPropertyChanged(nameof(CurrentRemoteControl));

                // Buttons are loaded only once a home device is selected and the remote is not
                // null. Clearing the remote leaves its previous buttons untouched.
                if (CurrentHomeDevice == null)
                {
                    return;
                }

                if (_currentRemoteControl != null)
                {
                    LoadButtonsSet(_currentRemoteControl);
                }
            }
        }

        [JsonIgnore]
        public HomeDevice CurrentHomeDevice
        {
            get
            {
                // While any devices exist, this returns the list entry whose DeviceType matches
                // the stored device. That entry may be a different instance from the one assigned.
                // With an empty list it returns the stored field itself.
                if (UserHomeDevices.Any())
                {
                    return UserHomeDevices.FirstOrDefault(hd => hd?.DeviceType == _currentHomeDevice?.DeviceType);
                }
                return _currentHomeDevice;
            }
            set
            {
                if (_currentHomeDevice == value)
                {
                    return;
                }

                _currentHomeDevice = value;

                CanAddRemote = value != null;

                // A device is added only when no device of the same type exists yet. For example,
                // if the list already holds a Tv device A, assigning another Tv device B does not
                // add B, and the getter returns A.
                if (_currentHomeDevice != null && UserHomeDevices.All(d => d.DeviceType != _currentHomeDevice?.DeviceType))
                {
                    UserHomeDevices.Add(_currentHomeDevice);
                }

                if (_currentHomeDevice != null)
                {
                    // Picks the first remote of the device returned by the getter, or null when it
                    // has none. Through the CurrentRemoteControl setter this loads that remote's
                    // buttons.
                    CurrentRemoteControl = CurrentHomeDevice.DeviceRemotesList.Any() ? CurrentHomeDevice.DeviceRemotesList.First() : null;
                }

                OnPropertyChanged(nameof(CurrentHomeDevice));
            }
        }

        [JsonIgnore]
        public EmitterDevice SelectedOutputDevice
        {
            get => _selectedOutputDevice;
            set
            {
                if (_selectedOutputDevice == value)
                {
                    return;
                }

                _selectedOutputDevice = value;
                OnPropertyChanged(nameof(SelectedOutputDevice));
            }
        }

        [JsonIgnore]
        public GenericDeviceItem SelectedDeviceButton
        {
            get => _selectedDeviceButton;
            set
            {
                if (_selectedDeviceButton == value)
                {
                    return;
                }

                _selectedDeviceButton = value;
                OnPropertyChanged(nameof(SelectedDeviceButton));

                // Shows the code of the newly selected button, or a translated placeholder,
                // without writing anything back to the button.
                LoadButtonCode(_selectedDeviceButton);
            }
        }

        private void LoadButtonCode(GenericDeviceItem selectedDeviceButton)
        {
            if (selectedDeviceButton == null)
            {
                // Clearing the selection leaves the last shown code in place.
                return;
            }

            // If the button has no code yet, a translated placeholder is shown. The field is set
            // directly, so that text is not written back as the button's code.
            var noCodeString = translateConverter.Convert("NoCodeAvailable", null, null, null).ToString();
            _acquiredCode = !string.IsNullOrEmpty(selectedDeviceButton.Code) ? selectedDeviceButton.Code : noCodeString;
            OnPropertyChanged(nameof(AcquiredCode));
        }

        [JsonIgnore]
        public string AcquiredCode
        {
            get => _acquiredCode;
            set
            {
                if (_acquiredCode == value)
                {
                    return;
                }

                _acquiredCode = value;

                // Any assigned code is written straight into the selected button, so this setter
                // needs SelectedDeviceButton to be set. OnAcquiringComplete relies on this to
                // store a learned code.
                this.SelectedDeviceButton.Code = this._acquiredCode;

                OnPropertyChanged(nameof(AcquiredCode));
            }
        }

        [JsonIgnore]
        public string Frequency
        {
            get => _frequency;
            set
            {
                if (_frequency == value)
                {
                    return;
                }

                _frequency = value;
                OnPropertyChanged(nameof(Frequency));
            }
        }

        [JsonIgnore]
        public string Progress
        {
            get => _progress;
            set
            {
                if (_progress == value)
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        [JsonIgnore]
        public Color ProgressColor
        {
            get => _progressColor;
            set
            {
                if (_progressColor == value)
                {
                    return;
                }

                _progressColor = value;
                OnPropertyChanged(nameof(ProgressColor));
            }
        }

        [JsonIgnore]
        public string Quality
        {
            get => _quality;
            set
            {
                if (_quality == value)
                {
                    return;
                }

                _quality = value;
                OnPropertyChanged(nameof(Quality));
            }
        }

        #endregion Home Settings

        #region Contacts

        [JsonIgnore]
        public UserContact CurrentUserContact
        {
            get => _currentUserContact;
            set
            {
                if (_currentUserContact == value)
                {
                    return;
                }

                _currentUserContact = value;
                OnPropertyChanged(nameof(CurrentUserContact));
            }
        }

        public ObservableCollection<UserContact> UserContactsList
        {
            get => _userContactsList;
            set
            {
                if (_userContactsList == value)
                {
                    return;
                }

                _userContactsList = value;
                OnPropertyChanged(nameof(UserContactsList));
                // The filtered view is reset to the same collection instance. After this, both
                // properties refer to one list until GetContacts assigns a filtered copy.
                FilteredContactsList = value;
            }
        }

        [JsonIgnore]
        public ObservableCollection<UserContact> FilteredContactsList { get; set; }

        public bool UsePhone
        {
            get => usePhone;
            set
            {
                if (usePhone == value)
                {
                    return;
                }

                usePhone = value;
                OnPropertyChanged(nameof(UsePhone));
            }
        }

        /// <summary>
        /// Creates a new instance of UserContact and set the CurrentUserContact to the instanciated object
        /// </summary>
        internal UserContact CreateNewContact()
        {
            // The id is a fresh GUID string, and the contact starts with a default image path. The
            // new contact also becomes CurrentUserContact.
            var newContact = new UserContact { Id = Guid.NewGuid().ToString(), ContactImagePath = "Images\\UtenteN.png" };
            CurrentUserContact = newContact;
            return newContact;
        }

        /// <summary>
        /// Aggiunge il contatto in CurrentUserContact alla lista dei contatti
        /// </summary>
        internal void AddContact(UserContact contact)
        {
            var contactToAdd = contact;
            // A null argument falls back to CurrentUserContact. When that is null too, nothing is
            // added.
            if (contactToAdd == null)
            {
                contactToAdd = CurrentUserContact;
            }

            if (contactToAdd == null)
            {
                return;
            }

            // A contact is accepted only if it has a name, a phone number or an email address. A
            // contact with all three blank is dropped silently.
            if (string.IsNullOrWhiteSpace(contactToAdd.ContactName) && string.IsNullOrWhiteSpace(contactToAdd.ContactPhoneNumber) && string.IsNullOrWhiteSpace(contactToAdd.ContactEmailAddress))
            {
                return;
            }

            // The duplicate test uses ==, so adding the same contact twice does nothing.
            if (UserContactsList.Any(element => element == contactToAdd))
            {
                return;
            }

            UserContactsList.Add(contactToAdd);
            // The index sent with the message is the position just appended. For example, with 4
            // contacts already in the list the new one is sent with index 4.
            int contactIndex = UserContactsList.IndexOf(contactToAdd);
            KeyValuePair<object, int> contactArguments = new KeyValuePair<object, int>(contactToAdd, contactIndex);
            MessagingCenter.Send(this, "ContactAddedFromSettings", contactArguments);
        }

        internal void GetContacts(object par)
        {
            string searchParam = par.ToString();
            if (!string.IsNullOrEmpty(par.ToString()))
            {
                // Each search filters the current filtered list rather than the full one, so
                // successive searches narrow the result. The match is case-sensitive on name, last
                // name or email. An empty search restores the full list.
                var filteredList = FilteredContactsList.Where(c => c.ContactName.Contains(searchParam) || c.ContactLastName.Contains(searchParam) || c.ContactEmailAddress.Contains(searchParam)).ToList();
                FilteredContactsList = new ObservableCollection<UserContact>(filteredList);
                OnPropertyChanged(nameof(FilteredContactsList));
                return;
            }
            FilteredContactsList = UserContactsList;
            OnPropertyChanged(nameof(FilteredContactsList));
        }
        internal void RemoveContact(object par)
        {
            if (CurrentUserContact == null)
            {
                return;
            }

            // The index is read before removal so the message can say where the contact was. A
            // copy is made before CurrentUserContact is cleared, so receivers get the contact's
            // data even though the selection is gone. A contact not in the list gives index -1.
            int contactIndex = UserContactsList.IndexOf(CurrentUserContact);
            UserContactsList.Remove(CurrentUserContact);
            UserContact temporaryContact = new UserContact(CurrentUserContact);
            CurrentUserContact = null;
            KeyValuePair<object, int> contactArguments = new KeyValuePair<object, int>(temporaryContact, contactIndex);
            MessagingCenter.Send(this, "ContactRemovedFromSettings", contactArguments);
        }

        #endregion Contacts

        #endregion Properties

        #region Constructor

        public UserSettings()
        {
            // The prediction language follows the current culture, and the translator is fetched
            // from application resources before any member that needs it runs.
            this.UserPredictionLanguage = GetLanguageByAppCurrentCulture();
            this.translateConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            // Every collection is given an empty instance, so later code can add to it without
            // null checks.
            AccessibilityButtonsList = AccessibilityButtonsList ?? new ObservableCollection<AccessibilityButton>();

            OcularParameters = OcularParameters ?? new OcularParameters();

            // Commands cast their parameter directly. The protocol must be a string, and the
            // provider must be a MailProviderEnum value.
            EmailAuthenticateCommand = new Command(protocol => EmailAuthenticate((string)protocol));
            AddEmailSettingsCommand = new Command(provider => AddEailSettings((MailProviderEnum)provider));
            RemoveCurrentEmailSettingsCommand = new Command(n => SetCurrentMailSettings(null));
            AddUserAliasCommand = new Command(a => AddUserAlias());
            AddUserPhraseCommand = new Command(a => AddUserPhrase(a as string));
            RemoveUserAliasCommand = new Command(a => RemoveUserAlias());
            RemoveUserPhraseCommand = new Command(a => RemoveUserPhrase(a as string));
            RemoveAllUserPhraseCommand = new Command(a => RemoveAllUserPhrases());

            UserAliases = UserAliases ?? new ObservableCollection<UserAlias>();
            UserSymbols = UserSymbols ?? new ObservableCollection<TextImageSuggestion>();
            UserPhrases = UserPhrases ?? new ObservableCollection<string>();


            // Assigning UserContactsList also sets FilteredContactsList to the same instance. The
            // null fallback that follows keeps it, and the ForEach runs over an empty list.
            UserContactsList = UserContactsList ?? new ObservableCollection<UserContact>();
            FilteredContactsList = FilteredContactsList ?? new ObservableCollection<UserContact>();
            UserContactsList.ForEach(c => FilteredContactsList.Add(c));

            FavoriteWebsites = FavoriteWebsites ?? new ObservableCollection<WebsitesInfo>();
            MobileWebsites = MobileWebsites ?? new ObservableCollection<WebsitesInfo>();
            WebFilters = WebFilters ?? new ObservableCollection<WebsitesInfo>();

            TvButtonsList = TvButtonsList ?? new ObservableCollection<GenericDeviceItem>();
            DecoderButtonsList = DecoderButtonsList ?? new ObservableCollection<GenericDeviceItem>();
            DvdPlayerButtonsList = DvdPlayerButtonsList ?? new ObservableCollection<GenericDeviceItem>();
            AirConditioningButtonsList = AirConditioningButtonsList ?? new ObservableCollection<GenericDeviceItem>();
            HiFiButtonsList = HiFiButtonsList ?? new ObservableCollection<GenericDeviceItem>();
            UserHomeDevices = UserHomeDevices ?? new ObservableCollection<HomeDevice>();

            ButtonsList = ButtonsList ?? new List<GenericDeviceItem>();

            VoicesList = VoicesList ?? new ObservableCollection<TTSVoiceInfo>();
        }

        #endregion Constructor

        #region TTS

        /// <summary>
        /// Called without being awaited from the SelectedTtsBrandEnum setter, so the brand loads in
        /// the background.
        /// </summary>
        private async Task TTSBrandChanged(Enums.TTSBrandsEnum newBrand)
        {
            await DependencyService.Get<ITextToSpeech>()
                .LoadBrand(newBrand);
        }

        private async Task VoiceChanged(TTSVoiceInfo newUserTtsVoice, UserSettings usersettings)
        {
            if (newUserTtsVoice == null)
            {
                return;
            }

            var iTts = DependencyService.Get<ITextToSpeech>();

            // A voice from another brand is stored but not loaded. It loads only once its brand is
            // the selected one.
            if (SelectedTtsBrandEnum == newUserTtsVoice.Brand)
            {
                await iTts.LoadSingleModel(newUserTtsVoice, usersettings);
            }
        }

        public void ReadCellIfReadCellContentTrue(string textToRead = "")
        {
            // Nothing is spoken unless ReadCellContent is on. Reading CurrentUserTtsVoice first
            // ensures a voice is set, using DefaultVoice when needed.
            if (ReadCellContent)
            {
                if (this.CurrentUserTtsVoice == null)
                {
                    this.CurrentUserTtsVoice = this.DefaultVoice;
                }

                // A non-empty argument is spoken as given. The empty default means the current
                // cell is read instead.
                if (textToRead != "")
                {
                    DependencyService.Get<ITextToSpeech>().Speak(textToRead);
                    return;
                }
                var currentContent = App.Container.Resolve<ICurrentStateService>().CurrentContent;
                // Only text-image content is read. Its value is JSON that is deserialized into
                // TextImageConf to get ContentText. Any other content type is not spoken.
                if (currentContent.ContentType == "Matrix.View.Controls.IControls.TextImage.TextImage")
                {
                    var textImageConf =
                        JsonConvert.DeserializeObject<TextImageConf>(currentContent.Value);
                    DependencyService.Get<ITextToSpeech>().Speak(textImageConf.ContentText);
                }
            }
        }

        /// <summary>
        /// Update current tts user voice list of values
        /// </summary>
        /// <param name="selectedVoiceList">New voices</param>
        private void RefreshVoiceList(List<TTSVoiceInfo> selectedVoiceList)
        {
            // Rebuilds the list with each voice once, using Contains to drop duplicates.
            if (selectedVoiceList != null && selectedVoiceList.Any())
            {
                VoicesList.Clear();
                selectedVoiceList.ForEach(voice =>
                {
                    if (!VoicesList.Contains(voice))
                    {
                        VoicesList.Add(voice);
                    }
                });
            }
            else
            {
                VoicesList.Clear();
                // With no voices, the current voice is cleared. The next read of
                // CurrentUserTtsVoice falls back to DefaultVoice.
                CurrentUserTtsVoice = null;
            }
        }

        /// <summary>
        /// Selects the voices of the selected brand and load them in VoicesList
        /// </summary>
        public void LoadVoicesList(string brand)
        {
            // Only three brand names are recognised. Any other string leaves VoicesList as it was.
            switch (brand)
            {
                case "System":
                    RefreshVoiceList(BaseUserSettings.CurrentTts.SystemVoices);
                    break;
                case "Acapela":
                    RefreshVoiceList(BaseUserSettings.CurrentTts.AcapelaVoices);
                    break;
                case "CereProc":
                    RefreshVoiceList(BaseUserSettings.CurrentTts.CereprocVoices);
                    break;
            }
        }

        /// <summary>
        /// Sample text
        /// </summary>
        public void PlaySampleText(object sample)
        {
            BaseUserSettings.CurrentTts.Speak(sample.ToString());
        }

        #endregion TTS



        #region Website Navitator

        /// <summary>
        /// Adds a new website to the end of a related list (ex: Favorites, Filters or Mobile)
        /// </summary>
        /// <param name="parameter">The type list name i.e: Favorites, Filters or Mobile</param>
        public void AddWebsite(string parameter)
        {
            // A new placeholder website named "New website" becomes current before the switch. For
            // an unknown list name it is created but added to no list.
            CurrentWebsite = new WebsitesInfo();
            CurrentWebsite.Name = "New website";
            switch (parameter)
            {
                case "Favorites":
                    FavoriteWebsites.Add(CurrentWebsite);
                    CurrentWebsite.Image = "Images\\FullStarMiniN.png";
                    int insertedFavoriteWebsiteIndex = FavoriteWebsites.IndexOf(CurrentWebsite);
                    KeyValuePair<object, int> websiteConfig = new KeyValuePair<object, int>(CurrentWebsite, insertedFavoriteWebsiteIndex);
                    // Only favorites are broadcast, with the index the site was appended at.
                    // Filter and mobile additions send no message.
                    MessagingCenter.Send(this, "FavoriteWebsiteAddedFromSettings", websiteConfig);
                    break;

                case "Filters":
                    WebFilters.Add(CurrentWebsite);
                    break;

                case "Mobile":
                    MobileWebsites.Add(CurrentWebsite);
                    CurrentWebsite.Image = "Images\\SmartphoneMiniN.png";
                    break;
            }
        }

        /// <summary>
        /// Deletes the curren website from the related list (Favorites, Filters or Mobile)
        /// </summary>
        /// <param name="parameter">List name to find the website in the list</param>
        public void DeleteWebsite(string parameter)
        {
            if (CurrentWebsite != null && parameter != null)
            {
                switch (parameter)
                {
                    case "Favorites":
                        if (FavoriteWebsites.Contains(CurrentWebsite))
                        {
                            // For favorites, the index is read before removal and a copy is made
                            // before CurrentWebsite is cleared, so the message still carries the
                            // site's data and former position.
                            int removedIndex = FavoriteWebsites.IndexOf(CurrentWebsite);
                            FavoriteWebsites.Remove(CurrentWebsite);
                            WebsitesInfo temporaryWebsite = new WebsitesInfo(CurrentWebsite);
                            CurrentWebsite = null;
                            KeyValuePair<object, int> websiteConfig = new KeyValuePair<object, int>(temporaryWebsite, removedIndex);
                            MessagingCenter.Send(this, "FavoriteWebsiteRemovedFromSettings", websiteConfig);
                        }
                        break;

                    case "Filters":
                        // Filters and mobile sites are removed without a message, and only if the
                        // current site is in that list.
                        if (WebFilters.Contains(CurrentWebsite))
                        {
                            WebFilters.Remove(CurrentWebsite);
                            CurrentWebsite = null;
                        }
                        break;

                    case "Mobile":
                        if (MobileWebsites.Contains(CurrentWebsite))
                        {
                            MobileWebsites.Remove(CurrentWebsite);
                            CurrentWebsite = null;
                        }
                        break;
                }
            }
        }



        #endregion Website Navitator

        #region Remotes Configuration

        /// <summary>
        /// Get the list of buttons according to the selected
        /// remote type device
        /// </summary>
        /// <param name="deviceType">Selected type device</param>
        /// <returns>List of available buttons</returns>
        public ObservableCollection<GenericDeviceItem> GetRemoteButtonsList(string deviceType)
        {
            var buttonsList = new ObservableCollection<GenericDeviceItem>();

            // Takes only the available buttons from the shared default list for the device type.
            // An unknown type gives an empty collection.
            switch (deviceType)
            {
                case nameof(HomeDevicesEnum.Tv):
                    buttonsList = ((List<GenericDeviceItem>)SharedRes["TvButtonsList"])
                        .Where(b => b.IsAvailable).ToObservableCollection();
                    break;

                case nameof(HomeDevicesEnum.Decoder):
                    buttonsList = ((List<GenericDeviceItem>)SharedRes["DecoderButtonsList"])
                        .Where(b => b.IsAvailable).ToObservableCollection();
                    break;

                case nameof(HomeDevicesEnum.DvdPlayer):
                    buttonsList = ((List<GenericDeviceItem>)SharedRes["DvdPlayerButtonsList"])
                        .Where(b => b.IsAvailable).ToObservableCollection();
                    break;

                case nameof(HomeDevicesEnum.HiFi):
                    buttonsList = ((List<GenericDeviceItem>)SharedRes["HiFiButtonsList"])
                        .Where(b => b.IsAvailable).ToObservableCollection();
                    break;

                case nameof(HomeDevicesEnum.AirConditioning):
                    buttonsList = ((List<GenericDeviceItem>)SharedRes["AirConditioningButtonsList"])
                        .Where(b => b.IsAvailable).ToObservableCollection();
                    break;
            }

            // Copies of the listed keys, so a code learned on one remote stays on it.
            return JsonConvert.DeserializeObject<ObservableCollection<GenericDeviceItem>>(JsonConvert.SerializeObject(buttonsList));
        }

        /// <summary>
        /// Loads the buttons sor each remote type device
        /// </summary>
        /// <param name="remote">The remote type device i.e: Tv, Decoder, DvdPlayer, Air, HiFi</param>
        private void LoadButtonsSet(RemoteControl remote)
        {
            // A remote that already has buttons keeps them. An empty one gets fresh default
            // copies. Either way it is then reconciled with the user's button list for the same
            // device type.
            switch (remote?.DeviceType)
            {
                case HomeDevicesEnum.Tv:
                    CurrentRemoteControl.RemoteButtons = CurrentRemoteControl.RemoteButtons.Any() ? CurrentRemoteControl.RemoteButtons : GetRemoteButtonsList(nameof(HomeDevicesEnum.Tv));
                    this.CheckButtonsIntegrity(TvButtonsList);
                    break;

                case HomeDevicesEnum.Decoder:
                    CurrentRemoteControl.RemoteButtons = CurrentRemoteControl.RemoteButtons.Any() ? CurrentRemoteControl.RemoteButtons : GetRemoteButtonsList(nameof(HomeDevicesEnum.Decoder));
                    this.CheckButtonsIntegrity(DecoderButtonsList);
                    break;

                case HomeDevicesEnum.DvdPlayer:
                    CurrentRemoteControl.RemoteButtons = CurrentRemoteControl.RemoteButtons.Any() ? CurrentRemoteControl.RemoteButtons : GetRemoteButtonsList(nameof(HomeDevicesEnum.DvdPlayer));
                    this.CheckButtonsIntegrity(DvdPlayerButtonsList);
                    break;

                case HomeDevicesEnum.HiFi:
                    CurrentRemoteControl.RemoteButtons = CurrentRemoteControl.RemoteButtons.Any() ? CurrentRemoteControl.RemoteButtons : GetRemoteButtonsList(nameof(HomeDevicesEnum.HiFi));
                    this.CheckButtonsIntegrity(HiFiButtonsList);
                    break;

                case HomeDevicesEnum.AirConditioning:
                    CurrentRemoteControl.RemoteButtons = CurrentRemoteControl.RemoteButtons.Any() ? CurrentRemoteControl.RemoteButtons : GetRemoteButtonsList(nameof(HomeDevicesEnum.AirConditioning));
                    this.CheckButtonsIntegrity(AirConditioningButtonsList);
                    break;
            }
        }

        /// <summary>
        /// Check the buttons integrity between the modified buttons
        /// </summary>
        /// <param name="buttonsList">Buttons List to be checked</param>
        private void CheckButtonsIntegrity(ObservableCollection<GenericDeviceItem> buttonsList)
        {
            // Any exception during reconciliation is caught and discarded. Changes made before it
            // stay in place.
            try
            {
                // The branch depends on which list is longer. When the user list is longer, each
                // of its buttons that is available, has the remote's device type and has a name
                // missing from the remote is appended as the same instance. For example, 12 user
                // buttons against 10 may add up to 2.
                if (buttonsList.Count > CurrentRemoteControl.RemoteButtons.Count)
                {
                    buttonsList.ForEach(b =>
                    {
                        if (CurrentRemoteControl.RemoteButtons.All(btn => btn.Name != b.Name) && b.DeviceType == CurrentRemoteControl.DeviceType && b.IsAvailable)
                        {
                            CurrentRemoteControl.RemoteButtons.Add(b);
                        }
                    });
                }
                else if (CurrentRemoteControl.RemoteButtons.Count > buttonsList.Count)
                {
                    // When the remote has more buttons, those whose name matches a user button
                    // with the opposite IsAvailable are removed. If none match, the remote is left
                    // as it is.
                    List<GenericDeviceItem> toBeRemovedButtonsListEqual = CurrentRemoteControl.RemoteButtons
                        .Where(btn => buttonsList
                            .Any(b => btn.Name == b.Name && btn.IsAvailable != b.IsAvailable)).ToList();
                    if (toBeRemovedButtonsListEqual.Count == 0)
                    {
                        return;
                    }

                    toBeRemovedButtonsListEqual.ForEach(b => CurrentRemoteControl.RemoteButtons.Remove(b));
                }
                else
                {
                    // With equal counts, nothing is removed. Instead, each remote button whose
                    // availability differs from the same-named user button has its flag flipped to
                    // match.
                    List<GenericDeviceItem> toBeChangeAvailablBuddons = CurrentRemoteControl.RemoteButtons
                        .Where(btn => buttonsList
                            .Any(b => btn.Name == b.Name && btn.IsAvailable != b.IsAvailable)).ToList();

                    if (toBeChangeAvailablBuddons.Count == 0)
                    {
                        return;
                    }

                    toBeChangeAvailablBuddons.ForEach(b =>
                    {
                        // Found by reference, so it is the very button selected in the query
                        // above.
                        GenericDeviceItem genericDeviceItem = CurrentRemoteControl.RemoteButtons.SingleOrDefault(btn => btn == b);

                        if (genericDeviceItem != null)
                        {
                            genericDeviceItem.IsAvailable = !genericDeviceItem.IsAvailable;
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Add or Update a button to a specific remote control
        /// </summary>
        /// <param name="item">The button to be added or updated</param>
        public void AddButtonToRemoteControl(GenericDeviceItem item)
        {
            // A button already present is assigned back into its own slot, found by IndexOf. A new
            // one is appended. The device's stored remote is then updated.
            if (CurrentRemoteControl.RemoteButtons.Contains(item))
            {
                int index = CurrentRemoteControl.RemoteButtons.IndexOf(item);
                CurrentRemoteControl.RemoteButtons[index] = item;
            }
            else
            {
                CurrentRemoteControl.RemoteButtons.Add(item);
            }

            this.UpdateRemoteControl();
        }

        /// <summary>
        /// Update the current Remote in the user home devices
        /// </summary>
        private void UpdateRemoteControl()
        {
            // The device is found by reference equality with what CurrentHomeDevice returns. When
            // no device matches, nothing is updated.
            HomeDevice device = UserHomeDevices.SingleOrDefault(d => d == CurrentHomeDevice);

            if (device == null)
            {
                return;
            }
            else
            {
                device.DeviceRemotesList.ForEach(rc =>
                 {
                     if (rc.Id == CurrentRemoteControl.Id)
                     {
                         // The stored remote with the same id is given the current remote's button
                         // collection itself, so both then share one instance.
                         rc.RemoteButtons = CurrentRemoteControl.RemoteButtons;
                     }
                 });
            }
        }

        public void RenameRemoteControl(object o)
        {
        }

        /// <summary>
        /// Add a new remote to the current Home Device selected
        /// </summary>
        public void AddRemoteControl()
        {
            // The device is found the same way as in UpdateRemoteControl. If it is missing,
            // nothing is added and CurrentRemoteControl becomes null.
            HomeDevice device = UserHomeDevices.SingleOrDefault(d => d == CurrentHomeDevice);

            // Check if the device is present in the UserHomeDevices collection and the remote collection is not empty
            if (device != null && device.DeviceRemotesList.Any())
            {
                // Add a new remote Control and set it to not defualt
                device.DeviceRemotesList.Add(new RemoteControl
                {
                    Id = Guid.NewGuid().ToString(),
                    DeviceType = CurrentHomeDevice.DeviceType,
                    Emitter = this.SelectedOutputDevice,
                    IsDefault = false,
                    Name = $"Remote {CurrentHomeDevice.DeviceRemotesList.Count}",
                    RemoteButtons = new ObservableCollection<GenericDeviceItem>(),
                });
            }
            else
            {
                // Add a new remote Control and set it to the first default
                device?.DeviceRemotesList.Add(new RemoteControl
                {
                    Id = Guid.NewGuid().ToString(),
                    DeviceType = CurrentHomeDevice.DeviceType,
                    Emitter = this.SelectedOutputDevice,
                    IsDefault = true,
                    Name = "Remote 0",
                    RemoteButtons = new ObservableCollection<GenericDeviceItem>(),
                });
            }

            // LastOrDefault picks the remote just appended. The CurrentRemoteControl setter then
            // fills its empty button set with defaults. Names count the remotes before adding: a
            // device with one remote gets "Remote 1" as a non-default, and a device with none gets
            // "Remote 0" as the default.
            CurrentRemoteControl = device?.DeviceRemotesList.LastOrDefault();
        }

        /// <summary>
        /// Remove the current remote selected on the Home Device selected
        /// </summary>
        public void RemoveRemoteControl()
        {
            if (CurrentRemoteControl == null)
            {
                return;
            }

            // Removes the current remote from the matching device. CurrentRemoteControl itself is
            // not cleared here.
            UserHomeDevices.SingleOrDefault(d => d == CurrentHomeDevice)?.DeviceRemotesList.Remove(CurrentRemoteControl);
        }

        /// <summary>
        /// Refresh a new default remote on the current Home Device
        /// </summary>
        /// <param name="remote">The remote to be set to default</param>
        internal void RefreshDefaultRemote(object remote)
        {
            // Non-remote arguments are ignored. The method only clears IsDefault on the other
            // remotes of the same type; setting the chosen one as default is left to the caller.
            if (!(remote is RemoteControl rControl))
            {
                return;
            }

            // Iterates over a copy of the list made with ToList, while editing only flags on the
            // remotes.
            CurrentHomeDevice.DeviceRemotesList.ToList().ForEach(rc =>
            {
                if (rc.Id != rControl.Id && rc.DeviceType == rControl.DeviceType)
                {
                    rc.IsDefault = false;
                }
            });
        }

        #endregion Remotes Configuration

        #region UIRT services

        /// <summary>
        /// Receive data on the current code being acquired
        /// </summary>
        public void OnAcquiringCode(SignalInfoArgs args)
        {
            // The color follows signal progress: below 30 is red, 30 to 59 is orange, and 60 or
            // above is lime green. For example, progress 45 shows orange.
            if (args.Progress < 30)
            {
                ProgressColor = Color.Red;
            }
            else if (args.Progress >= 30 && args.Progress < 60)
            {
                ProgressColor = Color.Orange;
            }
            else
            {
                ProgressColor = Color.LimeGreen;
            }

            Frequency = args.Frequency.ToString();
            Progress = args.Progress.ToString();
            Quality = args.Quality.ToString();
        }

        /// <summary>
        /// Receive the code acquired
        /// </summary>
        public void OnAcquiringComplete(CodeInfoArgs args)
        {
            // IsAcquiring is always the opposite of Complete, so a finished acquisition hides the
            // in-progress state.
            IsAcquired = args.Complete;
            IsAcquiring = !args.Complete;
            // Passes through the AcquiredCode setter, which stores the code on
            // SelectedDeviceButton.
            AcquiredCode = args.Code;

            PromptMessage = translateConverter.Convert("ReadyToAcquireCode", null, null, null).ToString();
        }

        #endregion UIRT services

        #region User Content Creator settings

        /// <summary>
        /// Gets the <see cref="Enums.Language"/> based on app instance culture
        /// </summary>
        /// <returns>The suggestions <see cref="Enums.Language"/></returns>
        private Language GetLanguageByAppCurrentCulture()
        {
            Language language = Enums.Language.English;
            // The culture is matched by its three-letter Windows language name. English, Italian
            // and Russian have cases. Any other name, including other English variants, falls back
            // to English.
            switch (CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                case "ENG":
                    language = Enums.Language.English;
                    break;

                case "ITA":
                    language = Enums.Language.Italiano;
                    break;

                case "RUS":
                    language = Enums.Language.Русский;
                    break;

                default:
                    language = Enums.Language.English;
                    break;
            }

            return language;
        }

        [JsonIgnore]
        public ICommand AddUserAliasCommand { get; set; }

        [JsonIgnore]
        public ICommand AddUserSymbolCommand { get; set; }

        [JsonIgnore]
        public ICommand AddUserPhraseCommand { get; set; }

        [JsonIgnore]
        public ICommand RemoveUserAliasCommand { get; set; }

        [JsonIgnore]
        public ICommand RemoveUserPhraseCommand { get; set; }

        [JsonIgnore]
        public ICommand RemoveAllUserPhraseCommand { get; set; }

        /// <summary>
        /// Add user alias to a specific suerAilas list
        /// </summary>
        public void AddUserAlias()
        {
            if (string.IsNullOrEmpty(CurrentWord))
            {
                return;
            }

            // An existing alias with the same word has only its alias text updated. Otherwise a
            // new alias is created in the current prediction language with an empty image path. A
            // null alias becomes an empty string in both cases.
            if (UserAliases.Any(a => a.Word == CurrentWord))
            {
                var selectedUserAlias = UserAliases.FirstOrDefault(a => a.Word == CurrentWord);
                if (selectedUserAlias != null)
                {
                    selectedUserAlias.Alias = CurrentAlias ?? string.Empty;                   
                }
            }
            else
            {
                UserAliases.Add(new UserAlias
                {
                    Word = CurrentWord,
                    Alias = CurrentAlias ?? string.Empty,
                    WordLanguage = UserPredictionLanguage,
                    ImagePath = ""
                });
            }
        }

        /// <summary>
        /// Removes current user alias from user alias list
        /// </summary>
        public void RemoveUserAlias()
        {
            // The null check is on CurrentAlias, but the item removed is SelectedUserAlias.
            if (CurrentAlias == null)
            {
                return;
            }

            UserAliases.Remove(SelectedUserAlias);
        }

        /// <summary>
        /// Adds the user phrase in instance of String in a user content creator phrases list
        /// </summary>
        /// <param name="phraseText">the string text phrase</param>
        public void AddUserPhrase(string phraseText)
        {
            if (string.IsNullOrWhiteSpace(phraseText))
            {
                return;
            }

            if (UserPhrases == null)
            {
                UserPhrases = new ObservableCollection<string>();
            }

            // New phrases are inserted at index 0, so the list stays newest-first.
            UserPhrases.Insert(0, phraseText);
        }

        /// <summary>
        /// Remove a user phrase from a user content creator phrases list
        /// </summary>
        /// <param name="phraseText">the phrase string object text</param>
        public void RemoveUserPhrase(string phraseText)
        {
            if (string.IsNullOrWhiteSpace(phraseText))
            {
                return;
            }

            UserPhrases?.Remove(phraseText);
        }

        /// <summary>
        /// Remove all user phrases from a user content creator phrases list
        /// </summary>
        public void RemoveAllUserPhrases()
        {
            // Clears the same collection instance, so bound views empty without needing a new
            // list.
            UserPhrases?.Clear();
        }

        #endregion User Content Creator settings

        #region Input methods

        /// <summary>
        ///     Update the accessibility button action according to the
        ///     selected scanning type(Sequential, RowColumn or ColumnRow)
        /// </summary>
        private void UpdateAccessibilityButtonActionValue()
        {
            // Only buttons already in AccessibilityButtonsList are remapped. The actual change is
            // made on the Sensor properties matched by name. An unknown scan mode sets the action
            // to None.
            foreach (var button in AccessibilityButtonsList)
            {
                switch (button.ButtonName)
                {
                    // Up and left share a backward step and down and right share a forward step in
                    // row or column modes. For example, with ColumnRow both up and left become
                    // ColumnBackward.
                    case nameof(SensorUpButton):
                        switch (SelectedScanMode)
                        {
                            case nameof(CellsScanModeEnum.Sequential):
                                SensorUpButton.ActionValue = AccessibilityButtonAction.CellUpward;
                                break;

                            case nameof(CellsScanModeEnum.RowColumn):
                                SensorUpButton.ActionValue = AccessibilityButtonAction.RowBackward;
                                break;

                            case nameof(CellsScanModeEnum.ColumnRow):
                                SensorUpButton.ActionValue = AccessibilityButtonAction.ColumnBackward;
                                break;

                            default:
                                SensorUpButton.ActionValue = AccessibilityButtonAction.None;
                                break;
                        }

                        break;

                    case nameof(SensorDownButton):
                        switch (SelectedScanMode)
                        {
                            case nameof(CellsScanModeEnum.Sequential):
                                SensorDownButton.ActionValue = AccessibilityButtonAction.CellDownward;
                                break;

                            case nameof(CellsScanModeEnum.RowColumn):
                                SensorDownButton.ActionValue = AccessibilityButtonAction.RowForward;
                                break;

                            case nameof(CellsScanModeEnum.ColumnRow):
                                SensorDownButton.ActionValue = AccessibilityButtonAction.ColumnForward;
                                break;

                            default:
                                SensorDownButton.ActionValue = AccessibilityButtonAction.None;
                                break;
                        }

                        break;

                    case nameof(SensorLeftButton):
                        switch (SelectedScanMode)
                        {
                            case nameof(CellsScanModeEnum.Sequential):
                                SensorLeftButton.ActionValue = AccessibilityButtonAction.CellBackward;
                                break;

                            case nameof(CellsScanModeEnum.RowColumn):
                                SensorLeftButton.ActionValue = AccessibilityButtonAction.RowBackward;
                                break;

                            case nameof(CellsScanModeEnum.ColumnRow):
                                SensorLeftButton.ActionValue = AccessibilityButtonAction.ColumnBackward;
                                break;

                            default:
                                SensorLeftButton.ActionValue = AccessibilityButtonAction.None;
                                break;
                        }

                        break;

                    case nameof(SensorRightButton):
                        switch (SelectedScanMode)
                        {
                            case nameof(CellsScanModeEnum.Sequential):
                                SensorRightButton.ActionValue = AccessibilityButtonAction.CellForward;
                                break;

                            case nameof(CellsScanModeEnum.RowColumn):
                                SensorRightButton.ActionValue = AccessibilityButtonAction.RowForward;
                                break;

                            case nameof(CellsScanModeEnum.ColumnRow):
                                SensorRightButton.ActionValue = AccessibilityButtonAction.ColumnForward;
                                break;

                            default:
                                SensorRightButton.ActionValue = AccessibilityButtonAction.None;
                                break;
                        }

                        break;

                    case nameof(SensorSelectButton):
                        switch (SelectedScanMode)
                        {
                            case nameof(CellsScanModeEnum.Sequential):
                            case nameof(CellsScanModeEnum.RowColumn):
                            case nameof(CellsScanModeEnum.ColumnRow):
                                SensorSelectButton.ActionValue = AccessibilityButtonAction.Select;
                                break;

                            default:
                                SensorSelectButton.ActionValue = AccessibilityButtonAction.None;
                                break;
                        }

                        break;

                    case nameof(SensorServiceButton1): break;

                    case nameof(SensorServiceButton2): break;

                    case nameof(SensorServiceButton3): break;
                }
            }

            // Rebuilding afterwards puts the Sensor property instances back into the list, in case
            // it held older instances.
            this.ReloadAccessibilityButtons();
        }

        public void ReloadAccessibilityButtons()
        {
            if (AccessibilityButtonsList == null)
            {
                return;
            }

            // The list is cleared and refilled in a fixed order. Views that bind to the collection
            // get reset and add notifications rather than a new collection.
            this.AccessibilityButtonsList.Clear();
            this.AccessibilityButtonsList.Add(this.SensorUpButton);
            this.AccessibilityButtonsList.Add(this.SensorDownButton);
            this.AccessibilityButtonsList.Add(this.SensorLeftButton);
            this.AccessibilityButtonsList.Add(this.SensorRightButton);
            this.AccessibilityButtonsList.Add(this.SensorSelectButton);
            this.AccessibilityButtonsList.Add(this.SensorServiceButton1);
            this.AccessibilityButtonsList.Add(this.SensorServiceButton2);
            this.AccessibilityButtonsList.Add(this.SensorServiceButton3);
        }

        #endregion Input methods

        #region Imported methods from previous versions

        private void InstanceOcularParameters()
        {
            // Creates parameters only when none exist. This goes through the property setter, so
            // PropertyChanged fires for the new instance.
            if (this.OcularParameters == null)
            {
                this.OcularParameters = new OcularParameters();
            }
        }

        #endregion Imported methods from previous versions
    }
}
