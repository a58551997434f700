using System.IO;

namespace PiperSharp.Models;

/// <summary>
/// How the Piper program is started: which voice, and raw audio written to standard output.
/// </summary>
public class PiperConfiguration
{
    public string ExecutableLocation { get; set; }

    public string WorkingDirectory { get; set; }

    public VoiceModel Model { get; set; }

    public bool UseCuda { get; set; }

    public string BuildArguments() =>
        $"--model {Model.GetModelLocation()} --output_raw" + (UseCuda ? " --cuda" : "");
}
