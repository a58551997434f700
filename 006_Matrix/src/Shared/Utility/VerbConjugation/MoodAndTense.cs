/*
 * Value type pairing a mood with a tense, used as a case-insensitive key in hash sets and
 * dictionaries. Equals and GetHashCode both ignore case, so equal pairs hash alike. ToString
 * writes the Mood_Tense form that FromString reads back. FromString tries translating the text
 * when it does not split cleanly.
 */
using System;
using Matrix.Helpers;
using Xamarin.Forms;

namespace Matrix.Shared.Utility.VerbConjugation
{
    public struct MoodAndTense : IEquatable<MoodAndTense>
    {
        public string Mood { get; set; }
        public string Tense { get; set; }

        public MoodAndTense(string mood, string tense)
        {
            Mood = mood;
            Tense = tense;
        }

        public bool Equals(MoodAndTense other)
        {
            // Example: 'Indicativo'/'PRESENTE' equals 'indicativo'/'presente'.
            return string.Equals(Mood, other.Mood, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Tense, other.Tense, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj)
        {
            return obj is MoodAndTense other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Case-insensitive hashing keeps this consistent with Equals. A null Mood or
                // Tense, as in default(MoodAndTense), makes the comparer throw
                // ArgumentNullException.
                return (StringComparer.OrdinalIgnoreCase.GetHashCode(Mood) * 397) ^
                       StringComparer.OrdinalIgnoreCase.GetHashCode(Tense);
            }
        }

        public override string ToString()
        {
            return $"{Mood}_{Tense}";
        }

        public static MoodAndTense FromString(string moodAndTenseString)
        {
            if (string.IsNullOrWhiteSpace(moodAndTenseString))
                throw new ArgumentException("Value cannot be null or empty.", nameof(moodAndTenseString));

            // Replace double spaces with underscores to handle official format
            var normalizedInput = moodAndTenseString.Replace("  ", "_");

            // Try parsing as Mood_Tense
            var parts = TryParseString(normalizedInput);
            // After that replacement, 'Indicativo  Presente' parses as ('Indicativo', 'Presente').
            // A single space is left alone, so 'Indicativo Presente' fails here and goes on to
            // translation.
            if (parts != null)
                return new MoodAndTense(parts[0], parts[1]);

            // Try translating the normalized input and parsing again
            var translatedInput = TryTranslateString(normalizedInput);
            if (translatedInput != null)
            {
                parts = TryParseString(translatedInput);
                if (parts != null)
                    return new MoodAndTense(parts[0], parts[1]);
            }

            throw new FormatException($"String must be in the format 'Mood_Tense', but was '{moodAndTenseString}'.");
        }

        private static string[]? TryParseString(string input)
        {
            // Exactly one underscore is required: 'a_b_c' is rejected, while 'a_' is accepted with
            // an empty tense.
            var parts = input.Split('_');
            return parts.Length == 2 ? parts : null;
        }

        private static string? TryTranslateString(string input)
        {
            // Attempt to translate using the TranslateConverter
            try
            {
                // A missing converter gives null through the as-cast, and any exception from the
                // lookup or conversion is caught below. Either way FromString then ends in
                // FormatException.
                var translated = (Application.Current.Resources["TranslateConverter"] as TranslateConverter)
                    ?.Convert(input, null, null, null);
                return translated?.ToString();
            }
            catch
            {
                return null; // Fallback to null if translation fails
            }
        }
    }
}
