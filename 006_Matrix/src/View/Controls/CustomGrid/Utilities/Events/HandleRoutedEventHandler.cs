/*
 * Event delegate that passes a sender and a HandleRoutedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void HandleRoutedEventHandler(object sender, HandleRoutedEventArgs e);
}
