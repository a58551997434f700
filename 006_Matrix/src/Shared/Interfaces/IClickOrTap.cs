/*
 * Contract with a single method for a click or tap gesture.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IClickOrTap
    {
        void ClickOrTapGesture();
    }
}
