// Stand-in for the UWP host API (Windows.Data.Text): word prediction from the language's Hunspell dictionary (Debian's
// hunspell-* packages under /usr/share/hunspell): completions of a typed prefix, and spelling corrections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WeCantSpell.Hunspell;
using Windows.Foundation;

namespace Windows.Data.Text
{
    public enum TextPredictionOptions : uint { None = 0, Predictions = 1, Corrections = 2 }

    public sealed class TextPredictionGenerator
    {
        static readonly Dictionary<string, WordList> Dictionaries = new Dictionary<string, WordList>();
        readonly WordList words;

        /// <summary>The language tag ("en-US") names the dictionary (en_US.dic); a language without one predicts nothing.</summary>
        public TextPredictionGenerator(string languageTag)
        {
            var name = languageTag.Replace('-', '_');
            lock (Dictionaries)
            {
                if (!Dictionaries.TryGetValue(name, out words))
                {
                    var dic = Path.Combine("/usr/share/hunspell", name + ".dic");
                    words = Dictionaries[name] = File.Exists(dic) ? WordList.CreateFromFiles(dic, Path.ChangeExtension(dic, ".aff")) : null;
                }
            }
        }

        public bool LanguageAvailableButNotInstalled => words == null;

        public Windows.UI.Text.Core.CoreTextInputScope InputScope { get; set; }

        public IAsyncOperation<IReadOnlyList<string>> GetCandidatesAsync(string input, uint maxCandidates, TextPredictionOptions predictionOptions, IEnumerable<string> previousStrings) =>
            Task.Run(() => (IReadOnlyList<string>)(words == null || string.IsNullOrEmpty(input) ? new List<string>()
                : predictionOptions == TextPredictionOptions.Corrections ? words.Suggest(input).Take((int)maxCandidates).ToList()
                : Complete(input).Take((int)maxCandidates).ToList())).AsAsyncOperation();

        /// <summary>A dictionary has no word-sequence data: no next word is predicted.</summary>
        public IAsyncOperation<IReadOnlyList<string>> GetNextWordCandidatesAsync(uint maxCandidates, IEnumerable<string> previousStrings) =>
            Task.FromResult((IReadOnlyList<string>)new List<string>()).AsAsyncOperation();

        // Dictionary words that start with the typed prefix, in its capitalisation, shortest first.
        IEnumerable<string> Complete(string input) =>
            words.RootWords.Where(w => w.Length > input.Length && w.StartsWith(input, StringComparison.OrdinalIgnoreCase))
                .OrderBy(w => w.Length).ThenBy(w => w, StringComparer.Ordinal)
                .Select(w => input + w.Substring(input.Length)).Distinct();
    }
}
