/*
 * Bindable settings for an eye tracker: camera values, tracking eyes, blink timing, zoom lens,
 * autoclick and calibration-target appearance. Most setters return early when the value is
 * unchanged, store it, raise PropertyChanged, and many then send the new value to
 * ConsoleLinker.Instance.UpdateSettings under the property's name, with enums sent as int. The
 * constructor uses reflection to push the starting values of scalar properties the same way. The
 * current calibration image path is derived from the selected target and the custom path, and the
 * blink minimum and maximum are kept in order and copied into millisecond fields.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Matrix.Shared.Models
{
    [Serializable]
    public class OcularParameters : INotifyPropertyChanged
    {
        private EyeTrackers _selectedEyeTracker;
        public EyeTrackers SelectedEyeTracker
        {
            get => _selectedEyeTracker;
            set
            {
                // This runs before the equality check, so the code box visibility is recomputed
                // even when the same tracker is assigned again. It is true only for LorvitixV1 and
                // LorvitixV3.
                if (value == EyeTrackers.LorvitixV1 || value == EyeTrackers.LorvitixV3)
                    IsEyeTrackerCodeVisible = true;
                else
                    IsEyeTrackerCodeVisible = false;

                if (_selectedEyeTracker == value) return;
                _selectedEyeTracker = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(SelectedEyeTracker), (int)_selectedEyeTracker);
            }
        }

        private bool _isEyeTrackerCodeVisible;
        /// <summary>
        /// Only SelectedEyeTracker drives this value, and it is not sent to ConsoleLinker.
        /// </summary>
        public bool IsEyeTrackerCodeVisible { get => _isEyeTrackerCodeVisible; set { if (_isEyeTrackerCodeVisible == value) return; _isEyeTrackerCodeVisible = value; RaisePropertyChanged(); } }

        private string _eyeTrackerCode = "";
        public string EyeTrackerCode { get => _eyeTrackerCode; set { if (_eyeTrackerCode == value) return; _eyeTrackerCode = value; RaisePropertyChanged(); } }

        /// <summary>
        /// The default target is "Standard" with a null path. Because this initializer bypasses the
        /// setter, CurrentCalibrationTargetPath starts as null.
        /// </summary>
        private KeyValuePair<string, string> _selectedCalibrationTarget = new KeyValuePair<string, string>("Standard", null);
        public KeyValuePair<string, string> SelectedCalibrationTarget
        {
            get => _selectedCalibrationTarget;
            set
            {
                // KeyValuePair equality compares both the key and the value, so a target with the
                // same name but a different path still counts as a change.
                if (_selectedCalibrationTarget.Equals(value)) return;
                _selectedCalibrationTarget = value;
                RaisePropertyChanged();
                // Recomputes the displayed path only after subscribers have seen the new target.
                OnCurrentCalibrationTargetChanged(value);
            }
        }

        private string customCalibrationTargetPath;
        public string CustomCalibrationTargetPath
        {
            get => customCalibrationTargetPath;
            set
            {
                if (customCalibrationTargetPath == value)
                    return;
                customCalibrationTargetPath = value;
                RaisePropertyChanged();
                // The custom path is copied into the current path only while "PersonalImage" is
                // selected. Otherwise it is kept until that target is chosen, when
                // OnCurrentCalibrationTargetChanged copies it. The result is the same whichever of
                // the two setters runs first, for example during JSON deserialization.
                if (SelectedCalibrationTarget.Key == "PersonalImage")
                    CurrentCalibrationTargetPath = value;
            }
        }

        private string currentCalibrationTargetPath;
        /// <summary>
        /// This value is not persisted because it is always rebuilt from SelectedCalibrationTarget
        /// and CustomCalibrationTargetPath.
        /// </summary>
        [JsonIgnore]
        public string CurrentCalibrationTargetPath { 
            get => currentCalibrationTargetPath; 
            set
            {
                if (currentCalibrationTargetPath == value)
                    return;
                currentCalibrationTargetPath = value;
                RaisePropertyChanged();
            }
        }

        private int _gain = 15;
        /// <summary>
        /// The default is 15. The choices offered are in GainValues (0 to 29). FPS and Smoothness
        /// below follow the same pattern: check for a change, store, notify, then send.
        /// </summary>
        public int Gain
        {
            get => _gain;
            set
            {
                if (_gain == value) return;
                _gain = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(Gain), _gain);
            }
        }

        private int _fps = 24;
        public int FPS
        {
            get => _fps;
            set
            {
                if (_fps == value) return;
                _fps = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(FPS), _fps);

            }
        }

        private int _smoothness = 28;
        public int Smoothness
        {
            get => _smoothness;
            set
            {
                if (_smoothness == value) return;
                _smoothness = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(Smoothness), _smoothness);


            }
        }


        private bool m_glassesMode;
        public bool GlassesMode
        {
            get => m_glassesMode;
            set
            {
                if (m_glassesMode == value) return;
                m_glassesMode = value;
                RaisePropertyChanged();
                ConsoleLinker.Instance.UpdateSettings(nameof(GlassesMode), m_glassesMode);

            }
        }

        private bool m_outdoorMode;
        public bool OutdoorMode
        {
            get => m_outdoorMode;
            set
            {
                if (m_outdoorMode == value) return;
                m_outdoorMode = value;
                RaisePropertyChanged();
                ConsoleLinker.Instance.UpdateSettings(nameof(OutdoorMode), m_outdoorMode);

            }
        }

        private bool m_improveBadTargets;
        public bool ImproveBadTargets
        {
            get => m_improveBadTargets;
            set
            {
                if (m_improveBadTargets == value) return;
                m_improveBadTargets = value;
                RaisePropertyChanged();
                ConsoleLinker.Instance.UpdateSettings(nameof(ImproveBadTargets), m_improveBadTargets);


            }
        }

        private bool _useIntelligazeCalibration;
        /// <summary>
        /// Only raises PropertyChanged and is not sent to ConsoleLinker, unlike the other tracking
        /// flags around it.
        /// </summary>
        public bool UseIntelligazeCalibration
        {
            get => _useIntelligazeCalibration;
            set
            {
                if (_useIntelligazeCalibration == value) return;
                _useIntelligazeCalibration = value;
                RaisePropertyChanged();
            }
        }

        private bool _zoomWithLens = true;
        public bool ZoomWithLens
        {
            get => _zoomWithLens;
            set
            {
                if (_zoomWithLens == value) return;
                _zoomWithLens = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(ZoomWithLens), _zoomWithLens);

            }
        }


        private float _zoomFactor = 4f;
        public float ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                if (_zoomFactor == value) return;
                _zoomFactor = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(ZoomFactor), _zoomFactor);

            }
        }


        private OcularSelection _trackingClick = OcularSelection.Autoclick;
        public OcularSelection TrackingClick
        {
            get => _trackingClick;
            set
            {
                if (_trackingClick == value) return;
                _trackingClick = value;
                RaisePropertyChanged();
                // Reads the value back through the property getter, which returns the field that
                // was just set, and sends it as int.
                ConsoleLinker.Instance.UpdateSettings(nameof(TrackingClick), (int)TrackingClick);
            }
        }

        private EyesToTracker _selectedTrackingEyes;
        public EyesToTracker SelectedTrackingEyes
        {
            get => _selectedTrackingEyes;
            set
            {
                if (_selectedTrackingEyes == value) return;
                _selectedTrackingEyes = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(SelectedTrackingEyes), (int)_selectedTrackingEyes);
            }
        }

        private EyesToTrackIntelliGaze _selectedTrackingEyesIntelliGaze;
        public EyesToTrackIntelliGaze SelectedTrackingEyesIntelliGaze
        {
            get => _selectedTrackingEyesIntelliGaze;
            set
            {
                if (_selectedTrackingEyesIntelliGaze == value) return;
                _selectedTrackingEyesIntelliGaze = value;
                RaisePropertyChanged();

                ConsoleLinker.Instance.UpdateSettings(nameof(SelectedTrackingEyesIntelliGaze), (int)_selectedTrackingEyesIntelliGaze);
            }
        }




        private bool _isPointerCursorVisible;
        public bool IsPointerCursorVisible { get => _isPointerCursorVisible; set { if (_isPointerCursorVisible == value) return; _isPointerCursorVisible = value; RaisePropertyChanged(); } }


        private float _blinkMinimumSeconds = 0.5f;
        public float BlinkMinimumSeconds
        {
            get => _blinkMinimumSeconds;
            set
            {
                if (_blinkMinimumSeconds == value) return;
                _blinkMinimumSeconds = value;
                // Converts seconds to whole milliseconds, for example 0.5 becomes 500.
                // Convert.ToUInt16 rounds to the nearest value and throws OverflowException if the
                // result is below 0 or above 65535, that is, for inputs above about 65.5 seconds
                // or below zero.
                Eyelids_MinThreshold = Convert.ToUInt16(value * 1000);
                RaisePropertyChanged();
                // Keeps min ≤ max by raising the maximum. For example, setting the minimum to 2.0
                // while the maximum is 1.5 sets the maximum to 2.0. The maximum's own check (2.0 <
                // 2.0) is then false, so the two setters do not call each other in a loop.
                if (value > BlinkMaximumSeconds)
                    BlinkMaximumSeconds = value;
                ConsoleLinker.Instance.UpdateSettings(nameof(BlinkMinimumSeconds), (int)_blinkMinimumSeconds);

            }
        }
        private float _blinkMaximumSeconds = 1.5f;
        public float BlinkMaximumSeconds
        {
            get => _blinkMaximumSeconds;
            set
            {
                if (_blinkMaximumSeconds == value) return;
                _blinkMaximumSeconds = value;
                Eyelids_MaxThreshold = Convert.ToUInt16(value * 1000);
                RaisePropertyChanged();
                // The mirror image of the minimum's clamp: lowering the maximum below the minimum
                // pulls the minimum down to the same value.
                if (value < BlinkMinimumSeconds)
                    BlinkMinimumSeconds = value;
                ConsoleLinker.Instance.UpdateSettings(nameof(BlinkMaximumSeconds), (int)_blinkMaximumSeconds);

            }
        }



        /// <summary>
        /// These are public fields, not properties, so they raise no change events and the
        /// constructor's GetProperties loop never sends them. The blink setters are the only code
        /// here that updates the two Eyelids fields, and their defaults match the 0.5 s and 1.5 s
        /// blink defaults.
        /// </summary>
        public int Eyelids_MinThreshold = 500;
        public int Eyelids_MaxThreshold = 1500;

        /// <summary>
        /// These fields are not read or written anywhere else in this class.
        /// </summary>
        public int Sensor_TempoMin = 750;
        public int Sensor_TempoMax = 1500;
        public bool Sensor_InstaClick = true;


        private int _eyeTrackingSensitivity = 4;
        public int EyeTrackingSensitivity
        {
            get => _eyeTrackingSensitivity;
            set
            {
                if (_eyeTrackingSensitivity == value)
                    return;
                _eyeTrackingSensitivity = value;
                ConsoleLinker.Instance.UpdateSettings(nameof(EyeTrackingSensitivity), _eyeTrackingSensitivity);
                RaisePropertyChanged();
            }
        }

        private float _dLensTimeInSecToStartZoom = 1;
        public float DLensTimeInSecToStartZoom
        {
            get => _dLensTimeInSecToStartZoom;
            set
            {
                if (_dLensTimeInSecToStartZoom == value)
                    return;
                _dLensTimeInSecToStartZoom = value;
                ConsoleLinker.Instance.UpdateSettings(nameof(DLensTimeInSecToStartZoom), _dLensTimeInSecToStartZoom);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Whether the D-Lens zoom is used during calibration; sent with the other settings.
        /// </summary>
        public bool isDLensCalibrationZoom { get; set; }

        private AutoSelectionShape _selectedAutoclickShape = AutoSelectionShape.CircleCompletion;
        public AutoSelectionShape SelectedAutoclickShape { get => _selectedAutoclickShape; set { if (_selectedAutoclickShape == value) return; _selectedAutoclickShape = value; RaisePropertyChanged(); } }

        private float _pcControlAutoclickDurationSeconds = 2.5f;
        public float PcControlAutoclickDurationSeconds { 
            get => _pcControlAutoclickDurationSeconds; 
            set
            {
                if (_pcControlAutoclickDurationSeconds == value)
                    return;
                _pcControlAutoclickDurationSeconds = value; 
                RaisePropertyChanged();
                ConsoleLinker.Instance.UpdateSettings(nameof(PcControlAutoclickDurationSeconds), _pcControlAutoclickDurationSeconds);

            }
        }
        private float _autoclickDurationSeconds = 1.5f;
        /// <summary>
        /// Unlike PcControlAutoclickDurationSeconds, this duration only raises PropertyChanged and
        /// is not sent to ConsoleLinker.
        /// </summary>
        public float AutoclickDurationSeconds { 
            get => _autoclickDurationSeconds; 
            set
            {
                if (_autoclickDurationSeconds == value)
                    return;
                _autoclickDurationSeconds = value; 
                RaisePropertyChanged();
            }
        }

        private int _autoclickAnimationFilling = 50;
        public int AutoclickAnimationFilling { get => _autoclickAnimationFilling; set { if (_autoclickAnimationFilling == value) return; _autoclickAnimationFilling = value; RaisePropertyChanged(); } }
        private bool _repeatAutoSelection = true;
        public bool RepeatAutoSelection { get => _repeatAutoSelection; set { if (value == _repeatAutoSelection) return; _repeatAutoSelection = value; RaisePropertyChanged(); } }
        private float _repeatDelay = 1f;
        public float RepeatDelay { get => _repeatDelay; set { if (value == _repeatDelay) return; _repeatDelay = value; RaisePropertyChanged(); } }


        public int _targetNumber = 9;
        /// <summary>
        /// This setter has no equality check, so it raises PropertyChanged on every assignment. The
        /// choices offered are in TargetNumberRange: 5, 9 or 16.
        /// </summary>
        public int TargetNumber { get => _targetNumber; set { _targetNumber = value; RaisePropertyChanged(); } }

        private float _targetTime = 1.5f;
        public float TargetTime { get => _targetTime; set { if (_targetTime == value) return; _targetTime = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Colors are stored as "#AARRGGBB" strings and are not validated. Like TargetNumber, these
        /// color setters raise PropertyChanged on every assignment.
        /// </summary>
        private string _calibrationBackColor = "#FFF4F4F5";
        public string CalibrationBackColor { get => _calibrationBackColor; set { _calibrationBackColor = value; RaisePropertyChanged(); } }

        private string _calibrationTargetExternalColor = "#FFFF0000";
        public string CalibrationTargetExternalColor { get => _calibrationTargetExternalColor; set { _calibrationTargetExternalColor = value; RaisePropertyChanged(); } }

        private string _calibrationTargetInternalColor = "#FFFFFFFF";
        public string CalibrationTargetInternalColor { get => _calibrationTargetInternalColor; set { _calibrationTargetInternalColor = value; RaisePropertyChanged(); } }

        private CalibrationTargetSize _selectedCalibrationTargetSize = CalibrationTargetSize.Normal;
        public CalibrationTargetSize SelectedCalibrationTargetSize { get => _selectedCalibrationTargetSize; set { if (_selectedCalibrationTargetSize == value) return; _selectedCalibrationTargetSize = value; RaisePropertyChanged(); } }

        private bool _isCalibrationTargetAnimated;
        public bool IsCalibrationTargetAnimated { get => _isCalibrationTargetAnimated; set { if (_isCalibrationTargetAnimated == value) return; _isCalibrationTargetAnimated = value; RaisePropertyChanged(); } }

        private bool _canShowGazingResults;
        public bool CanShowGazingResults { get => _canShowGazingResults; set { if (_canShowGazingResults == value) return; _canShowGazingResults = value; RaisePropertyChanged(); } }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so each setter calls this
        /// with no argument. A setter called from inside another setter raises the event for its
        /// own name.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Generated Properties for Non Serialized

        //----------- NON-SERIALIZED PROPERTIES-------------->

        [XmlIgnore, JsonIgnore]
        public int[] TargetNumberRange => new int[] { 5, 9, 16 };

        /// <summary>
        /// Builds a new list on every read: Enumerable.Range(0, 30) gives 0 through 29.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public List<int> GainValues => Enumerable.Range(0, 30).ToList();


        /// <summary>
        /// Range(10, 51) gives 51 values, 10 through 60.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public List<int> FPSValues => Enumerable.Range(10, 51).ToList();


        /// <summary>
        /// Range(1, 200) gives 1 through 200.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public List<int> SmoothnessValues => Enumerable.Range(1, 200).ToList();


        #endregion

        #region Converters
        /// <summary>
        /// Runs after all field initializers, so the values pushed are the defaults (for example
        /// Gain 15, FPS 24, Smoothness 28). No setter runs here, so no change events are raised.
        /// </summary>
        public OcularParameters()
        {
            foreach (PropertyInfo p in typeof(OcularParameters).GetProperties())
            {
                var val = p.GetValue(this);
                // bool, KeyValuePair, list and array properties match neither branch and are not
                // sent. A null string property is skipped as well, because null fails every type
                // test.
                if (val is int || val is string || val is float || val is double)
                {
                    ConsoleLinker.Instance.UpdateSettings(p.Name, val);
                }
                else if (val is Enum)
                {
                    // Unboxing a boxed enum straight to int works only when the enum's underlying
                    // type is int; otherwise it throws InvalidCastException.
                    int value = (int)val;
                    ConsoleLinker.Instance.UpdateSettings(p.Name, value);
                }
            }
        }
        public string HexFromArgb(int argb)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(argb);
            return '#' + c.Name; //.NET 4 contains a hex representation in the Name.
        }
        public int ArgbFromHex(string hex)
        {
            //there is no way to convert from a hex string to an int color in a PCL
            return Color.AliceBlue.ToArgb();
        }
        #endregion Converters

        void OnCurrentCalibrationTargetChanged(KeyValuePair<string, string> calibrationTarget)
        {
            // Example: selecting ("PersonalImage", x) sets the current path to
            // CustomCalibrationTargetPath and ignores x. Selecting ("Standard", null) sets it to
            // null.
            if (calibrationTarget.Key == "PersonalImage")
            {
                CurrentCalibrationTargetPath = CustomCalibrationTargetPath;
            }
            else
            {
                CurrentCalibrationTargetPath = calibrationTarget.Value;
            }
        }
    }
}
