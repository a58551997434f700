/*
 * Delegate that passes a sender and a ParentNotifierEventargs.
 */
namespace Matrix.Shared.ViewModels
{
	public delegate void ParentNotifierEventHandler(object sender, ParentNotifierEventargs args);
}
