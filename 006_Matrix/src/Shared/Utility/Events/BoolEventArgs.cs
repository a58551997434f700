/*
 * Event arguments carrying one read-only boolean, set once through the constructor.
 */
using System;

namespace Matrix.Shared.Utility.Events
{
    public class BoolEventArgs : EventArgs
    {
        public readonly bool Result;

        public BoolEventArgs(bool businessObject)
        {
            Result = businessObject;
        }
    }
}
