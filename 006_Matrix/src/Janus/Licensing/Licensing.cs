/*
 * Checks a license string against this controller and grants a one-time five-minute demo when the
 * check fails. CheckLicense reads the controller's activation value from the "getCode" console
 * command, decodes the license through LicenceScheme, and compares MAC, type and version. The
 * outcome is cached in _isValid and _status for IsValidLicense and StatusLicense. A demo timer,
 * once started, clears _isValid when it fires, unless a later successful check stops it first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Janus.Debug;
using Janus.Utils;
using Crestron.SimplSharp;   // For Basic SIMPL#Pro classes                                      


namespace Janus.Licensing
{
    internal class Licensing
    {
        /// <summary>
        /// Trimmed and uppercased. It stays empty when the console output has no "License
        /// Activation is :" line, which makes every licensed check fail.
        /// </summary>
        private string _crestronMAC;
        private string _LicenseMAC = "";
        private string _LicenseType;
        private UInt32 _LicenseVersion;
        private string _status = "UNLICENSE";
        private bool _isValid = false;
        private bool _HasUseDemoMode = false;
        private AsyncTimer _DemoTimer = null;// 5min
        // ReSharper disable once InconsistentNaming
        private Janus.Debug.Printer _debug;

        public Licensing()
        {
            this._debug = Manager.CreatePrinter(this);
        }

        public bool CheckLicense(string l, string expectedLicenceType, uint expectedLicenceVersion)
        {
            String result = "";
            this._crestronMAC = "";
            CrestronConsole.SendControlSystemCommand("getCode", ref result);
            this._debug.PrintLine("RESULT:" + result);

            // Only the first match is used; group 1 is the text between the colon and the line
            // end.
            MatchCollection matchCollection = Regex.Matches(result, @"License Activation is :(.+)" + "\r\n");

            foreach (Match m in matchCollection)
            {
                // Get the captured strings
                var groups = m.Groups;

                // We get back 2 strings, the first one is the whole thing and the second is group 1
                this._crestronMAC = groups[1].ToString().Trim().ToUpper();
                break;
            }


            // A null result means the string could not be decoded; a non-null list is read by
            // numeric key below.
            SortedList<UInt16, String> licence = LicenceScheme.JANUS_STANDARD_DRIVERS.Decode(l);
            if (licence == null)
            {
                // _HasUseDemoMode is never reset, so each Licensing object grants the demo at most
                // once, whether the failure came from decoding or from the comparison below.
                if (!this._HasUseDemoMode)
                {
                    this._HasUseDemoMode = true;
                    this._DemoTimer = new AsyncTimer("DemoTimer");
                    this._DemoTimer.Callback = this.TimerCalledBack;
                    this._DemoTimer.Start(DEMO_TIME_MS);
                    this._status = "DEMO";
                    CrestronConsole.PrintLine("Demo Activate");
                    // 300000 / 1000 / 60 prints 5.
                    CrestronConsole.PrintLine(String.Format("Will Stop in {0}min", DEMO_TIME_MS / 1000 / 60));
                   
                    return this._isValid = true;
                }
                return this._isValid = false;
            }
            // We check the MAC ADDRESS current info against stored one
            String id = "";
            // Keys in use: 6 supplies the MAC, 2 is the fallback when 6 is empty, 4 must equal
            // expectedLicenceType, and 1 is the version. A missing key leaves its out value null.
            licence.TryGetValue(2, out id);

            String lmac = "";
            licence.TryGetValue(6, out lmac);

            String ltype = "";
            licence.TryGetValue(4, out ltype);

            String lversion = "";
            UInt32 lversionint = 0;
            if (licence.TryGetValue(1, out lversion))
            {
                // Convert.ToUInt16 throws on non-numeric text or values above 65535, and that
                // exception leaves CheckLicense.
                lversionint = System.Convert.ToUInt16(@lversion);
            }



            // If both fields are empty, _LicenseMAC keeps the value from an earlier call, which
            // starts as "".
            if (!string.IsNullOrEmpty(lmac))
            {
                this._LicenseMAC = lmac.ToUpper();
            }
            else if (!string.IsNullOrEmpty(id))
            {
                this._LicenseMAC = id.ToUpper();
            }
            this._LicenseVersion = lversionint;
            this._LicenseType = ltype;

            // The MAC comparison is exact after uppercasing, so separators must agree between the
            // license and the console output. Example: an expected version of 2 accepts license
            // version 2 or 3 but not 1.
            if (!string.IsNullOrEmpty(this._crestronMAC)
                && this._LicenseMAC == this._crestronMAC
                && ltype == expectedLicenceType
                && lversionint >= expectedLicenceVersion)
            {
                // A demo in progress is stopped, so its timer can no longer clear _isValid.
                if (null != this._DemoTimer)
                {
                    this._DemoTimer.Stop();
                }
                this._status = "LICENSED";
                return this._isValid = true;
            }
            else
            {
                if (!this._HasUseDemoMode)
                {
                    this._HasUseDemoMode = true;
                    this._DemoTimer = new AsyncTimer("DemoTimer");
                    this._DemoTimer.Callback = this.TimerCalledBack;
                    this._DemoTimer.Start(DEMO_TIME_MS);
                    this._status = "DEMO";
                    CrestronConsole.PrintLine("Demo Activate");
                    CrestronConsole.PrintLine(String.Format("Will Stop in {0}min", DEMO_TIME_MS / 1000 / 60));
                    return this._isValid = true;
                }
                this._status = "UNLICENSED";
            }
            return this._isValid = false;
        }

        /// <summary>
        /// Only _isValid changes; _status still reads "DEMO" after expiry.
        /// </summary>
        private void TimerCalledBack(AsyncTimer from)
        {
            this._isValid = false;
        }

        public bool IsValidLicense()
        {
            return this._isValid;
        }

        public string StatusLicense()
        {
            this._debug.PrintLine("License mac: " + this._LicenseMAC + " crestron mac: " + this._crestronMAC + " licenseVersion: " + this._LicenseVersion + " licenceType " + this._LicenseType);
            return this._status;
        }

        public string MAC
        {
            get { return this._LicenseMAC; }
        }

        public string DebugSystem
        {
            get { return this._debug.Name; }
        }
        //5 min
        private const int DEMO_TIME_MS = 300000;
    }
}
