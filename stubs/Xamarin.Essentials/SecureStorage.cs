// Stand-in for Xamarin.Essentials: the values are kept in a file of the app data folder (this machine has no key store; they are not encrypted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "SecureStorage.txt");

        static Dictionary<string, string> Read() => (File.Exists(StorePath) ? File.ReadAllLines(StorePath) : new string[0])
            .Select(line => line.Split('=')).ToDictionary(kv => Uri.UnescapeDataString(kv[0]), kv => Uri.UnescapeDataString(kv[1]));

        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllLines(StorePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            return Task.CompletedTask;
        }
    }
}
