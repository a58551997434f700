/*
 * Event data naming the item a selection change concerns, with a Cancel flag that is false unless
 * passed in and can be set afterwards.
 */
using System;

namespace Matrix.Shared.Utility
{
    public class SelectionChangingEventArgs : EventArgs
    {
        public virtual object Item { get; }

        public bool Cancel { get; set; }

        public SelectionChangingEventArgs(object item)
        {
            Item = item;
            Cancel = false;
        }

        public SelectionChangingEventArgs(object item, bool cancel)
        {
            Item = item;
            Cancel = cancel;
        }
    }
}
