/*
 * Event delegate that passes a sender and an ItemManagedEventArgs.
 */
namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    public delegate void ItemManagedEventHandler(object sender, ItemManagedEventArgs e);
}
