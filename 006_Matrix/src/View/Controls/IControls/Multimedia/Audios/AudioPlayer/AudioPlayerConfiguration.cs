/*
 * Holds an audio player's starting track, volume and mute state. Each setter returns early when
 * the value is unchanged, and otherwise stores the new value and calls OnPropertyChanged with the
 * previous one.
 */
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer
{
    public class AudioPlayerConfiguration : MediaPlayerConfigurationBase
    {
        private object _startingTrack;
        public object StartingTrack
        {
            get => _startingTrack;
            set
            {
                var oldValue = _startingTrack;
                // Object == compares references, so a different instance holding an equal value,
                // such as a newly boxed number, counts as a change.
                if (oldValue==value)
                {
                    return;
                }

                _startingTrack = value;
                OnPropertyChanged(oldValue);
            }
        }

        private double _volume;
        public double Volume
        {
            get => _volume;
            set
            {
                var oldValue = _volume;
                // Exact double comparison, so 0.5 and 0.50000001 differ and raise a notification.
                if (oldValue == value)
                {
                    return;
                }

                _volume = value;
                OnPropertyChanged(oldValue);
            }
        }

        private bool _isMuted;
        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                var oldValue = _isMuted;
                if (oldValue == value)
                {
                    return;
                }

                _isMuted = value;
                OnPropertyChanged(oldValue);
            }
        }
    }
}
