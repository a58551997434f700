/*
 * Event data for acquisition progress; UirtServiceCallback fills Frequency, Progress and Quality
 * from its cf, pr and ql arguments.
 */
using System;

namespace Matrix.Shared.Utility.UirtServiceHelperClasses
{
    public class SignalInfoArgs : EventArgs
    {
        #region Public Properties

        public int Frequency
        {
            get;
            set;
        }
        public int Quality
        {
            get;
            set;
        }
        public int Progress
        {
            get;
            set;
        }

        #endregion
    }
}
