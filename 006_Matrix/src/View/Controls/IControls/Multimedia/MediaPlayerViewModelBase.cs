/*
 * Keeps the state of a media player plugin: the selected media file, playback state, progress,
 * volume and mute, plus the commands that drive them. Init must run before any command exists.
 * Init also hooks the MultimediaHelper's selection and close events, but only if MultimediaHelper
 * was assigned beforehand. A selection from the helper goes into SelectedMediaFile, whose change
 * handler moves to Standby, fills the file properties and name, raises SelectedMediaFileChanged
 * and, for a non-null file, starts Play. Every setter ignores equal values, so notifications and
 * events fire only on real changes. Dispose clears the selection, unhooks the helper and drops the
 * commands.
 */
using Matrix.Shared.Utility.Events;

namespace Matrix.View.Controls.IControls.Multimedia
{
using System;
using System.Linq.Expressions;

using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

    /// <summary>
    /// T is the plugin configuration type; the new() constraint lets generic code create it with
    /// new T().
    /// </summary>
    public class MediaPlayerViewModelBase<T> : VMPluginContent<T>
        where T: MediaPlayerConfigurationBase, new()
    {
        /// <summary>
        /// Held as object because the selection can be a Windows StorageFile, a CrossFileInfo or
        /// any other value; SetSelectedMediaFileName handles each case.
        /// </summary>
        private object _selectedMediaFile;

        /// <summary>
        /// Assign this before Init: HookEvents and UnhookEvents read it at call time, and setting
        /// it later does not subscribe to the new helper.
        /// </summary>
        public MultimediaHelperBase MultimediaHelper { get; set; }

        /// <summary>
        /// Typed object, but this class only assigns it a file name string or null, through
        /// SetSelectedMediaFileName.
        /// </summary>
        object _selectedMediaFileName;



        string _mediaDurationDisplay;


        MediaPlaybackStates _currentMediaPlaybackState;

        bool _isPlaying;

        string _mediaProgressDisplay;

        double _mediaProgressPercentage;

        TimeSpan _mediaProgress;



        /// <summary>
        /// SetVolume keeps this between 0 and 1, but the public setter does not clamp;
        /// VolumeDisplay mirrors it as a 0–100 integer.
        /// </summary>
        double _volume;

        int _volumeDisplay;

        bool _isMuted;


        /// <summary>
        /// Occurs when [selected media file changed].
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs> SelectedMediaFileChanged;

        /// <summary>
        /// Occurs when [media progress changed].
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<TimeSpan>> MediaProgressChanged;

        /// <summary>
        /// Occurs when [current media playback state changed].
        /// </summary>
        public event EventHandler<MediaPlaybackStatesEventArgs> CurrentMediaPlaybackStateChanged;

        /// <summary>
        /// Occurs when [volume changed].
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<double>> VolumeChanged;

        /// <summary>
        /// Occurs when [muted].
        /// </summary>
        public event EventHandler<VolumeEventArgs> Muted;

        /// <summary>
        /// Occurs when [unmuted].
        /// </summary>
        public event EventHandler<VolumeEventArgs> Unmuted;

        /// <summary>
        /// All commands stay null until Init runs, and Dispose sets them back to null.
        /// </summary>
        public Command PlayCommand { get; private set; }

        public Command StopCommand { get; private set; }

        public Command PauseCommand { get; private set; }

        public Command InvertPlayingCommand { get; private set; }

        /// <summary>
        /// Its parameter must be a boxed TimeSpan (see Init).
        /// </summary>
        public Command SetProgressCommand { get; private set; }

        public Command PreviousCommand { get; private set; }

        public Command NextCommand { get; private set; }

        /// <summary>
        /// Values are compared with == on object, which compares references. A different instance
        /// for the same file therefore still counts as a change and restarts playback through
        /// OnSelectedMediaFileChanged.
        /// </summary>
        public object SelectedMediaFile
        {
            get { return _selectedMediaFile; }
            set
            {
                var oldValue = _selectedMediaFile;
                if (oldValue == value)
                    return;
                _selectedMediaFile = value;
                OnPropertyChanged(oldValue, nameof(this.SelectedMediaFile));
                OnSelectedMediaFileChanged(oldValue, value);
            }
        }

        public object SelectedMediaFileName
        {
            get { return _selectedMediaFileName; }
            set
            {
                var oldValue = _selectedMediaFileName;
                if (oldValue == value)
                    return;
                _selectedMediaFileName = value;
                OnPropertyChanged(oldValue, nameof(this.SelectedMediaFileName));
            }
        }

        /// <summary>
        /// Only code in this assembly can set it, and nothing in this class assigns it.
        /// </summary>
        public string MediaDurationDisplay
        {
            get { return _mediaDurationDisplay; }
            internal set
            {
                var oldValue = _mediaDurationDisplay;
                if (oldValue == value)
                    return;
                _mediaDurationDisplay = value;
                OnPropertyChanged(oldValue, nameof(this.MediaDurationDisplay));

            }
        }


        // Useful for style triggers
        public MediaPlaybackStates CurrentMediaPlaybackState
        {
            get
            {
                return _currentMediaPlaybackState;
            }
            // CurrentMediaPlaybackStateChanged is raised after the property notification and only
            // when the state really differs, so calling Play twice raises it once.
            set
            {
                var oldValue = _currentMediaPlaybackState;
                if (oldValue == value)
                    return;
                _currentMediaPlaybackState = value;
                OnPropertyChanged(oldValue, nameof(this.CurrentMediaPlaybackState));
                OnCurrentMediaPlaybackStateChanged(value);
            }
        }


        public bool IsPlaying
        {
            get
            {
                return (_isPlaying);
            }
            set
            {
                var oldValue = _isPlaying;
                if (oldValue == value)
                    return;
                _isPlaying = value;
                OnPropertyChanged(oldValue, nameof(this.IsPlaying));
            }
        }



        /// <summary>
        /// This class never derives the progress text or percentage from MediaProgress; callers
        /// keep them in step. The exceptions are that Stop zeroes the percentage and a new
        /// selection clears the text.
        /// </summary>
        public string MediaProgressDisplay
        {
            get { return _mediaProgressDisplay; }
            set
            {
                var oldValue = _mediaProgressDisplay;
                if (oldValue == value)
                    return;
                _mediaProgressDisplay = value;
                OnPropertyChanged(oldValue, nameof(this.MediaProgressDisplay));
            }
        }

        public double MediaProgressPercentage
        {
            get { return _mediaProgressPercentage; }
            set
            {
                var oldValue = _mediaProgressPercentage;
                if (oldValue == value)
                    return;
                _mediaProgressPercentage = value;
                OnPropertyChanged(oldValue, nameof(this.MediaProgressPercentage));
            }
        }


        /// <summary>
        /// The setter calls the virtual OnMediaProgressChanged, so subclasses can react to progress
        /// updates, including the reset to zero done by Stop.
        /// </summary>
        public TimeSpan MediaProgress
        {
            get
            {
                return _mediaProgress;
            }
            set
            {
                TimeSpan oldValue = _mediaProgress;
                if (oldValue == value)
                    return;
                _mediaProgress = value;

                OnPropertyChanged(oldValue, nameof(this.MediaProgress));
                OnMediaProgressChanged(oldValue, value);
            }
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                var oldValue = _volume;
                if (oldValue == value)
                    return;
                _volume = value;
                OnPropertyChanged(oldValue, nameof(this.Volume));
                OnVolumeChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Computed in OnVolumeChanged; setting it directly does not change Volume.
        /// </summary>
        public int VolumeDisplay
        {
            get { return _volumeDisplay; }
            set
            {
                var oldValue = _volumeDisplay;
                if (oldValue == value)
                    return;
                _volumeDisplay = value;
                OnPropertyChanged(oldValue, nameof(this.VolumeDisplay));
            }
        }


        /// <summary>
        /// Muting leaves Volume as it is; Muted and Unmuted handlers receive the unchanged Volume
        /// value.
        /// </summary>
        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                var oldValue = _isMuted;
                if (oldValue == value)
                    return;
                _isMuted = value;
                OnPropertyChanged(oldValue, nameof(this.IsMuted));
                OnIsMutedChanged(value);
            }
        }

        /// <summary>
        /// Passes a query predicate that is false for every Content item, no includes, and
        /// NoSetCurrent set to true.
        /// </summary>
        public MediaPlayerViewModelBase()
            : base(x => false, null, true)
        {

        }

        public MediaPlayerViewModelBase(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {

        }
        /// <summary>
        /// Copies the query, the includes and the NoSetCurrent flag from an existing view model.
        /// </summary>
        public MediaPlayerViewModelBase(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }


        /// <summary>
        /// Commands are created after base.Init, and Volume is set to 1 last. Because the field
        /// starts at 0, that assignment fires OnVolumeChanged, which sets VolumeDisplay to 100 and
        /// raises VolumeChanged to any handler already attached.
        /// </summary>
        public override void Init()
        {
            base.Init();
            PlayCommand = new Command(this.Play);
            PauseCommand = new Command(this.Pause);
            StopCommand = new Command(this.Stop);
            InvertPlayingCommand = new Command(this.InvertPlaying);
            // A parameter that is not a boxed TimeSpan, including null, makes this cast throw.
            SetProgressCommand = new Command((object progress) =>
            {
                SetMediaProgress((TimeSpan)progress);
            });
            PreviousCommand = new Command(this.Previous);
            NextCommand = new Command(this.Next);

            // Subscribes only if MultimediaHelper is already set at this point.
            this.HookEvents();
            this.SubscribeToMessaging();
            this.Volume = 1;
        }


        /// <summary>
        /// Empty virtual hook; Init calls it, and Dispose calls the matching
        /// UnsubscribeFromMessaging.
        /// </summary>
        internal virtual void SubscribeToMessaging()
        {

        }

        internal virtual void UnsubscribeFromMessaging()
        {
        }


        /// <summary>
        /// Must be paired with UnhookEvents on the same helper instance; otherwise the helper keeps
        /// this view model reachable through its handlers.
        /// </summary>
        internal virtual void HookEvents()
        {
            if (MultimediaHelper != null)
            {
                MultimediaHelper.SelectedMediaFileChanged += this.AudiosHelper_SelectedMediaFileChanged;
                MultimediaHelper.PlayerClosed += this.AudiosHelper_PlayerClosed;
            }
        }

        internal virtual void UnhookEvents()
        {
            if (MultimediaHelper != null)
            {
                MultimediaHelper.SelectedMediaFileChanged -= this.AudiosHelper_SelectedMediaFileChanged;
                MultimediaHelper.PlayerClosed -= this.AudiosHelper_PlayerClosed;
            }
        }

        /// <summary>
        /// Routes the helper's new selection through the SelectedMediaFile setter so that the
        /// normal change handling runs.
        /// </summary>
        private void AudiosHelper_SelectedMediaFileChanged(object sender, PropertyValueChangedEventArgs e)
        {
            this.SelectedMediaFile = e.NewValue ;
        }

        /// <summary>
        /// The steps run in a set order: the progress text is cleared and the state goes to
        /// Standby, subclasses fill file properties, the name is set, and only then is
        /// SelectedMediaFileChanged raised, so listeners see the new file already described.
        /// </summary>
        private void OnSelectedMediaFileChanged(object oldFile, object newFile)
        {
            MediaProgressDisplay = string.Empty;
            this.Standby();
            this.SetSelectedMediaFileProperties(newFile);
            this.SetSelectedMediaFileName(newFile);
            PropertyValueChangedEventArgs args = new PropertyValueChangedEventArgs(oldFile, newFile);
            RaiseSelectedFileChanged(args);
            // Runs only when a new file is selected; clearing the selection stays in Standby.
            if (newFile != null)
                this.Play();
        }


        /// <summary>
        /// Raises the <see cref="E:SelectedFileChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="PropertyValueChangedEventArgs"/> instance containing the event data.</param>
        private void RaiseSelectedFileChanged(PropertyValueChangedEventArgs args)
        {
            this.SelectedMediaFileChanged?.Invoke(this, args);
        }

        /// <summary>
        /// A StorageFile yields its Name and a CrossFileInfo its DisplayName; null or any other
        /// type clears the name to null.
        /// </summary>
        protected void SetSelectedMediaFileName(object selectedMediaFile)
        {
            if (selectedMediaFile is Windows.Storage.StorageFile)
            {
                SelectedMediaFileName = ((Windows.Storage.StorageFile)selectedMediaFile).Name;
            }
            else if (selectedMediaFile is CrossFileInfo)
            {
                SelectedMediaFileName = ((CrossFileInfo)selectedMediaFile).DisplayName;
            }
            else
            {
                SelectedMediaFileName = null;
            }

        }

        /// <summary>
        /// Formats the absolute value of time as h:mm:ss when there are hours, otherwise as m:ss
        /// with unpadded minutes; only the Hours component (0–23) is read, so whole days do not
        /// appear. Examples: 1h5m7s gives "1:05:07", 3m4s gives "3:04", zero gives "0:00", and
        /// minus 45 seconds gives "0:45".
        /// </summary>
        internal string GetDurationString(TimeSpan time)
        {
            string displayString = "";

            TimeSpan ts = time.Duration();
            int hours = ts.Hours;
            int minutes = ts.Minutes;
            int seconds = ts.Seconds;

            if (hours > 0)
            {
                displayString += string.Format("{0}:", hours);
            }

            if (hours > 0 && minutes < 10)
            {
                displayString += string.Format("0{0}:", minutes);
            }
            else
            {
                displayString += string.Format("{0}:", minutes);
            }

            if (seconds < 10)
            {
                displayString += string.Format("0{0}", seconds);
            }
            else
            {
                displayString += string.Format("{0}", seconds);
            }

            return displayString;
        }


        /// <summary>
        /// Hook called for every new selection, including null, after Standby and before the name
        /// is set; the base version does nothing.
        /// </summary>
        protected virtual void SetSelectedMediaFileProperties(object selectedFile)
        {

        }

        /// <summary>
        /// Sets the media progress.
        /// </summary>
        /// <param name="progress">The progress.</param>
        protected void SetMediaProgress(TimeSpan progress)
        {
            MediaProgress = progress;
        }

        /// <summary>
        /// Called when [media progress changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnMediaProgressChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            PropertyValueChangedEventArgs<TimeSpan> args = new PropertyValueChangedEventArgs<TimeSpan>(oldValue, newValue);
            this.RaiseMediaProgressChanged(args);
        }


        /// <summary>
        /// Raises the <see cref="E:MediaProgressChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="PropertyValueChangedEventArgs{TimeSpan}"/> instance containing the event data.</param>
        private void RaiseMediaProgressChanged(PropertyValueChangedEventArgs<TimeSpan> args)
        {
            this.MediaProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// All playback state changes pass through here, so the property setter decides whether
        /// CurrentMediaPlaybackStateChanged fires.
        /// </summary>
        internal void SetSelectedPlayingMode(MediaPlaybackStates mediaPlayingMode)
        {
            this.CurrentMediaPlaybackState = mediaPlayingMode;
        }

        /// <summary>
        /// Changes only the state; IsPlaying and progress keep their values.
        /// </summary>
        internal void Standby()
        {
            this.SetSelectedPlayingMode(MediaPlaybackStates.Standby);
        }

        internal void Play()
        {
            this.SetSelectedPlayingMode(MediaPlaybackStates.Play);
            this.IsPlaying = true;
        }

        internal void Pause()
        {
            this.SetSelectedPlayingMode(MediaPlaybackStates.Pause);
            this.IsPlaying = false;
        }

        /// <summary>
        /// Unlike Pause, Stop also rewinds. Progress goes to zero, raising MediaProgressChanged if
        /// it was non-zero, and the percentage goes to 0, while MediaProgressDisplay is left
        /// unchanged.
        /// </summary>
        internal void Stop()
        {
            this.SetSelectedPlayingMode(MediaPlaybackStates.Stop);
            this.SetMediaProgress(new TimeSpan());
            this.MediaProgressPercentage = 0;
            this.IsPlaying = false;
        }

        /// <summary>
        /// Decides by IsPlaying rather than by the state, so it plays from Standby, Stop or Pause
        /// and pauses only while playing.
        /// </summary>
        internal void InvertPlaying()
        {
            if (IsPlaying)
            {
                this.Pause();
            }
            else
            {
                this.Play();
            }

        }

        private void OnCurrentMediaPlaybackStateChanged(MediaPlaybackStates mediaPlayingMode)
        {
            MediaPlaybackStatesEventArgs args = new MediaPlaybackStatesEventArgs(mediaPlayingMode);
            this.RaiseCurrentMediaPlaybackStateChanged(args);
        }

        internal void RaiseCurrentMediaPlaybackStateChanged(MediaPlaybackStatesEventArgs args)
        {
            this.CurrentMediaPlaybackStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Handler for the helper's PlayerClosed event; closing the player stops playback and
        /// rewinds it.
        /// </summary>
        internal void AudiosHelper_PlayerClosed(object sender, EventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// Does nothing without a helper; a new selection comes back here only if the helper raises
        /// SelectedMediaFileChanged to the hooked handler.
        /// </summary>
        internal void Previous()
        {
            if (this.MultimediaHelper != null)
            {
                this.MultimediaHelper.SelectPreviousMedia();
            }
        }

        internal void Next()
        {
            if (this.MultimediaHelper != null)
            {
                this.MultimediaHelper.SelectNextMedia();
            }
        }

        /// <summary>
        /// Sets the volume, kept between 0 and 1.
        /// </summary>
        /// <returns>The volume that was set.</returns>
        internal double SetVolume(double requiredVolume)
        {
            // For example, 1.3 becomes 1 and -0.2 becomes 0; the clamped value is both stored and
            // returned.
            double finalVolume = requiredVolume;
            if (finalVolume < 0)
            {
                finalVolume = 0;
            }
            else if (finalVolume > 1)
            {
                finalVolume = 1;
            }

            this.Volume = finalVolume;
            return finalVolume;
        }

        internal void IncreaseVolume()
        {
            double currentVolume = this.Volume;
            // Repeated 0.05 steps can carry floating-point error, but the clamp caps the result:
            // from 0.98 the sum 1.03 is stored as 1.
            double newVolume = currentVolume + 0.05;
            this.SetVolume(newVolume);
        }

        internal void DecreaseVolume()
        {
            double currentVolume = this.Volume;
            // From 0.03 the result -0.02 is clamped to 0, so this path never makes the volume
            // negative.
            double newVolume = currentVolume - 0.05;
            this.SetVolume(newVolume);
        }

        /// <summary>
        /// Manages the mute.
        /// </summary>
        internal void ManageMute()
        {
            // Toggles the flag; the IsMuted setter then raises Muted or Unmuted.
            this.IsMuted = !this.IsMuted;
        }

        /// <summary>
        /// Called when [is muted changed].
        /// </summary>
        /// <param name="isMuted">if set to <c>true</c> [is muted].</param>
        private void OnIsMutedChanged(bool isMuted)
        {
            // Volume is read after the mute change, and muting does not alter it.
            VolumeEventArgs args = new VolumeEventArgs(Volume);
            if (!isMuted)
            {
                this.Unmuted?.Invoke(this, args);
            }
            else
            {
                this.Muted?.Invoke(this, args);
            }
        }


        private void OnVolumeChanged(double oldValue, double newValue)
        {
            // Math.Round rounds midpoints to the even number: 0.456 gives 46, while 0.125 gives
            // 12.5, which rounds to 12.
            var volumeDisplay = (int)Math.Round(newValue * 100);
            VolumeDisplay = volumeDisplay;
            PropertyValueChangedEventArgs<double> args = new PropertyValueChangedEventArgs<double>(oldValue, newValue);
            this.RaiseVolumeChanged(args);
        }

        internal void RaiseVolumeChanged(PropertyValueChangedEventArgs<double> args)
        {
            this.VolumeChanged?.Invoke(this, args);
        }



        /// <summary>
        /// Steps run in order: the selection is cleared while handlers are still attached, then
        /// messaging and helper events are released, and the commands are dropped last.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the file first goes through the change handler, which still raises events
            // during disposal.
            SelectedMediaFile = null;

            this.UnsubscribeFromMessaging();

            // Needs MultimediaHelper to still point at the helper that HookEvents subscribed to.
            this.UnhookEvents();
            // These auto-properties raise no change notification when set to null.
            this.PlayCommand = null;
            this.PauseCommand = null;
            this.StopCommand = null;
            this.InvertPlayingCommand = null;
            this.SetProgressCommand = null;
            this.PreviousCommand = null;
            this.NextCommand = null;
        }

    }
}
