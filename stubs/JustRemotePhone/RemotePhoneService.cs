// Stand-in for the JustRemotePhone client library: the phone service (a program of its own, paired with a phone) does not run here, so a connect stays in progress and the phone stays idle.
using System;
using System.ComponentModel;

namespace JustRemotePhone
{
    namespace RemotePhoneService
    {
        public enum ApplicationState { Disconnected, ConnectInProgress, AutoConnectInProgress, Connected }
        public enum PhoneState { Idle, IncomingCallReceived, CallInProgress, CallCompletedClickToCloseOrIDisconnectClicked }
        public enum PhoneActionState { None }
        public enum SMSSentResult { Sent, Failed }
        [Flags] public enum WindowActivationModes { None = 0, NoAutomaticActivation = 1 }

        public class Application
        {
            public Application(string clientDescription) { }

            public ApplicationState State { get; private set; }
            public WindowActivationModes ActiveWindowActivationModes { get; private set; }
            public Phone Phone { get; } = new Phone();
            public event Action<ApplicationState, ApplicationState> ApplicationStateChanged;
            public event Action<WindowActivationModes, WindowActivationModes> ActiveWindowActivationModesChanged;
            public event Action<WindowActivationModes, WindowActivationModes> RequestWindowActivationModesChanged;

            public void BeginConnect(bool autoConnect) => SetState(autoConnect ? ApplicationState.AutoConnectInProgress : ApplicationState.ConnectInProgress);
            public void BeginDisconnect() => SetState(ApplicationState.Disconnected);
            public void ActivateWindow() { }

            public void RequestWindowActivationModes(WindowActivationModes modes)
            {
                var old = ActiveWindowActivationModes;
                ActiveWindowActivationModes = modes;
                RequestWindowActivationModesChanged?.Invoke(modes, old);
                ActiveWindowActivationModesChanged?.Invoke(modes, old);
            }

            void SetState(ApplicationState state)
            {
                var old = State;
                State = state;
                if (old != state) ApplicationStateChanged?.Invoke(state, old);
            }
        }

        public class Phone : INotifyPropertyChanged
        {
            public PhoneState State { get; private set; }
            public PhoneActionState ActionState { get; private set; }
            public string ActiveNumber { get; private set; }
            public string ActiveContactLabel { get; private set; }
            public string NumberToCallPending { get; private set; }
            public string[] NumbersForCreateSMSPending { get; private set; }
            /// <summary>
            /// Nothing in this stub raises these phone events, so State stays Idle and no call,
            /// number or SMS change is ever reported, whereas with a running phone service they
            /// follow the paired phone.
            /// </summary>
            public event Action<PhoneState, PhoneState> PhoneStateChanged;
            public event Action<string, string> ActiveNumberChanged;
            public event Action<string, string> ActiveContactLabelChanged;
            public event Action<PhoneActionState, PhoneActionState> PhoneActionStateChanged;
            public event Action<string, string> NumberToCallPendingChanged;
            public event Action<string[], string[]> NumbersForCreateSMSPendingChanged;
            public event Action<Guid, string[], SMSSentResult[]> SMSSendResult;
            public event Action<string, string, string> SMSReceived;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>No call reaches this machine, so there is none to accept or end.</summary>
            public void AcceptCall() { }
            public void EndCall() { }

            /// <summary>The phone is not connected here: the number waits as the one to call once it connects.</summary>
            public void Call(string number)
            {
                var old = NumberToCallPending;
                NumberToCallPending = number;
                NumberToCallPendingChanged?.Invoke(number, old);
            }
        }
    }
}
