/*
 * Holds one configuration flag for whether the sender address is visible, storing changes through
 * the inherited SetProperty helper.
 */
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DEmail.EmailWriter
{
	public class EmailWriterConfiguration : ConfigBase
    {
        private bool _isSenderAddressVisible;
        public bool IsSenderAddressVisible
        {
            get => _isSenderAddressVisible;
            set => SetProperty(ref _isSenderAddressVisible, value);
        }
    }
}
