/*
 * Key press delegate that passes a sender and a KeyPressEventArgs.
 */
namespace Matrix.Shared.ViewModels
{
	public delegate void KeyPressEventHandler(object sender, KeyPressEventArgs args);
}
