/*
 * Rich text contract with a single settable Bold flag.
 */
namespace Matrix.View.Controls.IControls.DDocs
{
    public interface IRichText
    {
        bool Bold { get; set; }
    }
}
