/*
 * Conjugates Italian verbs for four mood-and-tense pairs and finds the infinitive back from a
 * conjugated word. ConjugateVerb looks up essere and avere in a written-out table. Otherwise it
 * splits the infinitive into a stem and a three-letter ending, appends the persona's suffix and
 * fixes the spelling for -i and -c/-g stems. GetInfinitiveFromConjugatedVerb works in reverse: it
 * guesses a stem from each suffix and accepts the guess only if ConjugateVerb reproduces the word,
 * so both directions share the same tables and rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.VerbConjugation
{
    /// <summary>
    /// Italian conjugation by the regular -are, -ere and -ire patterns, with essere and avere
    /// written out.
    /// </summary>
    public class ItalianConjugator : VerbConjugatorBase
    {
        // Endings per persona (io, tu, lui/lei, noi, voi, loro) for each infinitive ending.
        private static readonly Dictionary<MoodAndTense, Dictionary<string, string[]>> Endings = new Dictionary<MoodAndTense, Dictionary<string, string[]>>
        {
            [new MoodAndTense("indicativo", "presente")] = new Dictionary<string, string[]>
            {
                ["are"] = new[] { "o", "i", "a", "iamo", "ate", "ano" },
                ["ere"] = new[] { "o", "i", "e", "iamo", "ete", "ono" },
                ["ire"] = new[] { "o", "i", "e", "iamo", "ite", "ono" },
            },
            [new MoodAndTense("indicativo", "imperfetto")] = new Dictionary<string, string[]>
            {
                ["are"] = new[] { "avo", "avi", "ava", "avamo", "avate", "avano" },
                ["ere"] = new[] { "evo", "evi", "eva", "evamo", "evate", "evano" },
                ["ire"] = new[] { "ivo", "ivi", "iva", "ivamo", "ivate", "ivano" },
            },
            [new MoodAndTense("indicativo", "futuro semplice")] = new Dictionary<string, string[]>
            {
                ["are"] = new[] { "erò", "erai", "erà", "eremo", "erete", "eranno" },
                ["ere"] = new[] { "erò", "erai", "erà", "eremo", "erete", "eranno" },
                ["ire"] = new[] { "irò", "irai", "irà", "iremo", "irete", "iranno" },
            },
            [new MoodAndTense("condizionale", "presente")] = new Dictionary<string, string[]>
            {
                ["are"] = new[] { "erei", "eresti", "erebbe", "eremmo", "ereste", "erebbero" },
                ["ere"] = new[] { "erei", "eresti", "erebbe", "eremmo", "ereste", "erebbero" },
                ["ire"] = new[] { "irei", "iresti", "irebbe", "iremmo", "ireste", "irebbero" },
            },
        };

        /// <summary>
        /// Full forms for essere and avere; each verb must list every mood-and-tense key of
        /// Endings, since ConjugateVerb indexes these forms directly once the pair has passed the
        /// Endings check.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<MoodAndTense, string[]>> Irregular = new Dictionary<string, Dictionary<MoodAndTense, string[]>>
        {
            ["essere"] = new Dictionary<MoodAndTense, string[]>
            {
                [new MoodAndTense("indicativo", "presente")] = new[] { "sono", "sei", "è", "siamo", "siete", "sono" },
                [new MoodAndTense("indicativo", "imperfetto")] = new[] { "ero", "eri", "era", "eravamo", "eravate", "erano" },
                [new MoodAndTense("indicativo", "futuro semplice")] = new[] { "sarò", "sarai", "sarà", "saremo", "sarete", "saranno" },
                [new MoodAndTense("condizionale", "presente")] = new[] { "sarei", "saresti", "sarebbe", "saremmo", "sareste", "sarebbero" },
            },
            ["avere"] = new Dictionary<MoodAndTense, string[]>
            {
                [new MoodAndTense("indicativo", "presente")] = new[] { "ho", "hai", "ha", "abbiamo", "avete", "hanno" },
                [new MoodAndTense("indicativo", "imperfetto")] = new[] { "avevo", "avevi", "aveva", "avevamo", "avevate", "avevano" },
                [new MoodAndTense("indicativo", "futuro semplice")] = new[] { "avrò", "avrai", "avrà", "avremo", "avrete", "avranno" },
                [new MoodAndTense("condizionale", "presente")] = new[] { "avrei", "avresti", "avrebbe", "avremmo", "avreste", "avrebbero" },
            },
        };

        /// <summary>
        /// The supported pairs are exactly the keys of Endings; adding a pair there makes it valid
        /// everywhere.
        /// </summary>
        private static readonly HashSet<MoodAndTense> validMoodsAndTenses = new HashSet<MoodAndTense>(Endings.Keys);

        /// <summary>
        /// Built anew on each read from the pairs, so a mood shared by several tenses, such as
        /// indicativo, appears once.
        /// </summary>
        protected override HashSet<string> ValidMoods => new HashSet<string>(validMoodsAndTenses.Select(m => m.Mood));

        protected override HashSet<string> ValidTenses => new HashSet<string>(validMoodsAndTenses.Select(m => m.Tense));

        protected override HashSet<MoodAndTense> ValidMoodsAndTenses => validMoodsAndTenses;

        public override HashSet<MoodAndTense> GetValidMoodsAndTenses() => ValidMoodsAndTenses;

        public override MoodAndTense GetDefaultMoodAndTense() => new MoodAndTense("indicativo", "presente");

        public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender) =>
            ConjugateVerb(infinitiveVerb, new MoodAndTense(mood, tense), persona, gender);

        /// <summary>
        /// Without a persona the infinitive is returned; a verb with no Italian infinitive ending
        /// cannot be conjugated.
        /// </summary>
        public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender)
        {
            var verb = infinitiveVerb?.Trim().ToLower();
            // Four letters is the least that leaves a stem before a three-letter ending; an
            // unsupported mood-and-tense fails here even when no persona is given.
            if (string.IsNullOrEmpty(verb) || verb.Length < 4 || !Endings.TryGetValue(moodAndTense, out var endings))
                return ToDisplayWhenNotConjugatable;
            if (persona == null)
                return verb;
            // The persona's numeric value indexes the six forms, so it must run from 0 to 5 in the
            // order io, tu, lui/lei, noi, voi, loro.
            int index = (int)persona.Value;
            if (Irregular.TryGetValue(verb, out var forms))
                return forms[moodAndTense][index];
            // The last three letters pick the suffix row; "porre" ends in rre and is rejected
            // below.
            var ending = verb.Substring(verb.Length - 3);
            if (!endings.TryGetValue(ending, out var personEndings))
                return ToDisplayWhenNotConjugatable;
            var stem = verb.Substring(0, verb.Length - 3);
            // Example: mangiare, tu, presente gives stem mangi and suffix i, which is trimmed to
            // empty, so mangi; cercare, io, futuro semplice gives cerc + erò, and the h rule below
            // turns it into cercherò.
            var suffix = personEndings[index];
            // Stems in -i (mangiare) do not double the i of -i and -iamo.
            if (stem.EndsWith("i") && suffix.StartsWith("i"))
                suffix = suffix.Substring(1);
            // Stems in -c and -g keep their hard sound before e and i (cercare: cerchi, cercherò).
            if (ending == "are" && (stem.EndsWith("c") || stem.EndsWith("g")) && (suffix.StartsWith("e") || suffix.StartsWith("i")))
                stem += "h";
            return stem + suffix;
        }

        /// <summary>
        /// Finds the infinitive whose conjugation gives the word, trying -are, then -ere, then -ire.
        /// </summary>
        public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
        {
            var word = conjugatedVerb?.Trim().ToLower();
            if (string.IsNullOrEmpty(word))
                return ToDisplayWhenNotConjugatable;
            // Irregular verbs are checked first, since forms such as sono or ho would not reverse
            // through the regular suffixes.
            foreach (var irregular in Irregular)
                if (irregular.Key == word || irregular.Value.Values.Any(forms => forms.Contains(word)))
                    return irregular.Key;
            foreach (var ending in new[] { "are", "ere", "ire" })
            {
                // A word that already ends in the ending being tried is taken as an infinitive and
                // returned unchanged.
                if (word.EndsWith(ending))
                    return word;
                // The longest endings first, so cercheremo is read as cerch + eremo, not cercherem + o.
                foreach (var (moodAndTense, suffix) in Endings.SelectMany(e => e.Value[ending].Select(suffix => (e.Key, suffix))).OrderByDescending(e => e.suffix.Length))
                {
                    // At least two letters must stay as the stem, so a short word is not read as a
                    // bare suffix.
                    if (!word.EndsWith(suffix) || word.Length - suffix.Length < 2)
                        continue;
                    var stem = word.Substring(0, word.Length - suffix.Length);
                    // cerchi comes from cercare: the h added before e and i is not in the stem.
                    foreach (var candidate in stem.EndsWith("ch") || stem.EndsWith("gh") ? new[] { stem.Substring(0, stem.Length - 1), stem } : new[] { stem })
                        foreach (Persona persona in Enum.GetValues(typeof(Persona)))
                            if (ConjugateVerb(candidate + ending, moodAndTense, persona) == word)
                                return candidate + ending;
                }
            }
            // No ending, suffix or persona reproduced the word.
            return ToDisplayWhenNotConjugatable;
        }

        public override string ExtractVerbAtEndOfPhrase(string phrase)
        {
            var words = phrase?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words == null || words.Length == 0)
                return ToDisplayWhenNotConjugatable;
            // Trailing punctuation is stripped, so "mangio." is tested as mangio.
            var last = words[words.Length - 1].TrimEnd('.', ',', '!', '?', ';', ':');
            // Returns the last word as written, not its infinitive; the infinitive lookup only
            // checks that the word is a verb.
            return GetInfinitiveFromConjugatedVerb(last) == ToDisplayWhenNotConjugatable ? ToDisplayWhenNotConjugatable : last;
        }

        /// <summary>
        /// Only static tables are held, so there is nothing to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
