/*
 * Event argument types that carry either a sequence of items or a single item. Each is fixed at
 * construction and exposed through a virtual getter that a subclass may override.
 */
namespace Matrix.Shared.Utility
{
    using System.Collections.Generic;

    public class ItemsEventArgs : System.EventArgs
    {
        public virtual IEnumerable<object> Items { get; }

        public ItemsEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }
    }

    public class ItemEventArgs : System.EventArgs
    {
        public virtual object Item { get; }

        public ItemEventArgs(object item)
        {
            Item = item;
        }
    }
}
