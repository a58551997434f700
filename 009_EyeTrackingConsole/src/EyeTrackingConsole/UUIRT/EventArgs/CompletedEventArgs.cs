/*
 * Event-argument types for learn, receive and transmit results. Each is created only through an
 * internal constructor and is read-only except ReceiveCode, which has a public setter.
 * LearnHelperCompletedEventArgs copies a finished LearnCompletedEventArgs and adds a received
 * code.
 */
using System;

namespace EyeTrackingConsole.UUIRT.EventArgs
{
    public class LearnCompletedEventArgs : System.EventArgs
    {
        readonly bool _cancelled;
        readonly string _code;
        internal LearnCompletedEventArgs(Exception error, bool cancelled, string code,
            object userState)
        {
            Error = error;
            _cancelled = cancelled;
            _code = code;
            UserState = userState;
        }
        public bool Cancelled
        {
            get { return _cancelled; }
        }
        public string Code
        {
            get
            {
                // Reading Code after a cancelled learn throws InvalidOperationException, so
                // callers must check Cancelled first.
                if (_cancelled)
                    throw new InvalidOperationException("Learning was cancelled.");
                return _code;
            }
        }
        public Exception Error { get; }
        public object UserState { get; }
    }
    public class LearnHelperCompletedEventArgs : LearnCompletedEventArgs
    {
        public string ReceiveCode { get; set; }

        /// <summary>
        /// Passes null as the code when the source was cancelled, because reading eventArgs.Code in
        /// that case would throw.
        /// </summary>
        internal LearnHelperCompletedEventArgs(string receiveCode, LearnCompletedEventArgs eventArgs)
            : base(eventArgs.Error, eventArgs.Cancelled, eventArgs.Cancelled ? null : eventArgs.Code, eventArgs.UserState)
        {
            ReceiveCode = receiveCode;
        }
    }

    public class ReceivedEventArgs : System.EventArgs
    {
        internal ReceivedEventArgs(string irCode)
        {
            IRCode = irCode;
        }

        public string IRCode { get; }
    }

    public class TransmitCompletedEventArgs : System.EventArgs
    {
        readonly Exception _error;
        readonly object _userState;
        internal TransmitCompletedEventArgs(Exception error, object userState)
        {
            _error = error;
            _userState = userState;
        }
        public Exception Error
        {
            get { return _error; }
        }
        public object UserState
        {
            get { return _userState; }
        }
    }
}
