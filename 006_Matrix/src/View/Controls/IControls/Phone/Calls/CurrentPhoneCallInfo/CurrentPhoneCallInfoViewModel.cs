/*
 * Keeps a bindable snapshot of the ongoing phone call (state, contact name, number, image and
 * elapsed time) in step with a PhoneCallsHelper held on AppViewModel.App.PlayerService. Init
 * creates that helper if none exists yet, copies its current values into the properties, and then
 * subscribes to its change events so later updates flow in. Each setter raises a change
 * notification only when the value really changes. The name and image setters also derive the
 * matching visibility flags, and a phone state change decides whether the duration label is shown.
 * Dispose removes the same four event handlers that Init added.
 */
using System;
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.Phone;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo
{
    public class CurrentPhoneCallInfoViewModel : VMPluginContent<CurrentPhoneCallInfoConfiguration>
    {
        /// <summary>
        /// Starts as an empty string, so a bound label shows no text until Init copies in the
        /// helper's duration.
        /// </summary>
        private string _callTimeDurationString = "";

        private PhoneStates _currentPhoneState;
        private string _currentCallContactName;
        private bool _contactNameLabelVisibility;
        private string _currentCallContactPhoneNumber;
        private string _currentCallContactImagePath;
        private bool _contactImageVisibility;
        private bool _callTimeDurationStringVisibility;
                
        /// <summary>
        /// The helper lives on the shared player service, so every instance of this view model
        /// reads from and listens to the same helper.
        /// </summary>
        public PhoneCallsHelper CurrentIControlHelper { get; set; }

        public PhoneStates CurrentPhoneState
        {
            get => _currentPhoneState;
            set
            {
                var OldValue = _currentPhoneState;
                // Returning early on an equal value skips both the notification and the duration
                // visibility update below.
                if (value == OldValue) return;

                _currentPhoneState = value; OnPropertyChanged(OldValue, nameof(CurrentPhoneState));

                // Runs only after the new state is stored and announced, so the duration
                // visibility always follows the latest state.
                OnCurrentPhoneStateChanged(OldValue, value);
            }
        }

        public string CurrentCallContactName
        {
            get => _currentCallContactName;
            set
            {
                var oldValue = _currentCallContactName;
                if (_currentCallContactName == value) return;
                _currentCallContactName = value; OnPropertyChanged(oldValue, nameof(CurrentCallContactName));

                // Derived from the name itself: null, "" or "   " hides the name label, and any
                // other text shows it.
                ContactNameLabelVisibility = !string.IsNullOrWhiteSpace(value);
            }
        }

        public bool ContactNameLabelVisibility
        {
            get => _contactNameLabelVisibility;
            set
            {
                var oldValue = _contactNameLabelVisibility;
                if (_contactNameLabelVisibility == value) return;
                _contactNameLabelVisibility = value; OnPropertyChanged(oldValue, nameof(ContactNameLabelVisibility));

            }
        }

        public string CurrentCallContactPhoneNumber
        {
            get => _currentCallContactPhoneNumber;
            set
            {
                var oldValue = _currentCallContactPhoneNumber;
                if (_currentCallContactPhoneNumber == value) return;
                _currentCallContactPhoneNumber = value; OnPropertyChanged(oldValue, nameof(CurrentCallContactPhoneNumber));

            }
        }
                
        public string CurrentCallContactImagePath
        {
            get => _currentCallContactImagePath;
            set
            {
                var oldValue = _currentCallContactImagePath;
                if (_currentCallContactImagePath == value) return;
                _currentCallContactImagePath = value; OnPropertyChanged(oldValue, nameof(CurrentCallContactImagePath));
                // Same rule as the name: a null or whitespace path hides the contact image.
                ContactImageVisibility = !string.IsNullOrWhiteSpace(value);
            }
        }

        public bool ContactImageVisibility
        {
            get => _contactImageVisibility;
            set
            {
                var oldValue = _contactImageVisibility;
                if (_contactImageVisibility == value) return;
                _contactImageVisibility = value; OnPropertyChanged(oldValue, nameof(ContactImageVisibility));

            }
        }

        public string CallTimeDurationString
        {
            get => _callTimeDurationString;
            set
            {
                var oldValue = _callTimeDurationString;
                if (_callTimeDurationString == value) return;
                _callTimeDurationString = value; OnPropertyChanged(oldValue, nameof(CallTimeDurationString));

            }
        }

        public bool CallTimeDurationStringVisibility
        {
            get => _callTimeDurationStringVisibility;
            set
            {
                var OldValue = _callTimeDurationStringVisibility;
                if (_callTimeDurationStringVisibility == value) return;
                _callTimeDurationStringVisibility = value; 
                OnPropertyChanged(OldValue, nameof(CallTimeDurationStringVisibility));
            }
        }

        /// <summary>
        /// The query passed here returns false for every Content.
        /// </summary>
        public CurrentPhoneCallInfoViewModel() : base(x => false, null, true)
        {
        }

        public CurrentPhoneCallInfoViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Rebuilds this view model with the query, includes and NoSetCurrent flag of an existing
        /// view model.
        /// </summary>
        public CurrentPhoneCallInfoViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The first instance to initialise creates the shared helper, and later instances
            // reuse that same object.
            if (AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) AppViewModel.App.PlayerService.CurrentPhoneCallsHelper = new PhoneCallsHelper();
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPhoneCallsHelper;

            base.Init();
            SubscribeToMessaging();

            if(CurrentIControlHelper != null)
            {
                // Seeds the properties from the helper's present values, because its events only
                // report changes made after subscribing.
                SetCurrentPhoneState(CurrentIControlHelper.CurrentState);
                // The null-conditional access turns a missing contact into three nulls, which also
                // hides the name label and the image.
                SetCallingContactInfo(CurrentIControlHelper.CurrentCallingContact?.Name, 
                                      CurrentIControlHelper.CurrentCallingContact?.Number, 
                                      CurrentIControlHelper.CurrentCallingContact?.ImagePath);
                // TimeSpan.ToString uses the constant format, so 65 seconds shows as "00:01:05".
                CallTimeDurationString = CurrentIControlHelper.CallTimeDuration.ToString();



                // Every handler added here must be removed in Dispose, or the shared helper keeps
                // this view model reachable and goes on updating it.
                CurrentIControlHelper.CurrentStateChanged += CurrentIControlHelper_CurrentStateChanged;
                CurrentIControlHelper.CurrentCallingContactChanged += CurrentIControlHelper_CurrentCallingContactChanged;
                CurrentIControlHelper.ActiveContactLabelChanged += CurrentIControlHelper_ActiveContactLabelChanged;
                CurrentIControlHelper.CallTimeDurationChanged += CurrentIControlHelper_CallTimeDurationChanged;
            }

        }

        #region Subscribe To Messages
        protected void SubscribeToMessaging()
        {
        }

        protected void UnsubscribeFromMessaging()
        {
        }
        #endregion

        private void SetCurrentPhoneState(PhoneStates phoneState)
        {
            CurrentPhoneState = phoneState;
        }

        private void CurrentIControlHelper_CurrentStateChanged(object sender, PropertyValueChangedEventArgs<PhoneStates> e)
        {
            SetCurrentPhoneState(e.NewValue);
        }

        /// <summary>
        /// CallAcepted shows the duration, and any other state except CallEnded hides it. CallEnded
        /// leaves the flag unchanged, so a call that was accepted and then ended still shows its
        /// final time. A call that ends without being accepted stays hidden.
        /// </summary>
        private void OnCurrentPhoneStateChanged(PhoneStates oldValue, PhoneStates newValue)
        {
            if (newValue == PhoneStates.CallAcepted) { CallTimeDurationStringVisibility = true; return; }

            if (newValue == PhoneStates.CallEnded) return;

            CallTimeDurationStringVisibility = false;
        }

        /// <summary>
        /// Setting the name and image here also recomputes their visibility flags through their
        /// setters.
        /// </summary>
        private void SetCallingContactInfo(string name, string phoneNumber, string imagePath)
        {
            CurrentCallContactName = name;
            CurrentCallContactPhoneNumber = phoneNumber;
            CurrentCallContactImagePath = imagePath;
        }

        private void CurrentIControlHelper_CurrentCallingContactChanged(object sender, PropertyValueChangedEventArgs<CallContact> e)
        {
            // When the contact is cleared, all three fields are set to null rather than left
            // holding the previous caller.
            if(e.NewValue != null)
            {
                SetCallingContactInfo(e.NewValue.Name, e.NewValue.Number, e.NewValue.ImagePath);
                return;
            }

            SetCallingContactInfo(null, null, null);
        }

        /// <summary>
        /// Replaces only the displayed name and keeps the current number and image.
        /// </summary>
        private void CurrentIControlHelper_ActiveContactLabelChanged(object sender, string e)
        {
            // After the call ends, label updates are ignored, so the name shown at the end of the
            // call stays in place.
            if (CurrentPhoneState == PhoneStates.CallEnded) return;

            SetCallingContactInfo(e, CurrentCallContactPhoneNumber, CurrentCallContactImagePath);
        }

        private void CurrentIControlHelper_CallTimeDurationChanged(object sender, TimeSpan e)
        {
            // Called on every duration tick from the helper. The setter raises no notification
            // when the formatted text has not changed.
            CallTimeDurationString = e.ToString();
        }

        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeFromMessaging();
            // The same helper is still held, so detaching here reverses exactly the four
            // subscriptions made in Init.
            if(CurrentIControlHelper != null)
            {
                CurrentIControlHelper.CurrentStateChanged -= CurrentIControlHelper_CurrentStateChanged;
                CurrentIControlHelper.CurrentCallingContactChanged -= CurrentIControlHelper_CurrentCallingContactChanged;
                CurrentIControlHelper.ActiveContactLabelChanged -= CurrentIControlHelper_ActiveContactLabelChanged;
                CurrentIControlHelper.CallTimeDurationChanged -= CurrentIControlHelper_CallTimeDurationChanged;
            }
        }

    }
}
