/*
 * Configuration for the SMS preview item, adding nothing to its list item base.
 */
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.Phone.Messages.SmsPreview
{
    public class SmsPreviewConfiguration:ListItemIControlConfiguration
    {
        public SmsPreviewConfiguration()
        {

        }
    }
}
