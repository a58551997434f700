/*
 * Event delegate that passes a sender and a ColumnsRemovedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void ColumnsRemovedEventHandler(object sender, ColumnsRemovedEventArgs e);
}
