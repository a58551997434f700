/*
 * Event delegate that passes a sender and a SelectionChangedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
