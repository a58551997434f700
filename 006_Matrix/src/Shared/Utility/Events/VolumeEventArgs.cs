/*
 * Event arguments carrying one read-only volume value as a double, set once in the constructor.
 */
using System;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.Events
{
    public class VolumeEventArgs : EventArgs
    {
        public readonly double Volume;

        public VolumeEventArgs(double volume)
        {
            Volume = volume;
        }
    }
}
