using System.IO;
using System.Text.Json.Serialization;

namespace PiperSharp.Models;

/// <summary>
/// A Piper voice: its key names the .onnx file in ModelLocation.
/// </summary>
public class VoiceModel
{
    [JsonPropertyName("key")]
    public string Key { get; set; }

    [JsonPropertyName("language")]
    public VoiceLanguage Language { get; set; }

    [JsonPropertyName("audio")]
    public VoiceAudio Audio { get; set; }

    [JsonIgnore]
    public string ModelLocation { get; set; }

    public string GetModelLocation() => Path.Combine(ModelLocation, Key + ".onnx").AddPathQuotesIfRequired();
}
