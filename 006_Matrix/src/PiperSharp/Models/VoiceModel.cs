using System.IO;
using System.Threading.Tasks;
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

    /// <summary>
    /// The folder of the voices' model folders, one per key; PiperDownloader sets it from its location.
    /// </summary>
    public static string ModelsLocation { get; set; }

    public static Task<VoiceModel> LoadModelByKey(string key) =>
        Task.FromResult(new VoiceModel { Key = key, ModelLocation = Path.Combine(ModelsLocation, key) });

    public string GetModelLocation() => Path.Combine(ModelLocation, Key + ".onnx").AddPathQuotesIfRequired();
}
