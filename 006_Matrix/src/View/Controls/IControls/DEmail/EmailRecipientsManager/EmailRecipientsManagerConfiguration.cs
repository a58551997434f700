using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager
{
    /// <summary>
    /// The recipients area keeps only the colours and font every control configuration has.
    /// </summary>
    public class EmailRecipientsManagerConfiguration : ConfigBase
    {
    }
}
