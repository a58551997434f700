/*
 * Delegate that passes a sender and a bool describing the changes state.
 */
namespace Matrix.Shared.ViewModels
{
    public delegate void HasChangesChanged(object sender, bool e);
}
