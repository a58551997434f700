namespace PiperSharp.Models
{
    /// <summary>
    /// Defines supported voice quality labels used for ONNX voice models in speech synthesis.
    /// </summary>
    /// <remarks>
    /// These labels are typically encoded in the voice model identifier (e.g. <c>it_IT-riccardo-x_low</c>)
    /// and are preserved automatically when selecting a voice via <see cref="AvailableVoice.FromLanguageCode(string, VoiceQuality, int)"/>
    /// or <see cref="AvailableVoice.FromESpeakIdentifier(string, VoiceQuality, int)"/>.
    /// </remarks>
    public enum VoiceQuality
    {
        /// <summary>Lowest quality rendering – 5 kHz sample rate, uses fewer resources, blips heavily</summary>
        x_low,

        /// <summary>Low quality rendering - 16 kHz sample rate, uses fewer resources, blips</summary>
        Low,

        /// <summary>Medium quality rendering - 22.05 kHz sample rate, a bit more realistic, but still has the odd blip</summary>
        Medium,

        /// <summary>High quality rendering - 22.05 kHz sample rate, uses more resources, very realistic</summary>
        High
    }
}
