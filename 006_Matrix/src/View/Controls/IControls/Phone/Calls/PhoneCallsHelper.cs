/*
 * Tracks the call lifecycle of a phone link. String states pushed in through the internal Update
 * methods are mapped to a PhoneStates value, and an event is raised for each change. Outgoing
 * actions (call, end, accept) arrive through MessagingCenter or direct calls and are sent as
 * commands to ConsoleLinker's DPhoneLink. The number being typed drives contact hints drawn from
 * the user's contacts, and a selected hint becomes the contact to dial. An answered call starts a
 * one-second duration timer. A call end stops it through the shared _continueTimer flag and, after
 * a 3.5 second pause, resets the state, the calling contact and the duration.
 */
using System;
using System.Collections.Generic;
using Matrix.Shared.Enums;
using Xamarin.Forms;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.Phone;
using System.Threading.Tasks;
using Matrix.View.Controls.IControls.Contacts;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System.Linq;

namespace Matrix.View.Controls.IControls.Phone.Calls
{
    public class PhoneCallsHelper : IControlHelperBase
    {
        Matrix.Shared.Utility.Phone.CallContact _selectedCallContact;
        /// <summary>
        /// Raw state strings last received from the phone link; their setters raise
        /// PhoneStateChanged and PhoneActionStateChanged only when the text actually differs.
        /// </summary>
        string _currentPhoneState = "", _currentPhoneActionState = "";
        Matrix.Shared.Utility.Phone.CallContact _currentCallingContact;
        PhoneStates _currentState;
        string _currentPhoneNumberToCall;
        System.TimeSpan _callTimeDuration;
        private string _emptyPhoneNumberEscape { get; set; } = "-";
        /// <summary>
        /// Shared between the duration timer started in UpdateActiveNumber and SetCurrentState: a
        /// call end clears it, which makes the timer callback return false and stop on its next
        /// tick.
        /// </summary>
        bool _continueTimer = true;

        /// <summary>
        /// Plain fields written by UpdateActiveNumber and UpdateActiveContactLabel; they raise no
        /// event themselves, since ActiveNumberChanged and ActiveContactLabelChanged are raised by
        /// those methods.
        /// </summary>
        public string CurrentCallContactPhoneNumber = "";
        public string CurrentCallContactName = "";

        #region Properties

        public event EventHandler<PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact>> SelectedCallContactChanged;
        public event EventHandler<PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact>> CurrentCallingContactChanged;
        public event EventHandler<PropertyValueChangedEventArgs<PhoneStates>> CurrentStateChanged;

        public event EventHandler<string> AppStateChanged;

        public event EventHandler<string> PhoneStateChanged;

        public event EventHandler<string> PhoneActionStateChanged;

        public event EventHandler<string> ActiveNumberChanged;
        public event EventHandler<System.TimeSpan> CallTimeDurationChanged;

        public event EventHandler<string> ActiveContactLabelChanged;

        public event EventHandler<string> NumberToCallOnConnectChanged;


        public Matrix.Shared.Utility.Phone.CallContact SelectedCallContact
        {
            get => _selectedCallContact;
            set
            {
                Matrix.Shared.Utility.Phone.CallContact oldValue = _selectedCallContact;
                // Assigning the same contact again is ignored, so SelectedCallContactChanged is
                // raised only on a real change and carries both the old and new values.
                if (value == oldValue) return;
                _selectedCallContact = value;
                OnSelectedCallContactChanged(oldValue, value);
            }
        }
        public Matrix.Shared.Utility.Phone.CallContact CurrentCallingContact
        {
            get => _currentCallingContact;
            set
            {
                Matrix.Shared.Utility.Phone.CallContact oldValue = _currentCallingContact;
                if (value == oldValue) return;
                _currentCallingContact = value;
                OnCurrentCallingContactChanged(oldValue, value);
            }
        }

        public PhoneStates CurrentState
        {
            get => _currentState;
            set
            {
                PhoneStates oldValue = _currentState;
                if (value == oldValue) return;
                _currentState = value;
                OnCurrentStateChanged(oldValue, value);
            }
        }


        public string CurrentPhoneState
        {
            get => _currentPhoneState;
            set
            {
                if (value == _currentPhoneState)
                    return;
                _currentPhoneState = value;
                PhoneStateChanged?.Invoke(this, value);
            }
        }

        public string CurrentPhoneActionState
        {
            get => _currentPhoneActionState;
            set
            {
                if (value == _currentPhoneActionState)
                    return;
                _currentPhoneActionState = value;
                PhoneActionStateChanged?.Invoke(this, value);
            }
        }

        public string CurrentPhoneNumberToCall
        {
            get => _currentPhoneNumberToCall;
            set
            {
                var oldValue = _currentPhoneNumberToCall;
                if (value == oldValue)
                    return;
                _currentPhoneNumberToCall = value;
                // Every change of the number to call re-runs the contact hint search in
                // DisplayCallContactHints.
                OnCurrentPhoneNumberToCallChanged(oldValue, value);
            }
        }

        public System.TimeSpan CallTimeDuration
        {
            get => _callTimeDuration;
            set
            {
                var oldValue = _callTimeDuration;
                if (_callTimeDuration == value)
                    return;
                _callTimeDuration = value;
                CallTimeDurationChanged?.Invoke(this, value);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneCallsHelper"/> class.
        /// </summary>
        public PhoneCallsHelper() : base()
        {
            // The hint content type set here is only a starting value; Init replaces it with the
            // call preview type before base.Init runs.
            ListItemContentType = "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint";
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        internal override void Init()
        {
            // The DPhoneLink that every call command is sent through is created only when the user
            // settings enable the phone.
            if (UserSettings.UsePhone)
                Matrix.Shared.Utility.ConsoleLinker.Instance.CreateDPhoneLink();
            ListItemContentType = "Matrix.View.Controls.IControls.Phone.Calls.PhoneCallPreview.PhoneCallPreview";
            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // The next and previous hint messages pass their message to NextItems and
            // PreviousItems; PM_Call ignores its message and dials CurrentPhoneNumberToCall, or
            // the selected hint if there is one (see Call(string)).
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextCallContactHints", (s, m) => { NextItems(m); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousCallContactHints", (s, m) => { PreviousItems(m); });

            MessagingCenter.Subscribe<PluginBase, string>(this, "PM_Call", (s, m) => { Call(CurrentPhoneNumberToCall); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "PM_EndCall", (s, m) => { EndCall(); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "PM_AcceptCall", (s, m) => { AcceptIncomingCall(); });

            // Contacts picked in the contacts control arrive here and are dialed through
            // CallUserContact.
            MessagingCenter.Subscribe<ContactsHelper, UserContact>(this, "CallContact", (s, c) => CallUserContact(c));
        }

        public override void UnsubscribeFromMessaging()
        {
            // Each subscription made in SubscribeToMessaging has a matching unsubscribe here; a
            // key added there must also be removed here, or its handler keeps firing after
            // unsubscribing.
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextCallContactHints");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousCallContactHints");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PM_Call");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PM_EndCall");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PM_AcceptCall");
            MessagingCenter.Unsubscribe<ContactsHelper, UserContact>(this, "CallContact");
        }

        private void OnCurrentCallingContactChanged(Matrix.Shared.Utility.Phone.CallContact oldValue, Matrix.Shared.Utility.Phone.CallContact value)
        {
            PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact> args = new PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact>(oldValue, value);
            RaiseCurrentCallingContactChanged(args);
        }

        private void RaiseCurrentCallingContactChanged(PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact> args)
        {
            CurrentCallingContactChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Maps a requested state onto CurrentState and drives the ringtone; it is async void, so
        /// callers do not wait for the end-of-call delay below. The connection flag is read from
        /// CurrentPhoneState before any change, and UpdatePhoneState calls this before it stores
        /// the new phone state, so the flag reflects the previous phone state.
        /// </summary>
        private async void SetCurrentState(PhoneStates phoneState)
        {
            var connected = GetCurrentPhoneConnection();

            if (phoneState == PhoneStates.IncomingCallStart)
            {
                // An incoming call starts the ringtone; acceptance, end or disconnection stops it
                // below.
                AppViewModel.App.SoundPlayer.PlaySound("Ringtone");
            }

            if (phoneState == PhoneStates.CallAcepted ||
                phoneState == PhoneStates.CallEnded ||
                phoneState == PhoneStates.Disconnected)
                AppViewModel.App.SoundPlayer.StopSound();

            // A second CallEnded while already ended falls to the else branch, where the
            // equal-value setter does nothing, so only one delay and reset runs per call. Example:
            // OffHook then Idle ends a call, CurrentState shows CallEnded and the timer stops; 3.5
            // seconds later, with no new call, the state becomes ConnectedWithoutInfo, the calling
            // contact is cleared and the duration returns to zero.
            if (phoneState == PhoneStates.CallEnded && CurrentState != PhoneStates.CallEnded)
            {
                CurrentState = PhoneStates.CallEnded;
                _continueTimer = false;
                // The pause keeps CallEnded visible to CurrentStateChanged listeners before the
                // state settles.
                await Task.Delay(3500);
                // A call that rang or started during the delay keeps its own state and contact.
                if (CheckBusyPhoneState())
                    return;
                if (!connected)
                    CurrentState = PhoneStates.Disconnected;
                else
                {
                    CurrentState = PhoneStates.ConnectedWithoutInfo;
                }
                SetCurrentCallingContact(null);
                CallTimeDuration = new System.TimeSpan(0, 0, 0, 0, 0);
            }
            else
                CurrentState = phoneState;
        }


        private void OnCurrentStateChanged(PhoneStates oldValue, PhoneStates value)
        {
            PropertyValueChangedEventArgs<PhoneStates> args = new PropertyValueChangedEventArgs<PhoneStates>(oldValue, value);
            RaiseCurrentStateChanged(args);
        }

        private void RaiseCurrentStateChanged(PropertyValueChangedEventArgs<PhoneStates> args)
        {
            CurrentStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Updates the console application state.
        /// </summary>
        /// <param name="newState">New state.</param>
        internal void UpdateApplicationState(string newState)
        {
            // Only these two application states force the phone to Disconnected; AppStateChanged
            // is raised for every value, including these.
            if (newState == "Disconnected" || newState == "WaitingForConnection")
            {
                SetCurrentState(PhoneStates.Disconnected);
            }
            AppStateChanged?.Invoke(this, newState);
        }

        /// <summary>
        /// Updates the state of the phone device connected to the computer.
        /// </summary>
        /// <param name="newState">New state.</param>
        internal void UpdatePhoneState(string newState)
        {
            // Unknown, WaitingForConnection and Connecting mean no usable phone; none of them
            // matches a case below, so they only set Disconnected.
            if (!CheckPhoneConnectionState(newState))
            {
                SetCurrentState(PhoneStates.Disconnected);
            }
            switch (newState)
            {
                case "Idle":
                    // Idle after OffHook or Ringing is treated as a call ending, whether or not it
                    // was answered; Idle from any other state just means connected with no call.
                    if (CurrentPhoneState == "OffHook" ||
                        CurrentPhoneState == "Ringing")
                    {
                        SetCurrentState(PhoneStates.CallEnded);
                    }
                    else
                    {
                        SetCurrentState(PhoneStates.ConnectedWithoutInfo);
                    }
                    break;

                case "OffHook":
                    // OffHook after Ringing marks an outgoing call only when the ringing was not
                    // already recorded as incoming; OffHook after any other phone state leaves
                    // CurrentState unchanged here.
                    if (CurrentPhoneState == "Ringing" &&
                        CurrentState != PhoneStates.IncomingCallStart)
                        SetCurrentState(PhoneStates.OutgoingCallStart);

                    break;

                case "Ringing":
                    SetCurrentState(PhoneStates.IncomingCallStart);
                    break;
            }
            // Stored last so that the checks above compare against the previous phone state.
            this.CurrentPhoneState = newState;
        }

        public async void UpdatePhoneActionState(string newActionState)
        {
            this.CurrentPhoneActionState = newActionState;
        }

        /// <summary>
        /// Resolves a number to a contact in this order: a blank number clears the calling contact,
        /// a match with the selected hint reuses that object, then the first exact match in the
        /// user's contacts is used, and otherwise a contact with an empty name holding just the
        /// number.
        /// </summary>
        private void SetCurrentCallingContactByNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                SetCurrentCallingContact(null);
                return;
            }

            if (SelectedCallContact?.Number == phoneNumber)
            {
                SetCurrentCallingContact(SelectedCallContact);
                return;
            }

            Matrix.Shared.Utility.Phone.CallContact callContact = GetCallContactFromBooks(phoneNumber);
            if (callContact != null)
            {
                SetCurrentCallingContact(callContact);
                return;
            }

            Matrix.Shared.Utility.Phone.CallContact call = new Matrix.Shared.Utility.Phone.CallContact("", phoneNumber);
            SetCurrentCallingContact(call);
        }

        private void SetCurrentCallingContact(Matrix.Shared.Utility.Phone.CallContact callingContact)
        {
            CurrentCallingContact = callingContact;
        }

        internal void UpdateActiveNumber(string newActiveNumber)
        {
            if (!string.IsNullOrWhiteSpace(newActiveNumber))
                SetCurrentCallingContactByNumber(newActiveNumber);

            // Only an empty string, not null, while the phone is OffHook counts as the call being
            // answered; the CallAcepted check keeps a repeated empty number from restarting the
            // timer.
            if (newActiveNumber == ""
                && CurrentPhoneState == "OffHook"
                && CurrentState != PhoneStates.CallAcepted)
            {
                UpdatePhoneActionState("CallAccepting");
                SetCurrentState(PhoneStates.CallAcepted);
                // The duration restarts from zero and the flag is set back to true before the
                // timer starts, because the last call end left it false.
                CallTimeDuration = new System.TimeSpan(0, 0, 0, 0, 0);
                _continueTimer = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Ticks once a second on the main thread, and each tick adds one second while
                    // the flag holds, so after 65 ticks CallTimeDuration reads 00:01:05. Returning
                    // the flag's value stops the timer on the first tick after a call end clears
                    // it.
                    Device.StartTimer(new System.TimeSpan(0, 0, 1), () =>
                    {
                        if (_continueTimer)
                            CallTimeDuration += new System.TimeSpan(0, 0, 1);
                        return _continueTimer;
                    });
                });
            }

            // The raw number is stored and broadcast even when blank, after any contact lookup
            // above.
            CurrentCallContactPhoneNumber = newActiveNumber;

            ActiveNumberChanged?.Invoke(this, newActiveNumber);
        }

        /// <summary>
        /// Same test as CheckPhoneConnectionState, but applied to the stored CurrentPhoneState
        /// instead of an argument.
        /// </summary>
        private bool GetCurrentPhoneConnection()
        {
            bool Result = false;
            if (CurrentPhoneState != "Unknown" &&
                CurrentPhoneState != "WaitingForConnection" &&
                CurrentPhoneState != "Connecting")
            {
                Result = true;
            }
            return Result;
        }

        private bool CheckPhoneConnectionState(string phoneState)
        {
            bool Result = false;
            if (phoneState != "Unknown" &&
                phoneState != "WaitingForConnection" &&
                phoneState != "Connecting")
            {
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// A call counts as busy while it is ringing in, starting out or accepted; SetCurrentState
        /// uses this to skip the post-call reset when a new call began during its delay.
        /// </summary>
        public bool CheckBusyPhoneState()
        {
            bool result = false;
            if (CurrentState == PhoneStates.CallAcepted
                || CurrentState == PhoneStates.IncomingCallStart
                || CurrentState == PhoneStates.OutgoingCallStart)
            {
                result = true;
            }
            return result;
        }

        internal void UpdateActiveContactLabel(string newActiveContactLabel)
        {
            CurrentCallContactName = newActiveContactLabel;
            // The label renames the calling contact only during a busy state, and only when the
            // label is non-blank and different; the name is changed on the existing object, so
            // CurrentCallingContactChanged is not raised for it.
            if (CheckBusyPhoneState())
            {
                if (!string.IsNullOrWhiteSpace(newActiveContactLabel)
                && CurrentCallingContact != null
                && CurrentCallingContact.Name != newActiveContactLabel)
                    CurrentCallingContact.Name = newActiveContactLabel;
            }

            ActiveContactLabelChanged?.Invoke(this, newActiveContactLabel);
        }

        /// <summary>
        /// Updates the state of the number to call on connect string.
        /// </summary>
        /// <param name="newNumberToCallPending">New number to call pending.</param>
        internal void UpdateNumberToCallOnConnect(string newNumberToCallPending)
        {
            NumberToCallOnConnectChanged?.Invoke(this, newNumberToCallPending);
        }

        public Matrix.Shared.Utility.Phone.CallContact GetCallContactFromBooks(string phoneNumber)
        {
            Matrix.Shared.Utility.Phone.CallContact result = null;
            // Exact string match on the stored number, and the first match wins; a new CallContact
            // with name, number and image is built on each lookup, and null is returned when no
            // contact matches.
            var userContact = UserSettings.UserContactsList.FirstOrDefault(element => element.ContactPhoneNumber == phoneNumber);
            if (userContact != null)
                result = new Matrix.Shared.Utility.Phone.CallContact(userContact.ContactName, userContact.ContactPhoneNumber, userContact.ContactImagePath);

            return result;
        }

        /// <summary>
        /// Start a call to the specified number.
        /// </summary>
        /// <param name="phoneNumber">Number.</param>
        public async void StartCall(string phoneNumber)
        {
            // A blank number clears the calling contact and sends no command.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                SetCurrentCallingContact(null);
                return;
            }
            UpdatePhoneActionState("CallStarting");
            await Matrix.Shared.Utility.ConsoleLinker.Instance.DPhoneLink("Call", new string[] { phoneNumber });
        }
        /// <summary>
        /// Call this instance.
        /// </summary>
        public void Call(string phoneNumber)
        {
            // A selected hint takes priority over the number argument; the user's contacts, and
            // then a nameless contact, are used only when nothing is selected.
            var currentCall = SelectedCallContact;
            {
                if (currentCall == null)
                    currentCall = GetCallContactFromBooks(phoneNumber);
                if (currentCall == null)
                    currentCall = new Matrix.Shared.Utility.Phone.CallContact("", phoneNumber);
                Call(currentCall);
            }
        }

        /// <summary>
        /// Call the specified callContact.
        /// </summary>
        /// <param name="callContact">Call contact.</param>
        public async void Call(Matrix.Shared.Utility.Phone.CallContact callContact)
        {
            // A missing contact or blank number clears the calling contact and sends nothing. This
            // overload does not set CurrentCallingContact itself; that happens in CallUserContact
            // or later from UpdateActiveNumber.
            if (callContact == null || string.IsNullOrWhiteSpace(callContact?.Number))
            {
                SetCurrentCallingContact(null);
                return;
            }

            UpdatePhoneActionState("CallStarting");

            await Matrix.Shared.Utility.ConsoleLinker.Instance.DPhoneLink("Call", new string[] { callContact.Number });
        }

        /// <summary>
        /// Ends the current call.
        /// </summary>
        public async void EndCall()
        {
            // The call state is not changed here; it follows when the phone reports Idle through
            // UpdatePhoneState.
            await Matrix.Shared.Utility.ConsoleLinker.Instance.DPhoneLink("EndCall", new string[] { "" });
        }

        /// <summary>
        /// Accepts the incoming call.
        /// </summary>
        public async void AcceptIncomingCall()
        {
            await Matrix.Shared.Utility.ConsoleLinker.Instance.DPhoneLink("AcceptCall", new string[] { "" });
            // The accepted state is set only after the accept command has been awaited, and
            // setting it also stops the ringtone.
            SetCurrentState(PhoneStates.CallAcepted);
        }

        /// <summary>
        /// Calls the user contact.
        /// </summary>
        /// <param name="contact">Contact.</param>
        public void CallUserContact(UserContact contact)
        {
            if (contact == null)
                return;

            // The image path is not carried over; the contact is made current before dialing, so
            // listeners see it at once.
            Matrix.Shared.Utility.Phone.CallContact call = new Matrix.Shared.Utility.Phone.CallContact(contact.ContactName, contact.ContactPhoneNumber);
            CurrentCallingContact = call;
            Call(call);
        }

        private void OnCurrentPhoneNumberToCallChanged(string oldValue, string newValue)
        {
            RefreshCallContactHints();
        }

        /// <summary>
        /// Gets the call contact hints.
        /// </summary>
        private void DisplayCallContactHints(string phoneNumber)
        {

            // A blank number returns early and leaves the previous hints in place.
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return;
            List<Matrix.Shared.Utility.Phone.CallContact> contactHints = new List<Matrix.Shared.Utility.Phone.CallContact>();
            try
            {
                // Substring match on stored numbers, so 555 matches both 0555123 and 5550000; any
                // exception while building the list is caught and leaves ListFromUserSettings as
                // it was.
                var items = UserSettings?.UserContactsList
                    .Where(element => element.ContactPhoneNumber.Contains(phoneNumber));
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        Matrix.Shared.Utility.Phone.CallContact callContact = new Matrix.Shared.Utility.Phone.CallContact(item.ContactName, item.ContactPhoneNumber, item.ContactImagePath);
                        contactHints.Add(callContact);
                    }
                }
                ListFromUserSettings = contactHints;
                SetAutoConfiguration(0);
            }
            catch (Exception)
            {

            }
        }

        private void RefreshCallContactHints()
        {
            DisplayCallContactHints(CurrentPhoneNumberToCall);
        }

        internal override void SelectFromPreview(object item)
        {
            // An item that is not a CallContact yields null and clears the selection.
            SelectedCallContact = item as Matrix.Shared.Utility.Phone.CallContact;
        }
        private void OnSelectedCallContactChanged(Matrix.Shared.Utility.Phone.CallContact oldValue, Matrix.Shared.Utility.Phone.CallContact newValue)
        {
            PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact> args = new PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact>(oldValue, newValue);
            RaiseSelectedCallContactChanged(args);
        }
        private void RaiseSelectedCallContactChanged(PropertyValueChangedEventArgs<Matrix.Shared.Utility.Phone.CallContact> args)
        {
            SelectedCallContactChanged?.Invoke(this, args);
        }

    }
}
