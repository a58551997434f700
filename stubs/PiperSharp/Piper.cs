// Stand-in for PiperSharp: voices are the model folders under DefaultLocation/models; speech runs the piper program found at
// DefaultPiperExecutableLocation on the text and plays its raw 16-bit mono samples. The model hub cannot be reached from here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using PiperSharp.Models;

namespace PiperSharp.Models
{
    public class VoiceModel
    {
        public string Key { get; set; }
        public string ModelLocation { get; set; }
        public int SampleRate { get; set; } = 22050;

        public static Task<VoiceModel> LoadModelByKey(string key)
        {
            var folder = Path.Combine(PiperDownloader.DefaultLocation, "models", key);
            var onnx = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.onnx").FirstOrDefault() : null;
            if (onnx == null) throw new FileNotFoundException("No Piper model " + key + " in " + folder);
            return Task.FromResult(new VoiceModel { Key = key, ModelLocation = onnx });
        }
    }

    public class PiperConfiguration
    {
        public VoiceModel Model { get; set; }
        public bool UseCuda { get; set; }
        public string Location { get; set; } = PiperDownloader.DefaultPiperExecutableLocation;
    }
}

namespace PiperSharp
{
    public static class PiperDownloader
    {
        public static string DefaultLocation { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static string DefaultPiperExecutableLocation => Path.Combine(DefaultLocation, "piper", "piper");

        /// <summary>The voices at hand: one per model folder under DefaultLocation/models.</summary>
        public static Task<Dictionary<string, VoiceModel>> GetHuggingFaceModelList()
        {
            var models = Path.Combine(DefaultLocation, "models");
            var voices = Directory.Exists(models) ? Directory.GetDirectories(models).Select(Path.GetFileName) : Enumerable.Empty<string>();
            return Task.FromResult(voices.ToDictionary(v => v, v => new VoiceModel { Key = v }));
        }

        public static Task<Stream> DownloadPiper(string version, string repository) => Task.FromException<Stream>(Unreachable(repository));

        public static Task<VoiceModel> DownloadModelByKey(string key) => Task.FromException<VoiceModel>(Unreachable("the Piper model hub"));

        public static void ExtractPiper(Stream archive, string location) => throw new InvalidDataException("No Piper archive was downloaded");

        static Exception Unreachable(string where) => new HttpRequestException(where + " cannot be reached from this machine");
    }

    /// <summary>Runs piper on the text (raw output) and serves its samples to the player.</summary>
    public class PiperWaveProvider : IWaveProvider
    {
        readonly PiperConfiguration configuration;
        byte[] audio = new byte[0];
        int position;

        public PiperWaveProvider(PiperConfiguration configuration)
        {
            this.configuration = configuration;
            WaveFormat = new WaveFormat(configuration.Model?.SampleRate ?? 22050, 16, 1);
        }

        public WaveFormat WaveFormat { get; }

        public async Task StartAsync(string text, CancellationToken token)
        {
            var piper = Process.Start(new ProcessStartInfo(configuration.Location, "--model \"" + configuration.Model.ModelLocation + "\" --output-raw")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            });
            using (token.Register(() => { try { piper.Kill(); } catch (InvalidOperationException) { } }))
            {
                await piper.StandardInput.WriteLineAsync(text);
                piper.StandardInput.Close();
                var output = new MemoryStream();
                await piper.StandardOutput.BaseStream.CopyToAsync(output);
                token.ThrowIfCancellationRequested();
                audio = output.ToArray();
                position = 0;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var read = Math.Min(count, audio.Length - position);
            Array.Copy(audio, position, buffer, offset, read);
            position += read;
            return read;
        }
    }
}
