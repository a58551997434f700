/*
 * Holds a current word, which starts empty, and two lists of word-and-number pairs named for text
 * and rank order; nothing here sorts them.
 */
using System.Collections.Generic;

namespace Matrix.Shared.Utility
{
    public class WordsCollection
    {
        public string CurrentWord { get; set; } = string.Empty;

        public List<KeyValuePair<string, int>> MostUsedByText { get; set; }

        public List<KeyValuePair<string, int>> MostUsedByRank { get; set; }

        public WordsCollection()
        {
            // The properties are still null here, so both always get empty lists, though later
            // assignments can still set them to null.
            MostUsedByText = MostUsedByText ?? new List<KeyValuePair<string, int>>();
            MostUsedByRank = MostUsedByRank ?? new List<KeyValuePair<string, int>>();
        }
    }
}
