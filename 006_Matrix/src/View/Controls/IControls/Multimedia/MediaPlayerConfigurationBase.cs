/*
 * Empty configuration type for media player plugins that adds nothing to ConfigBase.
 */
namespace Matrix.View.Controls.IControls.Multimedia
{
    using Matrix.Shared.Plugins;

    public class MediaPlayerConfigurationBase : ConfigBase
    {
    }
}
