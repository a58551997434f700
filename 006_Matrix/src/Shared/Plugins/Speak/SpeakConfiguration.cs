/*
 * Holds the Speak plugin's speech settings on top of ConfigBase: the TTS brand and voice, a
 * default text, whether a specific text is read, and the voice name, boost and speed. Every setter
 * follows one pattern. It compares the new value with the stored one and does nothing when they
 * are equal. Otherwise it stores the value and calls OnPropertyChanged with the previous value, so
 * a listener can see what was replaced.
 */
using System.Runtime.CompilerServices;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;

namespace Matrix.Shared.Plugins.Speak
{
    public class SpeakConfiguration : ConfigBase
    {
        private string _selectedTTSBrand;
        public string SelectedTTSBrand
        {
            get { return _selectedTTSBrand; }
            set
            {
                if (_selectedTTSBrand != value)
                {
                    // The old value is captured before the field is overwritten, because
                    // OnPropertyChanged is handed the previous value rather than the new one.
                    var old = _selectedTTSBrand;
                    _selectedTTSBrand = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private TTSVoiceInfo _selectedCurrentUserTtsVoice;
        public TTSVoiceInfo SelectedCurrentUserTtsVoice
        {
            get { return _selectedCurrentUserTtsVoice; }
            set
            {
                // The != uses whatever equality TTSVoiceInfo defines; if it defines none, a
                // different instance with identical contents still counts as a change and raises a
                // notification.
                if (_selectedCurrentUserTtsVoice != value)
                {
                    var old = _selectedCurrentUserTtsVoice;
                    _selectedCurrentUserTtsVoice = value;
                    OnPropertyChanged(old);
                }
            }
        }


        /// <summary>
        /// Leaves every field at its default: strings and the voice null, ReadSpecificText false,
        /// and boost and speed 0.
        /// </summary>
        public SpeakConfiguration()
        {
        }

        private string _defaultTextToSpeech;
        public string DefaultTextToSpeech
        {
            get { return _defaultTextToSpeech; }
            set
            {
                if (_defaultTextToSpeech != value)
                {
                    var old = _defaultTextToSpeech;
                    _defaultTextToSpeech = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private bool _readSpecificText;
        public bool ReadSpecificText
        {
            get { return _readSpecificText; }
            set
            {
                // Same rule as the other setters, written with an early return: assigning the bool
                // it already holds raises nothing.
                var old = _readSpecificText;
                if (old == value)
                    return;
                _readSpecificText = value;
                OnPropertyChanged(old);
            }
        }

        private string _voiceName;
        public string VoiceName
        {
            get { return _voiceName; }
            set
            {
                if (_voiceName != value)
                {
                    var old = _voiceName;
                    _voiceName = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Any int is stored as given; this class applies no range or clamping to boost or speed.
        /// </summary>
        private int _voiceBoost;
        public int VoiceBoost
        {
            get { return _voiceBoost; }
            set
            {
                if (_voiceBoost != value)
                {
                    var old = _voiceBoost;
                    _voiceBoost = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private int _voiceSpeed;
        public int VoiceSpeed
        {
            get { return _voiceSpeed; }
            set
            {
                if (_voiceSpeed != value)
                {
                    var old = _voiceSpeed;
                    _voiceSpeed = value;
                    OnPropertyChanged(old);
                }
            }
        }
    }
}
