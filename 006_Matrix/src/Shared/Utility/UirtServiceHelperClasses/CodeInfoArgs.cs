/*
 * Event data for a finished acquisition: the code string and the completion flag that
 * UirtServiceCallback passes with CodeAcquired.
 */
namespace Matrix.Shared.Utility.UirtServiceHelperClasses
{
    using System;

    public class CodeInfoArgs : EventArgs
    {
        #region Public Properties

        public bool Complete
        {
            get;
            set;
        }
        public string Code
        {
            get;
            set;
        }

        #endregion
    }
}
