/*
 * Event delegate that passes a sender and an ItemsEventArgs.
 */
namespace Matrix.Shared.Utility
{
    public delegate void ItemsEventHandler(object sender, ItemsEventArgs e);
}
