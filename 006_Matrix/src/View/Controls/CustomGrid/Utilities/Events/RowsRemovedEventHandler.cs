/*
 * Event delegate that passes a sender and a RowsRemovedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void RowsRemovedEventHandler(object sender, RowsRemovedEventArgs e);
}
