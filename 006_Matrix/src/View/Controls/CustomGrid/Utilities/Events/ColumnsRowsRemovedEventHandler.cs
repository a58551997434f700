/*
 * Event delegate that passes a sender and a ColumnsRowsRemovedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void ColumnsRowsRemovedEventHandler(object sender, ColumnsRowsRemovedEventArgs e);
}
