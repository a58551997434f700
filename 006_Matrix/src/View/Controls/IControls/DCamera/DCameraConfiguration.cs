/*
 * Configuration type named by DCamera's EditorIControl attribute; it adds nothing to ConfigBase.
 */
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DCamera
{
    public class DCameraConfiguration : ConfigBase
    {
        #region Costructors
        public DCameraConfiguration() { }
        #endregion
    }
}
