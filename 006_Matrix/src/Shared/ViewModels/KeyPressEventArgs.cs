/*
 * Declares an empty key-press event argument class with no members.
 */
namespace Matrix.Shared.ViewModels
{
    public class KeyPressEventArgs
    {
    }
}
