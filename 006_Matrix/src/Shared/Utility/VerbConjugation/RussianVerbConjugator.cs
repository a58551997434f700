/*
 * Conjugates Russian verbs by looking up ready-made forms in a tab-separated verb table embedded
 * in the assembly, and maps conjugated forms back to their infinitives. The constructor loads
 * every row into two case-insensitive dictionaries, one keyed by the bare infinitive and one by
 * the accented spelling. Each public method resolves input through FindVerb and then picks a
 * stored column by mood, tense, persona and gender. Compound forms are built by joining strings:
 * the future imperfective puts an auxiliary before the infinitive, and the conditional puts " бы"
 * after the past form. Results from ConjugateVerb pass through RemoveAccents, so callers get
 * unstressed text without anything after a comma.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Matrix.Shared.Enums;
using Newtonsoft.Json;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace Matrix.Shared.Utility.VerbConjugation
{
    /// <summary>
    /// Russian verb conjugator using the embedded tab-separated verb table
    /// </summary>
    public class RussianVerbConjugator : VerbConjugatorBase
    {
        /// <summary>
        /// One row of the verb table. Every property stays null when its column is missing from the
        /// file, so callers must handle null forms.
        /// </summary>
        private class VerbEntry
        {
            public string? Bare { get; set; }
            public string? Accented { get; set; }
            public string? TranslationsEn { get; set; }
            public string? TranslationsDe { get; set; }
            public string? Aspect { get; set; }
            public string? Partner { get; set; }
            public string? ImperativeSg { get; set; }
            public string? ImperativePl { get; set; }
            public string? PastM { get; set; }
            public string? PastF { get; set; }
            public string? PastN { get; set; }
            public string? PastPl { get; set; }
            public string? PresfutSg1 { get; set; }
            public string? PresfutSg2 { get; set; }
            public string? PresfutSg3 { get; set; }
            public string? PresfutPl1 { get; set; }
            public string? PresfutPl2 { get; set; }
            public string? PresfutPl3 { get; set; }
        }

        /// <summary>
        /// Binds each VerbEntry property to a header name in the table, so columns are matched by
        /// name and not by position.
        /// </summary>
        private sealed class VerbEntryMap : ClassMap<VerbEntry>
        {
            public VerbEntryMap()
            {
                Map(m => m.Bare).Name("bare");
                Map(m => m.Accented).Name("accented");
                Map(m => m.TranslationsEn).Name("translations_en");
                Map(m => m.TranslationsDe).Name("translations_de");
                Map(m => m.Aspect).Name("aspect");
                Map(m => m.Partner).Name("partner");
                Map(m => m.ImperativeSg).Name("imperative_sg");
                Map(m => m.ImperativePl).Name("imperative_pl");
                Map(m => m.PastM).Name("past_m");
                Map(m => m.PastF).Name("past_f");
                Map(m => m.PastN).Name("past_n");
                Map(m => m.PastPl).Name("past_pl");
                Map(m => m.PresfutSg1).Name("presfut_sg1");
                Map(m => m.PresfutSg2).Name("presfut_sg2");
                Map(m => m.PresfutSg3).Name("presfut_sg3");
                Map(m => m.PresfutPl1).Name("presfut_pl1");
                Map(m => m.PresfutPl2).Name("presfut_pl2");
                Map(m => m.PresfutPl3).Name("presfut_pl3");
            }
        }

        /// <summary>
        /// Keyed by the bare infinitive with OrdinalIgnoreCase. When two rows share a key, the
        /// later row replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, VerbEntry> _verbDictionary;
        /// <summary>
        /// Keyed by the accented infinitive. It lets FindVerb accept input typed with stress marks.
        /// </summary>
        private readonly Dictionary<string, VerbEntry> _accentedVerbDictionary;

        /// <summary>
        /// Both dictionaries must exist before LoadVerbData runs, because it fills them. A load
        /// failure surfaces here as an InvalidOperationException, so no instance is ever built
        /// without its data.
        /// </summary>
        public RussianVerbConjugator()
        {
            _verbDictionary = new Dictionary<string, VerbEntry>(StringComparer.OrdinalIgnoreCase);
            _accentedVerbDictionary = new Dictionary<string, VerbEntry>(StringComparer.OrdinalIgnoreCase);
            LoadVerbData();
        }

        protected override HashSet<string> ValidMoods { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "изъявительное", "повелительное", "условное", "инфинитив"
        };

        protected override HashSet<string> ValidTenses { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "настоящее", "прошедшее", "будущее"
        };

        /// <summary>
        /// The six supported mood and tense pairs. The imperative is listed only with present, the
        /// conditional only with past, and the infinitive only with present.
        /// </summary>
        protected override HashSet<MoodAndTense> ValidMoodsAndTenses { get; } = new HashSet<MoodAndTense>()
        {
            new MoodAndTense("изъявительное", "настоящее"),
            new MoodAndTense("изъявительное", "прошедшее"),
            new MoodAndTense("изъявительное", "будущее"),
            new MoodAndTense("повелительное", "настоящее"),
            new MoodAndTense("условное", "прошедшее"),
            new MoodAndTense("инфинитив", "настоящее")
        };

        /// <summary>
        /// Reads the whole embedded table first and indexes it only after reading finishes. Every
        /// exception, including a missing resource, is wrapped in an InvalidOperationException that
        /// names the Russian data.
        /// </summary>
        private void LoadVerbData()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "Matrix.Resources.TextGeneration.RussianGrammarResources.verbs.csv";
                
                using var stream = assembly.GetManifestResourceStream(resourceName);
                // GetManifestResourceStream returns null for an unknown name, so this turns a
                // wrong resource path into an exception and not into an empty conjugator.
                if (stream == null) throw new FileNotFoundException($"Embedded resource {resourceName} not found.");
                
                using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
                // The tab delimiter is fixed and delimiter detection is off. Setting the header,
                // missing-field and bad-data callbacks to null stops those conditions from
                // throwing, and trimming strips whitespace around each field.
                using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = "\t", HeaderValidated = null, MissingFieldFound = null, BadDataFound = null, TrimOptions = TrimOptions.Trim, IgnoreBlankLines = true, HasHeaderRecord = true, Quote = '"', Escape = '"', DetectDelimiter = false });
                
                csv.Context.RegisterClassMap<VerbEntryMap>();
                
                var verbEntries = new List<VerbEntry>();
                // Each Read advances one data row after the header. A row that fails to map is
                // skipped by the empty catch, so one bad line does not abort the load.
                while (csv.Read())
                {
                    try
                    {
                        var entry = csv.GetRecord<VerbEntry>();
                        if (entry != null)
                        {
                            verbEntries.Add(entry);
                        }
                    }
                    catch
                    {
                        // Skip records that can't be mapped
                    }
                }
                
                // A row with a blank bare form is still reachable through its accented form, and
                // the reverse also holds.
                foreach (var entry in verbEntries)
                {
                    if (!string.IsNullOrWhiteSpace(entry.Bare))
                    {
                        _verbDictionary[entry.Bare] = entry;
                    }
                    if (!string.IsNullOrWhiteSpace(entry.Accented))
                    {
                        _accentedVerbDictionary[entry.Accented] = entry;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to load Russian verb data", ex);
            }
        }

        /// <summary>
        /// Returns a new set, so callers can change their copy without touching the class's fixed
        /// ValidMoodsAndTenses.
        /// </summary>
        public override HashSet<MoodAndTense> GetValidMoodsAndTenses()
        {
            return new HashSet<MoodAndTense>(ValidMoodsAndTenses);
        }

        public override MoodAndTense GetDefaultMoodAndTense()
        {
            return new MoodAndTense("изъявительное", "настоящее");
        }

        /// <summary>
        /// Splits the pair and forwards it to the string overload, which holds all the logic.
        /// </summary>
        public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender)
        {
            return ConjugateVerb(infinitiveVerb, moodAndTense.Mood, moodAndTense.Tense, persona, gender);
        }

        /// <summary>
        /// Returns ToDisplayWhenNotConjugatable for blank input, an unknown verb or an unknown
        /// mood. Every other branch runs its result through RemoveAccents.
        /// </summary>
        public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender)
        {
            if (string.IsNullOrWhiteSpace(infinitiveVerb))
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;

            var verb = FindVerb(infinitiveVerb.Trim());
            if (verb == null)
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;

            // ToLower uses the current culture, and the switches below compare exact lowercase
            // literals. Because of that, input such as "Изъявительное" still matches, and a null
            // mood or tense falls to the default branch.
            mood = mood?.ToLower() ?? "";
            tense = tense?.ToLower() ?? "";

            switch (mood)
            {
                case "изъявительное": // indicative
                    return RemoveAccents(ConjugateIndicative(verb, tense, persona, gender));
                case "повелительное": // imperative
                    return RemoveAccents(ConjugateImperative(verb, persona));
                case "условное": // conditional
                    return RemoveAccents(ConjugateConditional(verb, persona, gender));
                case "инфинитив": // infinitive
                    // The infinitive mood ignores tense and persona. It prefers the accented
                    // spelling, then strips it.
                    return RemoveAccents(string.IsNullOrEmpty(verb.Accented) ? verb.Bare : verb.Accented);
                default:
                    return VerbConjugatorBase.ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// Tries the input as an infinitive first. Otherwise it scans every entry in dictionary
        /// order and returns the first whose forms include the input. A form shared by two verbs
        /// resolves to whichever entry is enumerated first.
        /// </summary>
        public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
        {
            if (string.IsNullOrWhiteSpace(conjugatedVerb))
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;

            conjugatedVerb = conjugatedVerb.Trim();

            // First check if it's already an infinitive
            var verb = FindVerb(conjugatedVerb);
            if (verb != null)
            {
                // Returns the stored accented or bare spelling without calling RemoveAccents, so
                // stress marks from the table can appear in the result.
                return string.IsNullOrEmpty(verb.Accented) ? verb.Bare : verb.Accented;
            }

            // Check if it's a conjugated form of any verb
            foreach (var kvp in _verbDictionary)
            {
                if (IsFormOfVerb(conjugatedVerb, kvp.Value))
                {
                    return string.IsNullOrEmpty(kvp.Value.Accented) ? kvp.Value.Bare : kvp.Value.Accented;
                }
            }

            // If nothing matches, the trimmed input comes back, not ToDisplayWhenNotConjugatable.
            return conjugatedVerb; // Return as-is if no match found
        }

        /// <summary>
        /// Splits on spaces and the punctuation . , ! ? and looks only at the last token. For "Я
        /// хочу читать." the candidate is "читать".
        /// </summary>
        public override string ExtractVerbAtEndOfPhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;

            var words = phrase.Split(new char[] { ' ', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;

            // Check if the last word is a verb or conjugated verb
            var lastWord = words[words.Length - 1];
            
            // First check if it's an infinitive
            if (FindVerb(lastWord) != null)
            {
                // The word is returned as it appears in the phrase, not normalized to the table's
                // spelling.
                return lastWord;
            }

            // Check if it's a conjugated form
            foreach (var verb in _verbDictionary.Values)
            {
                if (IsFormOfVerb(lastWord, verb))
                {
                    return lastWord;
                }
            }

            // If no verb found at the end, try to find auxiliary + verb combination
            if (words.Length >= 2)
            {
                // The word before the last one is checked against the fixed auxiliary list.
                var lastTwo = words[words.Length - 2];
                if (FindVerb(lastWord) != null && IsAuxiliaryVerb(lastTwo))
                {
                    return lastTwo + " " + lastWord;
                }
            }

            return VerbConjugatorBase.ToDisplayWhenNotConjugatable;
        }

        /// <summary>
        /// Tries three lookups in order: the input against bare keys, then against accented keys,
        /// then the input with stress marks and any comma suffix removed, against bare keys again.
        /// </summary>
        private VerbEntry? FindVerb(string verb)
        {
            // First try exact match (without accents)
            if (_verbDictionary.TryGetValue(verb, out var entry))
                return entry;

            // Then try with accents
            if (_accentedVerbDictionary.TryGetValue(verb, out entry))
                return entry;

            // Try removing accents from input for bare form match
            var cleanVerb = RemoveAccents(verb);
            if (_verbDictionary.TryGetValue(cleanVerb, out entry))
                return entry;

            return null;
        }

        /// <summary>
        /// The tense must already be lowercase; ConjugateVerb and ConjugateConditional both supply
        /// it that way. Any tense outside present, future and past gives
        /// ToDisplayWhenNotConjugatable.
        /// </summary>
        private string ConjugateIndicative(VerbEntry verb, string tense, Persona? persona, GrammarGender gender)
        {
            switch (tense)
            {
                case "настоящее": // present
                    // Only imperfective verbs have real present tense
                    if (verb.Aspect == "perfective")
                    {
                        // Only an aspect equal to "perfective" is refused here. A null or other
                        // aspect value falls through to the present columns.
                        return VerbConjugatorBase.ToDisplayWhenNotConjugatable;
                    }
                    else if (!persona.HasValue)
                    {
                        // With no persona the present defaults to the first person singular
                        // column.
                        return verb.PresfutSg1;
                    }
                    else
                    {
                        switch (persona.Value)
                        {
                            case Persona.FirstSingular:
                                return verb.PresfutSg1;
                            case Persona.SecondSingular:
                                return verb.PresfutSg2;
                            case Persona.ThirdSingular:
                                return verb.PresfutSg3;
                            case Persona.FirstPlural:
                                return verb.PresfutPl1;
                            case Persona.SecondPlural:
                                return verb.PresfutPl2;
                            case Persona.ThirdPlural:
                                return verb.PresfutPl3;
                            // Any Persona value other than the six listed also falls back to the
                            // first person singular.
                            default:
                                return verb.PresfutSg1;
                        }
                    }
                    
                case "будущее": // future
                    // Only the exact value "imperfective" takes the compound branch. A null or any
                    // other aspect is treated as perfective below.
                    if (verb.Aspect == "imperfective")
                    {
                        // For "быть" the auxiliary alone is the future form. For ThirdSingular it
                        // yields "будет" and not "будет быть".
                        if (verb.Bare == "быть") // special case for "to be"
                        {
                            return GetFutureAuxiliary(persona);
                        }
                        else
                        {
                            // Future imperfective: auxiliary "буду" + infinitive
                            return GetFutureAuxiliary(persona) + " " + (string.IsNullOrEmpty(verb.Accented) ? verb.Bare : verb.Accented);
                        }
                    }
                    else // perfective
                    {
                        // Perfective future uses same endings as present in imperfective
                        if (!persona.HasValue)
                        {
                            // A perfective future reuses the presfut columns, the same ones the
                            // imperfective present reads.
                            return verb.PresfutSg1;
                        }
                        else
                        {
                            switch (persona.Value)
                            {
                                case Persona.FirstSingular:
                                    return verb.PresfutSg1;
                                case Persona.SecondSingular:
                                    return verb.PresfutSg2;
                                case Persona.ThirdSingular:
                                    return verb.PresfutSg3;
                                case Persona.FirstPlural:
                                    return verb.PresfutPl1;
                                case Persona.SecondPlural:
                                    return verb.PresfutPl2;
                                case Persona.ThirdPlural:
                                    return verb.PresfutPl3;
                                default:
                                    return verb.PresfutSg1;
                            }
                        }
                    }
                    
                case "прошедшее": // past
                    if (!persona.HasValue)
                    {
                        // With no persona the past uses the masculine singular column, and gender
                        // is ignored.
                        return verb.PastM;
                    }
                    
                    // All plural personas take PastPl, whatever the gender argument is.
                    if (IsPlural(persona.Value))
                    {
                        return verb.PastPl;
                    }
                    else
                    {
                        // MaleGender and any gender value not listed here give the masculine form.
                        switch (gender)
                        {
                            case GrammarGender.FemaleGender:
                                return verb.PastF;
                            case GrammarGender.NeuterGender:
                                return verb.PastN;
                            default:
                                return verb.PastM;
                        }
                    }
                    
                default:
                    return VerbConjugatorBase.ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// Only the second person has its own column. A missing persona and every other persona get
        /// the singular form.
        /// </summary>
        private string ConjugateImperative(VerbEntry verb, Persona? persona)
        {
            if (!persona.HasValue || persona.Value == Persona.SecondSingular)
            {
                return verb.ImperativeSg;
            }
            else if (persona.Value == Persona.SecondPlural)
            {
                return verb.ImperativePl;
            }
            
            return verb.ImperativeSg; // Default to singular
        }

        /// <summary>
        /// Builds on the indicative past, so persona and gender pick the same column as in the past
        /// tense. For example, ThirdPlural with a PastPl of "читали" gives "читали бы".
        /// </summary>
        private string ConjugateConditional(VerbEntry verb, Persona? persona, GrammarGender gender)
        {
            // Conditional uses past tense + "бы"
            var pastForm = ConjugateIndicative(verb, "прошедшее", persona, gender);
            // When the past form is ToDisplayWhenNotConjugatable, " бы" is not added to it.
            if (pastForm == VerbConjugatorBase.ToDisplayWhenNotConjugatable)
            {
                return VerbConjugatorBase.ToDisplayWhenNotConjugatable;
            }
            return pastForm + " бы";
        }

        /// <summary>
        /// Compares the word with all fourteen stored forms using OrdinalIgnoreCase, skipping empty
        /// ones. Stress marks are not removed first, so an input that has them matches only a
        /// stored form spelled the same way.
        /// </summary>
        private bool IsFormOfVerb(string word, VerbEntry verb)
        {
            if (string.IsNullOrEmpty(word) || verb == null)
                return false;

            return new[] { 
                verb.Bare, verb.Accented, 
                verb.ImperativeSg, verb.ImperativePl,
                verb.PastM, verb.PastF, verb.PastN, verb.PastPl,
                verb.PresfutSg1, verb.PresfutSg2, verb.PresfutSg3, 
                verb.PresfutPl1, verb.PresfutPl2, verb.PresfutPl3
            }.Any(form => !string.IsNullOrEmpty(form) && form.Equals(word, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsPlural(Persona persona)
        {
            return persona == Persona.FirstPlural || persona == Persona.SecondPlural || persona == Persona.ThirdPlural;
        }

        /// <summary>
        /// Lowercases with the current culture and then compares ordinally against the future forms
        /// of "быть" and the particle "бы".
        /// </summary>
        private bool IsAuxiliaryVerb(string word)
        {
            var auxiliaries = new[] { "буду", "будешь", "будет", "будем", "будете", "будут", "бы" };
            return auxiliaries.Contains(word.ToLower());
        }

        /// <summary>
        /// Gives the future form of "быть" for the persona. A missing or unlisted persona falls
        /// back to the first person singular "буду".
        /// </summary>
        private string GetFutureAuxiliary(Persona? persona)
        {
            if (!persona.HasValue)
                return "буду";
                
            switch (persona.Value)
            {
                case Persona.FirstSingular:
                    return "буду";
                case Persona.SecondSingular:
                    return "будешь";
                case Persona.ThirdSingular:
                    return "будет";
                case Persona.FirstPlural:
                    return "будем";
                case Persona.SecondPlural:
                    return "будете";
                case Persona.ThirdPlural:
                    return "будут";
                default:
                    return "буду";
            }
        }

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it cuts the text at the first comma and
        /// deletes each listed stress-mark character.
        /// </summary>
        private string RemoveAccents(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
                
            // Remove everything from comma onwards (reflexive comma form)
            var commaIndex = text.IndexOf(',');
            // For a stored value such as "X, Y" only "X" is kept, so a trailing variant after the
            // comma never reaches the caller.
            if (commaIndex >= 0)
            {
                text = text.Substring(0, commaIndex);
            }
            
            // Remove stress marks
            return text.Replace("'", "").Replace("'", "").Replace("́", "");
        }

        /// <summary>
        /// Nothing is released here, because the stream and readers used while loading are disposed
        /// by their using declarations in LoadVerbData.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
