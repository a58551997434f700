/*
 * Configuration type for the browser search area, adding no settings to ConfigBase.
 */
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.Internet.BrowserSearchArea
{
    public class BrowserSearchAreaConfiguration : ConfigBase
    {
        public BrowserSearchAreaConfiguration() : base() { }
    }
}
