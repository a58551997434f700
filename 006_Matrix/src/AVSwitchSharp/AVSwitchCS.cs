/*
 * Drives an AV matrix switch over either TCP or a serial link that is relayed through SIMPL, by
 * building ASCII "SET"/"GET" command lines and queuing them as MessageItem objects on an
 * AVSwitchMessageHandler. Routing commands register a regex and a callback for their reply;
 * matching replies go through OnCompleteMessageReceived, which turns "OUTn VS INm" or "OUTn AS
 * INm" into a call on the video or audio routing delegate. The handler's connection-state changes
 * are reduced to a status string and a 1/0 flag. The allowed input and output ranges start at 1x1
 * and widen only when SetModel or a parsed GET STA reply raises them, so routing calls made before
 * either of those accept only output 1 and input 1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Janus.Debug;
using Janus.MessageHandler;
using System.Text.RegularExpressions;

namespace AVSwitchSharp
{
    public class AVSwitchCS
    {
        /// <summary>
        /// Receive buffer size handed to the TCP client in InitialiseTCP.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Timeout value passed to every queued MessageItem.
        /// </summary>
        private const int MESSAGE_TIMEOUT = 5000;
        /// <summary>
        /// The only handler state that is reported as connected; every other state value reports as
        /// disconnected.
        /// </summary>
        private const int FULLY_CONNECTED = 32767;
        private Printer _debug;

        /// <summary>
        /// Queues outgoing commands and matches their replies; it is created in the constructor
        /// with a reference back to this instance.
        /// </summary>
        private AVSwitchMessageHandler _messsgeHandler;

        private Janus.Comms.TCPSocketClient _tcpClient;
        private Janus.Comms.J_SerialPort _serial;

        /// <summary>
        /// Holds the enum's default value until SetModel is called, so the MX42_AUHD-specific
        /// branches stay inactive until then.
        /// </summary>
        private Constants.Model _model;

        public delegate void StringParamDelegate(SimplSharpString str);

        public delegate void IntParamDelegate(ushort value);

        public delegate void IntArrayParamDelegate(ushort[] array);

        public delegate void TwoIntParamDelegate(ushort value1, ushort value2);

        #region DELEGATES

        /// <summary>
        /// Receives "CONNECTED" or "DISCONNECTED" on every handler state change; it may be left
        /// unset because it is null-checked before each call.
        /// </summary>
        public StringParamDelegate ConnectionStatusDelegate { get; set; }
        public IntParamDelegate ConnectionStateDelegate { get; set; }
        /// <summary>
        /// Called with (output, input) when a video-switch reply is parsed.
        /// </summary>
        public TwoIntParamDelegate OutputToInputDelegate { get; set; }
        public TwoIntParamDelegate OutputToInputAudioDelegate { get; set; }
        #endregion

        #region CALLBACKS
        /// <summary>
        /// Outgoing serial text is passed here so SIMPL can write it to the physical port; if it is
        /// unset, serial output is discarded.
        /// </summary>
        public StringParamDelegate TheSerialTXDelegate { get; set; }
        #endregion

        private string DebugSystem = "AVSwitchCS";
        private SimplSharpString _strMessage = "";
        /// <summary>
        /// Upper bounds used to validate inputs and outputs; they begin at 1 and are only ever
        /// raised, by SetModel or ReceivedSTA.
        /// </summary>
        private ushort _matrixSizeInputs = 1;
        private ushort _matrixSizeOutputs = 1;

        /// <summary>
        /// Wires the TCP data events to debug logging and the serial port's transmit event to
        /// serialOut. No link is opened here; InitialiseTCP or InitialiseSerial must be called
        /// first.
        /// </summary>
        public AVSwitchCS()
        {
            _debug = Manager.CreateSubSystem(DebugSystem);
            _tcpClient = new Janus.Comms.TCPSocketClient();
            _tcpClient.DataRX += OnDataRX;
            _tcpClient.DataTX += OnDataTX;

            _serial = new Janus.Comms.J_SerialPort();
            _serial.SerialTxDelegate += serialOut;


            _messsgeHandler = new AVSwitchMessageHandler(this);
            _messsgeHandler.onConnectStateChanged += OnMessageHandlerOnConnectStateChanged;
        }



        /// <summary>
        /// Queues "GET STA" and registers ReceivedSTA for a reply that contains "MAC" and ends in
        /// CRLF.
        /// </summary>
        public void GetStatus()
        {
            var command = "GET STA\r\n";
            var message = Encoding.Default.GetBytes(command);

            var rxFormats = new Dictionary<string, Action<string>>
            {
                { "^.+MAC.+\\r\\n$", ReceivedSTA},
            };

            var tslMessageItem = new MessageItem(message, "STATUS", BlockTagsType.SINGLE, MESSAGE_TIMEOUT, rxFormats);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Replays each route found in a status reply through OnCompleteMessageReceived, then
        /// widens the matrix size to the highest OUT and IN numbers seen. For example, "OUT1 VS IN3
        /// OUT2 VS IN4" reports routes 1-&gt;3 and 2-&gt;4, then raises the sizes to 2 outputs and
        /// 4 inputs.
        /// </summary>
        private void ReceivedSTA(string rxString)
        {
            _debug.PrintLine("ReceivedSTA:" + rxString);

            // Each "OUTn VS|AS INm" with 1 or 2 digit numbers becomes its own match, because a
            // space separates consecutive routes and the repetition needs them back to back.
            var patternRXAudio = @"(OUT\d{1,2}\s(VS|AS)\sIN\d{1,2}){1,8}";

            var matches = Regex.Matches(rxString, patternRXAudio);

            foreach (Match match in matches)
            {
                OnCompleteMessageReceived(match.Value);
            }

            var patternOUT = @"(OUT\d+)";
            var matchesOut = Regex.Matches(rxString, patternOUT);

            foreach (Match match in matchesOut)
            {
                try
                {
                    // Skips the three letters "OUT" to leave only the digits.
                    ushort value = ushort.Parse(match.Value.Substring(3));

                    // Sizes only grow, so a smaller reply never shrinks the range that SetModel or
                    // an earlier reply set.
                    if(value > _matrixSizeOutputs)
                        _matrixSizeOutputs = value;
                }
                catch (FormatException)
                {
                }
            }

            var patternIN = @"(IN\d+)";
            var matchesIN = Regex.Matches(rxString, patternIN);

            foreach (Match match in matchesIN)
            {
                try
                {
                    // Skips the two letters "IN".
                    ushort value = ushort.Parse(match.Value.Substring(2));

                    if(value > _matrixSizeInputs)
                        _matrixSizeInputs = value;
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// The socket has to be initialised before it is bound to the handler, and the handler has
        /// to be bound before OpenComms.
        /// </summary>
        public void InitialiseTCP(SimplSharpString ipAddress, int port)
        {
            _debug.PrintLine("Initialising, ipAddress=" + ipAddress.ToString() + ", port=" + port);

            _tcpClient.Initialise(ipAddress.ToString(), port, BUFFER_SIZE);
            _messsgeHandler.Initialize(_tcpClient);
            _messsgeHandler.OpenComms();
        }

        /// <summary>
        /// Binds the handler to the serial relay instead of TCP. Incoming bytes then arrive through
        /// SetSerialRx and outgoing ones leave through TheSerialTXDelegate.
        /// </summary>
        public void InitialiseSerial()
        {
            _messsgeHandler.Initialize(_serial);
            _messsgeHandler.OpenComms();
        }

        /// <summary>
        /// Entry point for text that SIMPL received on the physical serial port.
        /// </summary>
        public void SetSerialRx(SimplSharpString RX)
        {
            _serial.SimplRxSerialMessage(RX);
        }


        private void SendConnStatusDisconnected()
        {
            SendConnStatus(Constants.ConnectionStatus.DISCONNECTED.ToString(), 0);
        }

        private void SendConnStatusConnected()
        {
            SendConnStatus(Constants.ConnectionStatus.CONNECTED.ToString(), 1);
        }


        /// <summary>
        /// Any new state other than FULLY_CONNECTED, including partial states, is reported as
        /// disconnected.
        /// </summary>
        public void OnMessageHandlerOnConnectStateChanged(int newState, int oldState)
        {
            _debug.PrintLine("OnMessageHandlerOnConnectStateChanged: oldState=" + oldState + ", newState=" + newState);

            if (newState == FULLY_CONNECTED)
            {
                SendConnStatusConnected();
            }
            else
            {
                SendConnStatusDisconnected();
            }
        }

        private void serialOut(SimplSharpString strMessage)
        {
            if (null != TheSerialTXDelegate)
            {
                TheSerialTXDelegate(strMessage);
            }
        }

        /// <summary>
        /// Logs received bytes decoded as ASCII; reply parsing does not happen here.
        /// </summary>
        private void OnDataRX(Janus.Comms.Socket j_Socket, byte[] theData)
        {
            _debug.PrintLine("Data received: theData=" + Encoding.ASCII.GetString(theData, 0, theData.Length));
        }

        private void OnDataTX(Janus.Comms.Socket j_Socket, int numOfBytes)
        {
            _debug.PrintLine("Data sent: numOfBytes=" + numOfBytes);
        }

        /// <summary>
        /// Sends the status text and the numeric state separately, so either output can be wired
        /// without the other.
        /// </summary>
        private void SendConnStatus(SimplSharpString connStatus, ushort connState)
        {
            if (null != ConnectionStatusDelegate)
            {
                ConnectionStatusDelegate(connStatus);
            }

            if (null != ConnectionStateDelegate)
            {
                ConnectionStateDelegate(connState);
            }
        }

        /// <summary>
        /// Accepts only three space-separated tokens such as "OUT2 VS IN3". It extracts the number
        /// from the first and third tokens, and a parse failure on either logs and drops the reply.
        /// For example, "OUT2 AS IN3" leads to OutputToInputAudioDelegate(2, 3).
        /// </summary>
        internal void OnCompleteMessageReceived(string response)
        {
            _debug.PrintLine("RX: '" + response + "'");

            if (response.Contains("VS") || response.Contains("AS"))
            {
                // A reply that contains both "VS" and "AS" is treated as audio.
                bool audio = response.Contains("AS");

                var split = response.Split(' ');

                if (split.Length == 3)
                {
                    ushort output;
                    ushort input;

                    try
                    {
                        output = ushort.Parse(Utility.GetNumberFromString(split[0]));
                    }
                    catch
                    {
                        _debug.PrintLine("OnCompleteMessageReceived: No conversion possible on 'output'.");

                        return;
                    }

                    try
                    {
                        input = ushort.Parse(Utility.GetNumberFromString(split[2]));
                    }
                    catch
                    {
                        _debug.PrintLine("OnCompleteMessageReceived: No conversion possible on 'input'.");

                        return;
                    }

                    // When the reply is audio but no audio delegate is set, the reply is dropped.
                    if (audio)
                    {
                        if (null != OutputToInputAudioDelegate)
                            OutputToInputAudioDelegate(output, input);
                    }
                    else if (null != OutputToInputDelegate)
                    {
                        OutputToInputDelegate(output, input);
                    }
                }
            }
        }

        /// <summary>
        /// Only commands whose first space-separated word is "debug" are forwarded, and the whole
        /// token array, including "debug", is passed on. A null command is ignored, and an empty
        /// string splits to one empty token, which does not match.
        /// </summary>
        public void ConsoleCommand(string command)
        {
            if (null == command)
                return;

            var split = command.Split(' ');

            // Forwards the tokens to the debug manager's console handling.
            if (split[0] == "debug")
            {
                Manager.ConsoleCommand(split);
            }
        }

        /// <summary>
        /// Both range checks always run, so both errors are logged before the call is rejected. For
        /// example, output 2 and input 3 queue "SET OUT2 VS IN3\r\n", and ReceivedVS waits for a
        /// reply of the form "OUTn VS INm".
        /// </summary>
        public void SetOutputToInput(ushort output, ushort input)
        {
            var valid = true;

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (input < 1 || input > _matrixSizeInputs)
            {
                _debug.PrintLine(string.Format("'input={0}' must be 1 to {1}", input, _matrixSizeInputs));
                valid = false;
            }


            if (!valid)
                return;

            // The CRLF terminator is part of the bytes sent.
            var command = "SET OUT" + output + " VS IN" + input + "\r\n";

            _debug.PrintLine("Queueing = " + command);

            var rxFormats = new Dictionary<string, Action<string>>
            {
                { Regex.Escape("OUT") + "\\d{1,2}\\s"+ Regex.Escape("VS") + "\\s"+ Regex.Escape("IN") + "\\d{1,2}", ReceivedVS},
            };

            var message = Encoding.Default.GetBytes(command);
            // The label joins output number and "VS" without a space, for example "SET OUT2VS".
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "VS", BlockTagsType.SINGLE, MESSAGE_TIMEOUT, rxFormats);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Forwards a matched video reply to the common parser, which calls OutputToInputDelegate.
        /// </summary>
        private void ReceivedVS(string rxString)
        {
            _debug.PrintLine("ReceivedVS:" + rxString);

            OnCompleteMessageReceived(rxString);
        }

        /// <summary>
        /// Works like SetOutputToInput but sends "AS", and ReceivedAS handles the reply, which
        /// reaches OutputToInputAudioDelegate.
        /// </summary>
        public void SetAudioOutputToInput(ushort output, ushort input)
        {
            var valid = true;

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("Output={0} must be 1 to {1} ", output, _matrixSizeOutputs));
                valid = false;
            }

            if (input < 1 || input > _matrixSizeInputs)
            {
                _debug.PrintLine(string.Format("Input={0} must be 1 to {1} ", input, _matrixSizeInputs));
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET OUT" + output + " AS IN" + input + "\r\n";

            _debug.PrintLine("Queueing = " + command);

            var rxFormats = new Dictionary<string, Action<string>>
            {
                { Regex.Escape("OUT") + "\\d{1,2}\\s"+ Regex.Escape("AS") + "\\s"+ Regex.Escape("IN") + "\\d{1,2}", ReceivedAS},
            };

            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "AS", BlockTagsType.SINGLE, MESSAGE_TIMEOUT, rxFormats);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        private void ReceivedAS(string rxString)
        {
            _debug.PrintLine("ReceivedAS:" + rxString);

            OnCompleteMessageReceived(rxString);
        }

        /// <summary>
        /// Control 0 sends DIS and control 1 sends EN; any larger value is rejected. No reply
        /// format is registered for this command.
        /// </summary>
        public void SetAudio(ushort output, ushort control)
        {
            var valid = true;

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (control > 1)
            {
                _debug.PrintLine(string.Format("'source={0}' must be 0 = (Disable), 1 = (Enable)", control));
                valid = false;
            }


            if (!valid)
                return;

            var con = Constants.Control.EN.ToString();

            if (control == 0)
            {
                con = Constants.Control.DIS.ToString();
            }

            // Output 2 enabled sends "SET OUT2 EXA EN", as SetExAudio does.
            var command = "SET OUT" + output + " EXA " + con + "\r\n";
            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "EXA", MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// On the MX42_AUHD the output is forced to 0 before validation, so any requested output
        /// sends "SET OUT0 EXA ...". On other models 0 through the output count is accepted.
        /// </summary>
        public void SetExAudio(ushort output, ushort control)
        {
            var valid = true;

            if (Constants.Model.MX42_AUHD == _model)
                output = 0;

            if (output < 0 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 0 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (control > 1)
            {
                _debug.PrintLine(string.Format("'control={0}' must be 0 = (Disable), 1 = (Enable)", control));
                valid = false;
            }

            if (!valid)
                return;

            var con = Constants.Control.EN.ToString();

            if (control == 0)
                con = Constants.Control.DIS.ToString();

            var command = "SET OUT" + output + " EXA " + con + "\r\n";
            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + " EXA EN_DIS", MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }


        /// <summary>
        /// Rejected unless SetModel has selected the MX42_AUHD, and the output must also lie within
        /// range.
        /// </summary>
        public void SetBtvOutput(ushort output)
        {
            var valid = true;

            if (Constants.Model.MX42_AUHD != _model)
            {
                _debug.PrintLine("Cannot set bind-to-volume output except in MX42-AUHD");
                valid = false;
            }

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET EXA BTV OUT" + output + "\r\n";
            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET EXA BTV OUT" + output, MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Delay is a step from 0 to 7. For example, output 1 with delay 3 sends "SET OUT1EXADL
        /// PH3\r\n", with no space before EXADL.
        /// </summary>
        public void SetAudioDelay(ushort output, ushort delay)
        {
            var valid = true;

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (delay < 0 || delay > 7)
            {
                _debug.PrintLine("Source must be 0 = (BYPASS), 1 = (90), 2 = (180), 3 = (270), 4 = (360), 5 = (450), 6 = (540), 7 = (630) ms");
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET OUT" + output + "EXADL PH" + delay + "\r\n";
            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "EXADL", MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Mode 0 to 2 is sent as "SET EXAMX MODE&lt;mode&gt;"; larger values are only logged.
        /// </summary>
        public void SetExAMxMode(ushort mode)
        {
            var valid = true;

            if (mode > 2)
            {
                _debug.PrintLine(string.Format("Mode={0} must be 0 = (Bind to output), 1 = (Bind to input), 2 = (Matrix)", mode));
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET EXAMX MODE" + mode + "\r\n";
            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET EXAMX MODE" + mode, MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }


        /// <summary>
        /// Routes the four VideoMode values to the HDMI or HDBT setter. Any other source value is
        /// silently ignored.
        /// </summary>
        public void SetVideoSource(ushort output, ushort source)
        {
            switch (source)
            {
                case (ushort)Constants.VideoMode.MODE_BYPASS:
                case (ushort)Constants.VideoMode.MODE_2K_TO_4K:
                    SetHdmiVideoMode(output, source);
                    break;
                case (ushort)Constants.VideoMode.MODE_4K_TO_2K:
                case (ushort)Constants.VideoMode.MODE_ICT:
                    SetHdbtVideoMode(output, source);
                    break;
            }
        }

        /// <summary>
        /// On the MX42_AUHD the model check allows only 1 or 2 and the general check allows only 1
        /// or 3, so only 1 passes both. That model also gets the "OUTn VIDEOv" form instead of
        /// "OUTnHP VIDEOv".
        /// </summary>
        public void SetHdmiVideoMode(ushort output, ushort video)
        {
            var valid = true;

            if (_model == Constants.Model.MX42_AUHD && video != 2 && video != 1)
            {
                _debug.PrintLine("The only video modes available for the MX42-AUHD are BYPASS or 4K->2K");
                valid = false;
            }

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (video != 1 && video != 3)
            {
                _debug.PrintLine(string.Format("'video={0}' must be 1 = (BYPASS) or 3 = (2K_TO_4K)", video));
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET OUT" + output + "HP VIDEO" + video + "\r\n";

            if (_model == Constants.Model.MX42_AUHD)
                command = "SET OUT" + output + " VIDEO" + video + "\r\n";

            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "HP VIDEO", MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Same scheme as SetHdmiVideoMode but with the TP form. On the MX42_AUHD only video 2
        /// passes both the model check (1 or 2) and the general check (2 or 5).
        /// </summary>
        public void SetHdbtVideoMode(ushort output, ushort video)
        {
            var valid = true;

            if (_model == Constants.Model.MX42_AUHD && video != 2 && video != 1)
            {
                _debug.PrintLine("The only video modes available for the MX42-AUHD are BYPASS or 4K->2K");
                valid = false;
            }

            if (output < 1 || output > _matrixSizeOutputs)
            {
                _debug.PrintLine(string.Format("'output={0}' must be 1 to {1}", output, _matrixSizeOutputs));
                valid = false;
            }

            if (video != 2 && video != 5) 
            {
                _debug.PrintLine(string.Format("'video={0}' must be 2 = (4K->2K) or 5 = (ICT Mode)", video));
                valid = false;
            }


            if (!valid)
                return;

            var command = "SET OUT" + output + "TP VIDEO" + video + "\r\n";

            if (_model == Constants.Model.MX42_AUHD)
                command = "SET OUT" + output + " VIDEO" + video + "\r\n";

            var message = Encoding.Default.GetBytes(command);
            var tslMessageItem = new MessageItem(message, "SET OUT" + output + "TP VIDEO", MESSAGE_TIMEOUT);

            _messsgeHandler.AddMessage(tslMessageItem);
        }

        /// <summary>
        /// Casts the number straight to the Model enum. Only the MX42_AUHD sets a fixed 4-input,
        /// 2-output range; other values leave the current sizes unchanged.
        /// </summary>
        public void SetModel(ushort model)
        {
            _model = (Constants.Model)model;

            switch (_model)
            {
                case Constants.Model.MX42_AUHD:
                    _matrixSizeInputs = 4;
                    _matrixSizeOutputs = 2;
                    break;
            }
        }
    }
}
