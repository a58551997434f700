/*
 * Event delegate that passes a sender and a SelectionChangingEventArgs.
 */
namespace Matrix.Shared.Utility
{
    public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);
}
