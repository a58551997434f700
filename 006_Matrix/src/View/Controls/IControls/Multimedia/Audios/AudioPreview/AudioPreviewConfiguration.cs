/*
 * A serializable configuration for the audio preview that adds nothing to the list-item base.
 */
using System;

namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;

[Serializable()]
public class AudioPreviewConfiguration : ListItemIControlConfiguration
{
    public AudioPreviewConfiguration()
    {
    }
}
