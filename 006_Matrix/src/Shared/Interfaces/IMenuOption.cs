/*
 * Declares a current entity of any type, paired with a selected option string.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IMenuOption
    {
        object CurrentEntity { get; set; }

        string SelectedOption { get; set; }
    }
}
