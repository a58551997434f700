/*
 * Email areas that can take focus; None is 0, the default.
 */
namespace Matrix.View.Controls.IControls.DEmail.EmailWriter
{
    public enum EmailAreaToFocus
    {
        None, 
        Subject,
        Body
    }
}
