/*
 * Configuration of the phrase preview item; it adds nothing to its base.
 */
namespace Matrix.View.Controls.IControls.DPrediction.PhrasePreview
{
    public class PhrasePreviewConfiguration : ListItemIControlConfiguration
    {
        public PhrasePreviewConfiguration()
        {

        }
    }
}
