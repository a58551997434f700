/*
 * Matches replies from the AV switch against the regular-expression patterns attached to the last
 * sent MessageItem, and schedules status polling. The MessageHandler base class calls
 * OnHandleInput with the received buffer. A pattern that matches and has a callback gets the whole
 * buffer, and the buffer is then cleared, while input that nothing recognised comes back as null.
 * SendNextPoll arms a 30-second timer whose callback asks the parent AVSwitchCS for status,
 * because the base class ping is switched off in the constructor.
 */
using System;
using Crestron.SimplSharp;
using Janus.Debug;
using Janus.MessageHandler;
using SS = Crestron.SimplSharp;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace AVSwitchSharp
{
    internal class AVSwitchMessageHandler : Janus.MessageHandler.MessageHandler
    {
        private AsyncTimer _pollTimer;
        public const string System = "AVSwitchMessageHandler";
        private Janus.Debug.Printer _debug = Manager.CreateSubSystem(AVSwitchMessageHandler.System);
        
        private AVSwitchCS _parent;
        /// <summary>
        /// OnHandleInput returns this when nothing matched, and returns BUFFER_RESET ("") instead
        /// when the input was used or dropped.
        /// </summary>
        private const string BUFFER_NOTHING_MATCHED = null;
        private const int HEARTBEAT_TIME_PERIOD = 30000;
        private const string BUFFER_RESET = "";
        private const int SWITCH_HEARTBEAT_OFF = 0;

        public AVSwitchMessageHandler(AVSwitchCS parent)
        {
            _parent = parent;
            // Turn off pinging
            PING_TIME_PERIOD = 0;
        }

        protected override void OnSendMessageNow(MessageItem msg)
        {
            base.OnSendMessageNow(msg);
        }

        protected override string OnHandleInput(string inputBuffer, Janus.MessageHandler.MessageItem lastSent, out bool more, out bool async)
        {
            more = false;
            async = false;

            // Received some unsolicited data. Ignore it.
            if (lastSent == null)
            {
                // With nothing sent, a non-empty buffer is dropped by returning the empty buffer,
                // and an empty one reports no match.
                if (inputBuffer.Length > 0)
                {
                    return AVSwitchMessageHandler.BUFFER_RESET;
                }
                else
                {
                    return AVSwitchMessageHandler.BUFFER_NOTHING_MATCHED;
                }
            }

            bool match = false;
            // An error reply counts as the response to whatever was last sent: the buffer is
            // cleared and NetworkResponseReceived is called, but no pattern callback runs.
            if (inputBuffer.Contains("CMD ERR\r\n"))
            {
                inputBuffer = AVSwitchMessageHandler.BUFFER_RESET;
                match = true;
                this.NetworkResponseReceived();
            }
            else
            {
                // Patterns are tried in the dictionary's enumeration order, and the first one that
                // matches and has a callback wins. Singleline lets '.' span line breaks. Example:
                // the pattern "IN\d+" against "OK IN3\r\n" succeeds, and the callback gets all of
                // "OK IN3\r\n", not just "IN3".
                foreach (KeyValuePair<String, Action<String>> keyPair in lastSent.ResponseExpectedWithFunction)
                {
                    this._debug.PrintLine("Check for pattern:" + keyPair.Key);

                    Match matchResult = Regex.Match(inputBuffer, keyPair.Key, RegexOptions.Singleline);

                    if (matchResult.Success)
                    {
                        this._debug.PrintLine("" + matchResult.Index);
                        this._debug.PrintLine("" + matchResult.Value);

                        // A matching pattern with a null callback only logs, and the loop moves
                        // on, so the buffer stays as it is unless a later pattern catches it.
                        if (keyPair.Value != null)
                        {
                            keyPair.Value(inputBuffer);
                            inputBuffer = AVSwitchMessageHandler.BUFFER_RESET;
                            match = true;
                            this.NetworkResponseReceived();
                            break;
                        }
                        else
                        {
                            // No call back 
                            _debug.PrintLine("No match: " + inputBuffer + " pattern " + keyPair.Key);
                        }
                    }
                }
            }
            if (!match)
            {
                inputBuffer = AVSwitchMessageHandler.BUFFER_NOTHING_MATCHED;
            }

            this._debug.PrintLine("OnHandleInput: Done!");
            return inputBuffer;
        }

        protected override void SendNextPoll()
        {
            // A new timer is built on every call; 30000 ms gives one GetStatus call 30 seconds
            // after each SendNextPoll.
            this._pollTimer = new AsyncTimer();
            this._pollTimer.Callback = _SendPollNow;
            this._pollTimer.CreateTimer(AVSwitchMessageHandler.HEARTBEAT_TIME_PERIOD);


        }

        private void _SendPollNow(Janus.Timer.AsyncTimer firedBy)
        {
            this._parent.GetStatus();
        }
    }
}
