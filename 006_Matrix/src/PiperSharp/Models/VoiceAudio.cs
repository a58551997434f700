using System.Text.Json.Serialization;

namespace PiperSharp.Models;

/// <summary>
/// Voice audio properties.
/// For use with <see cref="PiperVoice.Audio"/>.
/// </summary>
public class VoiceAudio
{
    /// <summary>
    /// Quality of the voice audio.
    /// </summary>
    [JsonPropertyName("quality")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public VoiceQuality Quality { get; set; }

    /// <summary>
    /// Sample rate of the audio in hertz (Hz).
    /// </summary>
    [JsonPropertyName("sample_rate")]
    public uint SampleRate { get; set; }
}
