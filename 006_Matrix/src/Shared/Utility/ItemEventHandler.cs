/*
 * Event delegate that passes a sender and an ItemEventArgs.
 */
namespace Matrix.Shared.Utility
{
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);
}
