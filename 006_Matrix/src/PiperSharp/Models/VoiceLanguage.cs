using System.Text.Json.Serialization;

namespace PiperSharp.Models;

/// <summary>
/// Voice language information.
/// For use with <see cref="PiperVoice.Language"/>.
/// </summary>
public class VoiceLanguage
{
    /// <summary>
    /// Language locale (e.g., en_US)
    /// </summary>
    [JsonPropertyName("code")]
    public string Code { get; set; }

    /// <summary>
    /// Language family (e.g., en)
    /// </summary>
    [JsonPropertyName("family")]
    public string Family { get; set; }

    /// <summary>
    /// Language name in English.
    /// </summary>
    [JsonPropertyName("name_english")]
    public string Name { get; set; }
}
