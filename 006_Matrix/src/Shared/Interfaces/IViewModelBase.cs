/*
 * Declares a refresh call that takes an optional item, which defaults to null.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IViewModelBase
    {
        void Refresh(object item = null);
    }
}
