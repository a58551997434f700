/*
 * Connects to the remote phone service through its Application object and relays the service's
 * state over Program.connection. The constructor subscribes to the application and phone events,
 * starts connecting and asks for no automatic window activation. It then pushes the current state
 * once, so the receiver starts in step. Each change handler writes a console line and calls the
 * matching Update method, which packs a ValueSet with a "data" key naming the update plus one
 * value key, and sends it when the connection exists. Call and the button-style handlers forward
 * user actions such as dialing, answering and ending calls to the service.
 */
using System;
using System.Text;
using System.Windows.Forms;
using JustRemotePhone;



namespace EyeTrackingConsole.Phone
{
    internal class DPhoneLink
    {
        /// <summary>
        /// Client description handed to the service when the Application object is created.
        /// </summary>
        const string clientDescription = "RemotePhoneService-Client";
        /// <summary>
        /// Exposed publicly, so callers can reach the service and its Phone directly; every handler
        /// below is attached to this instance in the constructor.
        /// </summary>
        public JustRemotePhone.RemotePhoneService.Application CallCenterApp;

        public DPhoneLink()
        {
            // Handlers are attached before connecting begins, so changes raised once connecting
            // starts are not missed.
            CallCenterApp = new JustRemotePhone.RemotePhoneService.Application(clientDescription);

            CallCenterApp.ApplicationStateChanged += ApplicationStateChanged;
            CallCenterApp.ActiveWindowActivationModesChanged += ActiveWindowActivationModesChanged;
            CallCenterApp.RequestWindowActivationModesChanged += RequestWindowActivationModesChanged;

            // Phone-level events cover state, action state, active number and contact label,
            // pending numbers, and SMS results or arrivals; each is routed to one handler below.
            CallCenterApp.Phone.PhoneStateChanged += PhoneStateChanged;
            CallCenterApp.Phone.ActiveNumberChanged += PhoneActiveNumberChanged;
            CallCenterApp.Phone.ActiveContactLabelChanged += PhoneActiveContactLabelChanged;
            CallCenterApp.Phone.PhoneActionStateChanged += PhoneActionStateChanged;
            CallCenterApp.Phone.NumberToCallPendingChanged += PhoneNumberToCallPendingChanged;
            CallCenterApp.Phone.NumbersForCreateSMSPendingChanged += PhoneNumbersForCreateSMSPendingChanged;
            CallCenterApp.Phone.SMSSendResult += PhoneSMSSendResult;
            CallCenterApp.Phone.SMSReceived += PhoneSMSReceived;

            CallCenterApp.Phone.PropertyChanged += Phone_PropertyChanged;

            // Connecting is only begun here; the pushes that follow read whatever state the
            // service reports at this moment, and later changes arrive through the events
            // subscribed above.
            CallCenterApp.BeginConnect(true);
            CallCenterApp.RequestWindowActivationModes(JustRemotePhone.RemotePhoneService.WindowActivationModes.NoAutomaticActivation);

            // These initial pushes go out only if Program.connection is already set; otherwise
            // they are dropped, and the receiver learns the state only from later change events.
            this.UpdateApplicationState();
            this.UpdateActiveWindowActivationModes();
            this.UpdatePhoneState();
            this.UpdatePhoneActionState();
            this.UpdateActiveNumber();
            this.UpdateActiveContactLabel();
            this.UpdateButtonEnableState();
            this.UpdateNumberToCallOnConnect();
            this.UpdateNumbersForCreateSMSOnConnect();
        }

        private void Phone_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// True only in the CallInProgress state; every other state, such as IncomingCallReceived,
        /// returns false.
        /// </summary>
        public bool IsCallInProgress()
        {
            return CallCenterApp.Phone.State == JustRemotePhone.RemotePhoneService.PhoneState.CallInProgress;
        }
        /// <summary>
        /// Logs the old and new pending numbers and forwards the new value through
        /// UpdateNumberToCallOnConnect.
        /// </summary>
        private void PhoneNumberToCallPendingChanged(string newNumber, string oldNumber)
        {
            Console.WriteLine("PhoneNumberToCallPendingChanged: " + newNumber + "  (old number: " + oldNumber + ")");
            this.UpdateNumberToCallOnConnect();
        }

        private void PhoneNumbersForCreateSMSPendingChanged(string[] newNumbers, string[] oldNumbers)
        {
            // Null arrays become empty strings and entries are joined with semicolons, so
            // {"123","456"} logs as "123;456".
            string nnumbers = "";
            if (newNumbers != null)
                nnumbers = String.Join(";", newNumbers);
            string onumbers = "";
            if (oldNumbers != null)
                onumbers = String.Join(";", oldNumbers);
            Console.WriteLine("PhoneNumbersForCreateSMSPendingChanged: " + nnumbers + "  (old numbers: " + onumbers + ")");
            this.UpdateNumbersForCreateSMSOnConnect();
        }

        /// <summary>
        /// Logs the transition, forwards the new state, and also refreshes the button enable state,
        /// as the phone-state and action-state handlers do.
        /// </summary>
        private void ApplicationStateChanged(JustRemotePhone.RemotePhoneService.ApplicationState newState, JustRemotePhone.RemotePhoneService.ApplicationState oldState)
        {
            Console.WriteLine("ApplicationStateChanged: " + newState.ToString() + "  (old state: " + oldState.ToString() + ")");
            this.UpdateApplicationState();
            this.UpdateButtonEnableState();
        }

        private void ActiveWindowActivationModesChanged(JustRemotePhone.RemotePhoneService.WindowActivationModes newModes, JustRemotePhone.RemotePhoneService.WindowActivationModes oldModes)
        {
            Console.WriteLine("ActiveWindowActivationModesChanged: " + newModes.ToString() + "  (old modes: " + oldModes.ToString() + ")");
            this.UpdateActiveWindowActivationModes();
        }

        /// <summary>
        /// Only logs; unlike the other handlers it forwards nothing.
        /// </summary>
        private void RequestWindowActivationModesChanged(JustRemotePhone.RemotePhoneService.WindowActivationModes newModes, JustRemotePhone.RemotePhoneService.WindowActivationModes oldModes)
        {
            Console.WriteLine("RequestWindowActivationModesChanged: " + newModes.ToString() + "  (old modes: " + oldModes.ToString() + ")");
        }

        private void PhoneStateChanged(JustRemotePhone.RemotePhoneService.PhoneState newState, JustRemotePhone.RemotePhoneService.PhoneState oldState)
        {
            Console.WriteLine("PhoneStateChanged: " + newState.ToString() + "  (old state: " + oldState.ToString() + ")");
            this.UpdatePhoneState();
            this.UpdateButtonEnableState();
        }

        private void PhoneActionStateChanged(JustRemotePhone.RemotePhoneService.PhoneActionState newState, JustRemotePhone.RemotePhoneService.PhoneActionState oldState)
        {
            Console.WriteLine("PhoneActionStateChanged: " + newState.ToString() + "  (old state: " + oldState.ToString() + ")");
            this.UpdatePhoneActionState();
            this.UpdateButtonEnableState();
        }

        /// <summary>
        /// Active number and contact-label changes are forwarded alone, without touching the button
        /// state.
        /// </summary>
        private void PhoneActiveNumberChanged(string newActiveNumber, string oldActiveNumber)
        {
            Console.WriteLine("PhoneActiveNumberChanged: " + newActiveNumber + "  (old number: " + oldActiveNumber + ")");
            this.UpdateActiveNumber();
        }

        private void PhoneActiveContactLabelChanged(string newActiveContactLabel, string oldActiveContactLabel)
        {
            Console.WriteLine("PhoneActiveContactLabelChanged: " + newActiveContactLabel + "  (old label: " + oldActiveContactLabel + ")");
            this.UpdateActiveContactLabel();
        }

        private void RequestWindowActivationModes()
        {
            JustRemotePhone.RemotePhoneService.WindowActivationModes modes = default(JustRemotePhone.RemotePhoneService.WindowActivationModes);
        }

        /// <summary>
        /// Message shape: data = "UpdateApplicationState", newAppState = the state name.
        /// SendMessageAsync is not awaited, so this returns before delivery.
        /// </summary>
        private void UpdateApplicationState()
        {
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdateApplicationState");
            message.Add("newAppState", CallCenterApp.State.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);
        }

        private void UpdateActiveWindowActivationModes()
        {
            JustRemotePhone.RemotePhoneService.WindowActivationModes modes = CallCenterApp.ActiveWindowActivationModes;
        }

        private void UpdatePhoneState()
        {
            // For a finished call or an incoming call, the no-automatic-activation mode requested
            // in the constructor is requested again before the new state is forwarded.
            if
            (CallCenterApp.Phone.State == (JustRemotePhone.RemotePhoneService.PhoneState.CallCompletedClickToCloseOrIDisconnectClicked) ||
             CallCenterApp.Phone.State == (JustRemotePhone.RemotePhoneService.PhoneState.IncomingCallReceived))
            {


                CallCenterApp.RequestWindowActivationModes(JustRemotePhone.RemotePhoneService.WindowActivationModes.NoAutomaticActivation);
            }
            // Sent for every phone-state change, the two states handled above included, under the
            // key newState.
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdatePhoneState");
            message.Add("newState", CallCenterApp.Phone.State.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);
        }

        private void UpdatePhoneActionState()
        {
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdatePhoneActionState");
            message.Add("newActionState", CallCenterApp.Phone.ActionState.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);
            
        }

        private void UpdateActiveNumber()
        {
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdateActiveNumber");
            // The null-conditional call lets a missing active number go into the message as null
            // instead of throwing.
            message.Add("newActiveNumber", CallCenterApp.Phone.ActiveNumber?.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);
        }

        private void UpdateActiveContactLabel()
        {
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdateActiveContactLabel");
            // Same null handling as the active number.
            message.Add("newActiveContactLabel", CallCenterApp.Phone.ActiveContactLabel?.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);

        }

        private void UpdateNumberToCallOnConnect()
        {
            var message = new Windows.Foundation.Collections.ValueSet();
            message.Add("data", "UpdateNumberToCallOnConnect");
            // Carries the pending number, or null when none is pending.
            message.Add("newNumberToCallPending", CallCenterApp.Phone.NumberToCallPending?.ToString());
            if (Program.connection != null)
                Program.connection.SendMessageAsync(message);
        }
        private void UpdateNumbersForCreateSMSOnConnect()
        {

            string[] snumbers = CallCenterApp.Phone.NumbersForCreateSMSPending;
            string numbers = "";
            if (snumbers != null)
                numbers = String.Join(";", snumbers);
        }
        private void UpdateButtonEnableState()
        {
            this.UpdateButtonSendSMSEnableState();
        }

        private void UpdateButtonSendSMSEnableState()
        {
        }

        /// <summary>
        /// The button-style handlers below each forward a single action to the service: connect
        /// with true or false, disconnect, accept, end the call, or bring the service window
        /// forward.
        /// </summary>
        private void buttonStartConnect_Click(object sender, EventArgs e)
        {
            CallCenterApp.BeginConnect(true);
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            CallCenterApp.BeginConnect(false);
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            CallCenterApp.BeginDisconnect();
        }

        private void buttonDial_Click(object sender, EventArgs e)
        {
            // Skips a new connect request while an auto-connect is already running; in any other
            // state, connected ones included, BeginConnect(true) is called again.
            if (CallCenterApp.State != JustRemotePhone.RemotePhoneService.ApplicationState.AutoConnectInProgress)
                CallCenterApp.BeginConnect(true);
        }

        /// <summary>
        /// Dials the number as the dial button does: the service is connected first, unless it is
        /// connecting already.
        /// </summary>
        public void Call(string number)
        {
            // The phone call is issued right after the connect request in the same call, without
            // waiting on anything that request returns.
            buttonDial_Click(this, EventArgs.Empty);
            CallCenterApp.Phone.Call(number);
        }

        private void buttonAcceptCall_Click(object sender, EventArgs e)
        {
            CallCenterApp.Phone.AcceptCall();
        }

        private void buttonEndCall_Click(object sender, EventArgs e)
        {
            CallCenterApp.Phone.EndCall();
        }

        private void buttonActivateCallCenter_Click(object sender, EventArgs e)
        {
            CallCenterApp.ActivateWindow();
        }

        private void buttonNewSMS_Click(object sender, EventArgs e)
        {
            // Only ensures a connection, with the same auto-connect check as the dial handler.
            if (CallCenterApp.State != JustRemotePhone.RemotePhoneService.ApplicationState.AutoConnectInProgress)
                CallCenterApp.BeginConnect(true);
            
        }

        private void checkBoxSuppressActivateForIncomingCalls_CheckedChanged(object sender, EventArgs e)
        {
            this.RequestWindowActivationModes();
        }

        private void checkBoxSuppressActivateForOutgoingCalls_CheckedChanged(object sender, EventArgs e)
        {
            this.RequestWindowActivationModes();
        }

        private void buttonSendSMS_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Pairs numbers[i] with results[i], so results must be at least as long as numbers;
        /// numbers {A, B} with results {r1, r2} give "SMS send results (id: ...): A = r1, B = r2".
        /// </summary>
        private void PhoneSMSSendResult(Guid smsSendRequestId, string[] numbers, JustRemotePhone.RemotePhoneService.SMSSentResult[] results)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SMS send results (id: " + smsSendRequestId.ToString() + "): ");
            for (int i = 0; i < numbers.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(numbers[i]);
                sb.Append(" = ");
                sb.Append(results[i].ToString());
            }
            WriteSMSLog(sb.ToString());
        }

        private void PhoneSMSReceived(string number, string contactLabel, string text)
        {
            string clabel = "";
            // An empty label adds nothing, while a null label passes the test and yields " ()";
            // number 555 with label Ann gives "SMS received from 555 (Ann): text".
            if (contactLabel != "")
                clabel = " (" + contactLabel + ")";
            WriteSMSLog("SMS received from " + number + clabel + ": " + text);
        }

        private void WriteSMSLog(string log)
        {
        }

        private void textBoxSMSText_TextChanged(object sender, EventArgs e)
        {
            this.UpdateButtonSendSMSEnableState();
        }

        private void textBoxSMSNumbers_TextChanged(object sender, EventArgs e)
        {
            this.UpdateButtonSendSMSEnableState();
        }
    }
}
