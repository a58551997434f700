/*
 * Event delegate that passes a sender and a CustomPropertyChangedEventArgs.
 */
namespace Matrix.Shared.Utility
{
    public delegate void CustomPropertyChangedEventHandler(object sender, CustomPropertyChangedEventArgs e);
}
