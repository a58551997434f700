// Stand-in for PiperSharp's PiperDownloader (the rest of PiperSharp is in 006_Matrix/src/PiperSharp): compiled into the UWP
// head. The voices at hand are the model folders under DefaultLocation/models; the Piper program and the model hub cannot
// be reached from here, so downloads fail as they do offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PiperSharp.Models;

namespace PiperSharp
{
    public static class PiperDownloader
    {
        static string defaultLocation = AppContext.BaseDirectory;

        public static string DefaultLocation
        {
            get => defaultLocation;
            set { defaultLocation = value; VoiceModel.ModelsLocation = Path.Combine(value, "models"); }
        }

        public static string DefaultPiperExecutableLocation => Path.Combine(DefaultLocation, "piper", "piper");

        public static Task<Dictionary<string, VoiceModel>> GetHuggingFaceModelList()
        {
            var models = Path.Combine(DefaultLocation, "models");
            var keys = Directory.Exists(models) ? Directory.GetDirectories(models).Select(Path.GetFileName) : Enumerable.Empty<string>();
            return Task.FromResult(keys.ToDictionary(k => k, k => new VoiceModel { Key = k, ModelLocation = Path.Combine(models, k) }));
        }

        public static Task<Stream> DownloadPiper(string version, string repository) => Task.FromException<Stream>(Unreachable(repository));

        public static Task<VoiceModel> DownloadModelByKey(string key) => Task.FromException<VoiceModel>(Unreachable("the Piper model hub"));

        public static void ExtractPiper(Stream archive, string location) => throw new InvalidDataException("No Piper archive was downloaded");

        static Exception Unreachable(string where) => new HttpRequestException(where + " cannot be reached from this machine");
    }
}
