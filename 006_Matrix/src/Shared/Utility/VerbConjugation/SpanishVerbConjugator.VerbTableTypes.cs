/*
 * Defines the shapes behind the Spanish conjugator's verb table. SpanishVerbCsvRow is one
 * CsvHelper record, bound to snake_case headers by SpanishVerbCsvRowMap. Each row holds an
 * infinitive, one mood and tense, six person forms, and the gerund and past participle, each with
 * English glosses. SpanishVerbEntry groups one verb's data and stores its person forms per
 * MoodAndTense in a dictionary.
 */
using System.Collections.Generic;
using CsvHelper;
using CsvHelper.Configuration;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.VerbConjugation
{
    public partial class SpanishVerbConjugator : VerbConjugatorBase
    {
        /// <summary>
        /// Holds nothing to release, so disposal through VerbConjugator or the base Dispose has no
        /// effect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        private class SpanishVerbCsvRow
        {
            public string Infinitive { get; set; }
            public string InfinitiveEnglish { get; set; }
            public string Mood { get; set; }
            public string MoodEnglish { get; set; }
            public string Tense { get; set; }
            public string TenseEnglish { get; set; }
            public string VerbEnglish { get; set; }
            public string Form1s { get; set; }
            public string Form2s { get; set; }
            public string Form3s { get; set; }
            public string Form1p { get; set; }
            public string Form2p { get; set; }
            public string Form3p { get; set; }
            public string Gerund { get; set; }
            public string GerundEnglish { get; set; }
            public string PastParticiple { get; set; }

            public string PastParticipleEnglish { get; set; }
        }

        private class SpanishVerbEntry
        {
            public string Infinitive { get; set; }
            public string InfinitiveEnglish { get; set; }
            /// <summary>
            /// MoodAndTense keys compare ignoring case, so keys that differ only in case address
            /// the same entry. A key with a null mood or tense cannot be hashed.
            /// </summary>
            public Dictionary<MoodAndTense, PersonConjugations> Conjugations { get; set; }
            public string Gerund { get; set; }
            public string GerundEnglish { get; set; }
            public string PastParticiple { get; set; }
            public string PastParticipleEnglish { get; set; }

            public SpanishVerbEntry()
            {
                // Created empty here, so a new entry can take forms without a null check.
                Conjugations = new Dictionary<MoodAndTense, PersonConjugations>();
            }
        }

        /// <summary>
        /// One string for each column from form_1s through form_3p, all for a single mood and
        /// tense.
        /// </summary>
        private class PersonConjugations
        {
            public string Form1s { get; set; }
            public string Form2s { get; set; }
            public string Form3s { get; set; }
            public string Form1p { get; set; }
            public string Form2p { get; set; }
            public string Form3p { get; set; }
        }

        private sealed class SpanishVerbCsvRowMap : ClassMap<SpanishVerbCsvRow>
        {
            public SpanishVerbCsvRowMap()
            {
                // Each property binds only to the column with exactly this header name, so the
                // file must carry these headers for the properties to be filled.
                Map(m => m.Infinitive).Name("infinitive");
                Map(m => m.InfinitiveEnglish).Name("infinitive_english");
                Map(m => m.Mood).Name("mood");
                Map(m => m.MoodEnglish).Name("mood_english");
                Map(m => m.Tense).Name("tense");
                Map(m => m.TenseEnglish).Name("tense_english");
                Map(m => m.VerbEnglish).Name("verb_english");
                Map(m => m.Form1s).Name("form_1s");
                Map(m => m.Form2s).Name("form_2s");
                Map(m => m.Form3s).Name("form_3s");
                Map(m => m.Form1p).Name("form_1p");
                Map(m => m.Form2p).Name("form_2p");
                Map(m => m.Form3p).Name("form_3p");
                Map(m => m.Gerund).Name("gerund");
                Map(m => m.GerundEnglish).Name("gerund_english");
                Map(m => m.PastParticiple).Name("pastparticiple");
                Map(m => m.PastParticipleEnglish).Name("pastparticiple_english");
            }
        }
    }
}
