/// <summary>
/// VideoPlayerConfiguration.cs
///
/// This is the configuration class for the VideoPlayer.
///
/// </summary>

namespace Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer
{
    /// <summary>
    /// Configuration type for the video player; it adds nothing to MediaPlayerConfigurationBase.
    /// </summary>
    public class VideoPlayerConfiguration : MediaPlayerConfigurationBase
    {
        public VideoPlayerConfiguration()
        {
        }
    }
}
