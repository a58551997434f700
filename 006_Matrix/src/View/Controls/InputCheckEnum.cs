/*
 * Input validation kinds; None is 0, so no check is the default.
 */
namespace Matrix.View.Controls
{
    public enum InputCheckEnum
    {
        None,
        Numeric,
        PhoneNumber,
        Email,
        URL,
        FolderName
    }
}
