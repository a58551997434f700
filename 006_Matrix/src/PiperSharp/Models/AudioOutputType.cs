namespace PiperSharp.Models
{
    /// <summary>
    /// Defines supported audio output formats for synthesized speech.
    /// </summary>
    public enum AudioOutputType
    {
        /// <summary>
        /// Raw 16-bit PCM audio data (mono, little-endian).
        /// </summary>
        Raw,

        /// <summary>
        /// WAV format wrapping 16-bit raw PCM data.
        /// </summary>
        Wav,

        /// <summary>
        /// MP3 encoded audio format.
        /// </summary>
        Mp3
    }
}
