using CsvHelper;
using CsvHelper.Configuration;
using Matrix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Matrix.Shared.Utility.VerbConjugation
{
    /// <summary>
    /// Spanish verb conjugator
    /// </summary>
    public partial class SpanishVerbConjugator : VerbConjugatorBase
    {
        /// <summary>
        /// Dictionary of verbs and their conjugations
        /// </summary>
        private readonly Dictionary<string, SpanishVerbEntry> _verbDictionary;
        
        /// <summary>
        /// The conjugated form of the verb, "haber", used for the compound tenses in Spanish.
        /// </summary>
        private SpanishVerbEntry _haberVerb;
        
        /// <summary>
        /// Set of valid mood and tense combinations for Spanish verbs
        /// </summary>
        protected override HashSet<MoodAndTense> ValidMoodsAndTenses { get; }

        /// <summary>
        /// Collection of valid moods in Spanish
        /// </summary>
        /// <remarks>
        /// This includes the Spanish specific moods "imperativo afirmativo" for the affirmative imperative and
        /// "imperativo negativo" for the negative imperative to align better with English language moods.
        /// </remarks>
        protected override HashSet<string> ValidMoods { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "indicativo", "subjuntivo", "imperativo afirmativo", "imperativo negativo", "infinitivo", "gerundio", "participio" };
        
        /// <summary>
        /// Collection of valid tenses in Spanish
        /// </summary>
        protected override HashSet<string> ValidTenses { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "presente", "futuro", "imperfecto", "pretérito", "condicional",
            "presente perfecto", "futuro perfecto", "pluscuamperfecto", "pretérito anterior", "condicional perfecto" };

        /// <summary>
        /// Initializes a new instance of the <see cref="SpanishVerbConjugator"/> class.
        /// </summary>
        public SpanishVerbConjugator()
        {
            // The dictionary is case-insensitive, and keys are also lower-cased on insert and
            // lookup.
            _verbDictionary = new Dictionary<string, SpanishVerbEntry>(StringComparer.OrdinalIgnoreCase);
            ValidMoodsAndTenses = new HashSet<MoodAndTense>();
            // Loading runs in the constructor, so each new instance reads and parses the whole CSV
            // again.
            LoadVerbData();
        }
        
        /// <summary>
        /// Loads the verb data from a CSV file.
        /// </summary>
        private void LoadVerbData()
        {
            try
            {
                // Load CSV from embedded resource
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string resourceName = "Matrix.Resources.TextGeneration.spanish_verbs_extended.csv";
                
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        // GetManifestResourceStream returns null rather than throwing when the
                        // name does not match. The resource name must include the assembly's
                        // default namespace and folder path.
                        throw new FileNotFoundException($"Embedded resource {resourceName} not found.");
                    }
                    
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    using (var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",",
                        HeaderValidated = null,
                        MissingFieldFound = null,
                        BadDataFound = null,
                        TrimOptions = TrimOptions.Trim,
                        IgnoreBlankLines = true,
                        HasHeaderRecord = true,
                        Quote = '"',
                        Escape = '"',
                        DetectDelimiter = false
                    }))
                    {
                        // Register the CsvClassMap
                        csv.Context.RegisterClassMap<SpanishVerbCsvRowMap>();
                        // Read all records
                        var records = new List<SpanishVerbCsvRow>();
                        while (csv.Read())
                        {
                            try
                            {
                                // A row that fails to map is skipped silently, so a malformed line
                                // drops only that conjugation and does not stop the rest of the
                                // load.
                                var record = csv.GetRecord<SpanishVerbCsvRow>();
                                if (record != null)
                                {
                                    records.Add(record);
                                }
                            }
                            catch
                            {
                                // Skip malformed rows
                            }
                        }
                        
                        // Group by infinitive to create verb entries
                        GroupAndStoreVerbData(records);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing resource, is wrapped, so the constructor throws
                // InvalidOperationException and no partly loaded instance is handed out.
                throw new InvalidOperationException("Failed to load Spanish verb data", ex);
            }
        }
        
        /// <summary>
        /// Groups CSV records by infinitive and stores them in the verb dictionary
        /// </summary>
        private void GroupAndStoreVerbData(List<SpanishVerbCsvRow> records)
        {
            // Group records by infinitive (case-insensitive)
            var groupedRecords = records.GroupBy(r => r.Infinitive?.ToLower()).ToList();
            
            foreach (var group in groupedRecords)
            {
                // Rows with a null or blank infinitive all group under a null or empty key and are
                // dropped here.
                if (string.IsNullOrWhiteSpace(group.Key)) continue;
                
                // Infinitive-level fields such as the gerund and participle come only from the
                // first row of each group; later rows contribute only their per-person forms.
                var firstRecord = group.First();
                var verbEntry = new SpanishVerbEntry
                {
                    Infinitive = firstRecord.Infinitive,
                    InfinitiveEnglish = firstRecord.InfinitiveEnglish,
                    Gerund = firstRecord.Gerund,
                    GerundEnglish = firstRecord.GerundEnglish,
                    PastParticiple = firstRecord.PastParticiple,
                    PastParticipleEnglish = firstRecord.PastParticipleEnglish
                };
                
                // Process all conjugations for this verb
                foreach (var record in group)
                {
                    if (string.IsNullOrWhiteSpace(record.Mood) || string.IsNullOrWhiteSpace(record.Tense)) continue;
                    
                    // Mood and tense are lower-cased so these keys match the lower-cased values
                    // that ConjugateVerb builds.
                    var moodAndTense = new MoodAndTense(record.Mood.ToLower(), record.Tense.ToLower());
                    ValidMoodsAndTenses.Add(moodAndTense);
                    
                    var conjugations = new PersonConjugations
                    {
                        Form1s = record.Form1s,
                        Form2s = record.Form2s,
                        Form3s = record.Form3s,
                        Form1p = record.Form1p,
                        Form2p = record.Form2p,
                        Form3p = record.Form3p
                    };
                    
                    verbEntry.Conjugations[moodAndTense] = conjugations;
                }
                
                // A later group with the same lower-cased key replaces an earlier one. The
                // grouping already merges case variants, so each infinitive gets a single entry.
                _verbDictionary[group.Key] = verbEntry;
                
                // Store haber verb for building compound/perfect tenses
                if (group.Key == "haber")
                {
                    _haberVerb = verbEntry;
                }
            }
            
            // Add compound tenses that we'll generate
            AddCompoundTenses();
        }
        
        /// <summary>
        /// Adds compound tenses that will be generated programmatically
        /// </summary>
        private void AddCompoundTenses()
        {
            // Add compound/perfect tenses that we'll generate using haber + past participle
            ValidMoodsAndTenses.Add(new MoodAndTense("indicativo", "presente perfecto"));
            // These pairs are registered even though no CSV row supplies them, so they are
            // reported as valid. ConjugateVerb builds them on demand from haber.
            ValidMoodsAndTenses.Add(new MoodAndTense("indicativo", "futuro perfecto"));
            ValidMoodsAndTenses.Add(new MoodAndTense("indicativo", "pluscuamperfecto"));
            ValidMoodsAndTenses.Add(new MoodAndTense("indicativo", "pretérito anterior"));
            ValidMoodsAndTenses.Add(new MoodAndTense("indicativo", "condicional perfecto"));
            ValidMoodsAndTenses.Add(new MoodAndTense("subjuntivo", "presente perfecto"));
            ValidMoodsAndTenses.Add(new MoodAndTense("subjuntivo", "futuro perfecto"));
            ValidMoodsAndTenses.Add(new MoodAndTense("subjuntivo", "pluscuamperfecto"));
            
            // The infinitive, gerund and participle are returned directly from the verb entry
            // whatever the tense, so "presente" is the only tense registered for them.
            ValidMoodsAndTenses.Add(new MoodAndTense("infinitivo", "presente"));
            ValidMoodsAndTenses.Add(new MoodAndTense("gerundio", "presente"));
            ValidMoodsAndTenses.Add(new MoodAndTense("participio", "presente"));
        }

        /// <summary>
        /// Gets the valid moods and tenses for conjugation
        /// </summary>
        /// <returns>HashSet containing valid mood and tense combinations</returns>
        public override HashSet<MoodAndTense> GetValidMoodsAndTenses()
        {
            // A copy is returned so that callers cannot change the set used for validation.
            return new HashSet<MoodAndTense>(ValidMoodsAndTenses);
        }

        /// <summary>
        /// Gets the default mood and tense for display purposes
        /// </summary>
        /// <returns>The default MoodAndTense</returns>
        public override MoodAndTense GetDefaultMoodAndTense()
        {
            return new MoodAndTense("infinitivo", "presente");
        }

        /// <summary>
        /// Conjugates a verb based on mood, tense, person and gender
        /// </summary>
        /// <param name="infinitiveVerb">The infinitive form of the verb</param>
        /// <param name="moodAndTense">The mood and tense to conjugate in</param>
        /// <param name="persona">The person to conjugate for. Optional.</param>
        /// <param name="gender">The grammatical gender (Masculine or Feminine). Optional.</param>
        /// <returns>The conjugated verb form</returns>
        public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null,
            GrammarGender gender = GrammarGender.MaleGender)
        {
            return ConjugateVerb(infinitiveVerb, moodAndTense.Mood, moodAndTense.Tense, persona, gender);
        }

        /// <summary>
        /// Conjugates a verb based on mood, tense, person and gender
        /// </summary>
        /// <param name="infinitiveVerb">The infinitive form of the verb</param>
        /// <param name="mood">The mood (indicativo, subjuntivo, etc.)</param>
        /// <param name="tense">The tense (presente, futuro, etc.)</param>
        /// <param name="persona">The person to conjugate for. Optional.</param>
        /// <param name="gender">The grammatical gender (Masculine or Feminine). Optional.</param>
        /// <returns>The conjugated verb form</returns>
        public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null,
            GrammarGender gender = GrammarGender.MaleGender)
        {
            if (string.IsNullOrWhiteSpace(infinitiveVerb))
                return ToDisplayWhenNotConjugatable;
            
            infinitiveVerb = infinitiveVerb.Trim();
            
            // Check if it's a reflexive verb (ends with "se")
            bool isReflexive = infinitiveVerb.EndsWith("se", StringComparison.OrdinalIgnoreCase);
            // Reflexive infinitives are recognised only by a trailing "se", so the dictionary is
            // keyed by the plain infinitive. For example, "lavarse" is looked up as "lavar" and
            // rebuilt as "lavar" + "se" further down.
            string baseVerb = isReflexive ? infinitiveVerb.Substring(0, infinitiveVerb.Length - 2) : infinitiveVerb;
            
            // Find verb in dictionary
            var verb = FindVerb(baseVerb);
            if (verb == null) return ToDisplayWhenNotConjugatable;
            
            // Normalize mood and tense
            mood = mood?.ToLower() ?? "";
            tense = tense?.ToLower() ?? "";
            
            // Handle infinitive case
            if (mood == "infinitivo")
            {
                // For reflexive verbs the caller's own spelling is rebuilt, while plain verbs
                // return the spelling stored in the CSV.
                return isReflexive ? baseVerb + "se" : verb.Infinitive;
            }
            
            // Handle gerund case
            if (mood == "gerundio")
            {
                if (isReflexive && !string.IsNullOrWhiteSpace(verb.Gerund))
                {
                    // For reflexive gerunds, attach the reflexive pronoun
                    string gerund = verb.Gerund;
                    // The three endings are tested in this order and each branch trims its whole ending.
                    // "yendo" also ends in "endo" but not in "iendo", so it needs a branch of its
                    // own to get the accented "yéndose".
                    if (gerund.EndsWith("ando") || gerund.EndsWith("iendo") || gerund.EndsWith("yendo"))
                    {
                        if (gerund.EndsWith("ando"))
                        {
                            // Adding the enclitic "se" moves the stress accent onto the gerund
                            // ending. Trimming the last four characters ("ando") and appending
                            // "ándose" turns "lavando" into "lavándose".
                            return gerund.Substring(0, gerund.Length - 4) + "ándose";
                        }
                        else if (gerund.EndsWith("iendo"))
                        {
                            return gerund.Substring(0, gerund.Length - 5) + "iéndose";
                        }
                        else if (gerund.EndsWith("yendo"))
                        {
                            return gerund.Substring(0, gerund.Length - 5) + "yéndose";
                        }
                    }
                    // A gerund with none of the known endings still gets "se" appended, just
                    // without an accent change.
                    return gerund + "se";
                }
                return verb.Gerund ?? ToDisplayWhenNotConjugatable;
            }
            
            // Handle past participle case
            if (mood == "participio")
            {
                // Participles don't change for reflexive in these forms
                return verb.PastParticiple ?? ToDisplayWhenNotConjugatable;
            }
            
            // Check if this is a compound tense that needs to be built
            if (IsCompoundTense(tense))
            {
                // Compound tenses are handled before the dictionary lookup because they are
                // generated from haber plus the participle rather than read from per-verb rows.
                // They skip the negative-imperative and reflexive handling below.
                return ConjugateCompoundTense(verb, mood, tense, persona, isReflexive);
            }
            
            // Get conjugations for the mood/tense combination
            var moodAndTense = new MoodAndTense(mood, tense);
            if (!verb.Conjugations.TryGetValue(moodAndTense, out var conjugations))
            {
                return ToDisplayWhenNotConjugatable;
            }
            
            // If no person specified, return first person singular (default)
            if (!persona.HasValue)
            {
                // With no persona the first person singular is returned unchanged, so the
                // negative-imperative "no" and the reflexive pronoun are not added on this path.
                return conjugations.Form1s ?? ToDisplayWhenNotConjugatable;
            }
            
            // Replace empty conjugations with the not-conjugatable display text
            if (conjugations.Form1s == "") conjugations.Form1s = ToDisplayWhenNotConjugatable;
            if (conjugations.Form2s == "") conjugations.Form2s = ToDisplayWhenNotConjugatable;
            if (conjugations.Form3s == "") conjugations.Form3s = ToDisplayWhenNotConjugatable;
            if (conjugations.Form1p == "") conjugations.Form1p = ToDisplayWhenNotConjugatable;
            if (conjugations.Form2p == "") conjugations.Form2p = ToDisplayWhenNotConjugatable;
            if (conjugations.Form3p == "") conjugations.Form3p = ToDisplayWhenNotConjugatable;
            
            // Get the appropriate form based on person
            string result = persona.Value switch
            {
                Persona.FirstSingular => conjugations.Form1s ?? ToDisplayWhenNotConjugatable,
                Persona.SecondSingular => conjugations.Form2s ?? ToDisplayWhenNotConjugatable,
                Persona.ThirdSingular => conjugations.Form3s ?? ToDisplayWhenNotConjugatable,
                Persona.FirstPlural => conjugations.Form1p ?? ToDisplayWhenNotConjugatable,
                Persona.SecondPlural => conjugations.Form2p ?? ToDisplayWhenNotConjugatable,
                Persona.ThirdPlural => conjugations.Form3p ?? ToDisplayWhenNotConjugatable,
                _ => conjugations.Form1s ?? ToDisplayWhenNotConjugatable
            };
            
            // Handle negative imperative - add "no" before the verb
            if (mood == "imperativo negativo" && !string.IsNullOrWhiteSpace(result) && result != ToDisplayWhenNotConjugatable)
            {
                result = "no " + result;
            }
            
            // Add reflexive pronoun if needed
            if (isReflexive && !string.IsNullOrWhiteSpace(result) && result != ToDisplayWhenNotConjugatable)
            {
                string reflexivePronoun = GetReflexivePronoun(persona.Value);
                
                // For positive imperatives, attach pronoun after the verb
                if (mood == "imperativo afirmativo")
                {
                    result = result + reflexivePronoun;
                }
                // For negative imperatives, insert pronoun between "no" and verb
                else if (mood == "imperativo negativo")
                {
                    // This step relies on the negative imperative having already been given its
                    // "no " prefix, so the pronoun lands between the negation and the verb. For
                    // example, "no lavéis" becomes "no os lavéis".
                    result = result.Replace("no ", "no " + reflexivePronoun + " ");
                }
                // For all other moods, attach pronoun before the verb
                else
                {
                    result = reflexivePronoun + " " + result;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Checks if a tense is a compound/perfect tense
        /// </summary>
        private bool IsCompoundTense(string tense)
        {
            return new[] { "presente perfecto", "futuro perfecto", "pluscuamperfecto", 
                          "pretérito anterior", "condicional perfecto" }.Contains(tense.ToLower());
        }
        
        /// <summary>
        /// Gets the base tense for a compound tense
        /// </summary>
        private string GetBaseTenseForCompound(string compoundTense)
        {
            // Each compound tense maps to the tense of haber it uses. For example,
            // "pluscuamperfecto" maps to "imperfecto" and becomes "había hablado". Unknown values
            // fall back to "presente".
            return compoundTense.ToLower() switch
            {
                "presente perfecto" => "presente",
                "futuro perfecto" => "futuro", 
                "pluscuamperfecto" => "imperfecto",
                "pretérito anterior" => "pretérito",
                "condicional perfecto" => "condicional",
                _ => "presente"
            };
        }
        
        /// <summary>
        /// Conjugates compound tenses using haber + past participle
        /// </summary>
        private string ConjugateCompoundTense(SpanishVerbConjugator.SpanishVerbEntry verb, string mood, string tense, Persona? persona, bool isReflexive = false)
        {
            // Without haber data or a participle no compound tense can be built.
            if (_haberVerb == null || string.IsNullOrWhiteSpace(verb.PastParticiple))
                return ToDisplayWhenNotConjugatable;
                
            // Get the haber conjugation for the base tense
            string haberTense = GetBaseTenseForCompound(tense);
            // The compound form uses haber conjugated in the same mood, so this relies on the CSV
            // having rows for haber in that mood and base tense. When the pair is missing, the
            // result is the display text rather than an exception.
            var haberMoodTense = new MoodAndTense(mood, haberTense);
            
            if (!_haberVerb.Conjugations.TryGetValue(haberMoodTense, out var haberConjugations))
                return ToDisplayWhenNotConjugatable;
                
            // If no person specified, return first person singular
            if (!persona.HasValue)
            {
                if (isReflexive)
                {
                    // With no persona the result follows the simple tenses and defaults to first
                    // person singular. That is why the reflexive pronoun here is fixed to "me".
                    return "me " + haberConjugations.Form1s + " " + verb.PastParticiple;
                }
                else
                {
                    return haberConjugations.Form1s + " " + verb.PastParticiple;
                }
            }
            
            // Get the appropriate haber form
            string haberForm = persona.Value switch
            {
                Persona.FirstSingular => haberConjugations.Form1s,
                Persona.SecondSingular => haberConjugations.Form2s,
                Persona.ThirdSingular => haberConjugations.Form3s,
                Persona.FirstPlural => haberConjugations.Form1p,
                Persona.SecondPlural => haberConjugations.Form2p,
                Persona.ThirdPlural => haberConjugations.Form3p,
                _ => haberConjugations.Form1s
            };
            
            if (string.IsNullOrWhiteSpace(haberForm))
                return ToDisplayWhenNotConjugatable;
            
            // For reflexive compound tenses, reflexive pronoun goes before "haber"
            if (isReflexive)
            {
                string reflexivePronoun = GetReflexivePronoun(persona.Value);
                // In compound tenses the pronoun precedes the auxiliary and the participle stays
                // unchanged. For example, lavarse with SecondPlural in the presente perfecto gives
                // "os habéis lavado".
                return reflexivePronoun + " " + haberForm + " " + verb.PastParticiple;
            }
            else
            {
                return haberForm + " " + verb.PastParticiple;
            }
        }

        /// <summary>
        /// Gets the infinitive form of a conjugated verb
        /// </summary>
        /// <param name="conjugatedVerb">The conjugated verb form</param>
        /// <returns>The infinitive form of the verb</returns>
        public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
        {
            if (string.IsNullOrWhiteSpace(conjugatedVerb))
                return ToDisplayWhenNotConjugatable;
                
            conjugatedVerb = conjugatedVerb.Trim().ToLower();
            
            // Check if it starts with a reflexive pronoun
            bool isReflexive = false;
            string verbToCheck = conjugatedVerb;
            var reflexivePrefixes = new[] { "me ", "te ", "se ", "nos ", "os " };
            foreach (var prefix in reflexivePrefixes)
            {
                // Prefixes are tested in array order and each one includes its trailing space, so
                // "se " only matches a separate word. The first match wins.
                if (conjugatedVerb.StartsWith(prefix))
                {
                    isReflexive = true;
                    verbToCheck = conjugatedVerb.Substring(prefix.Length).Trim();
                    break;
                }
            }
            
            // Check if it's already an infinitive
            var verb = FindVerb(verbToCheck);
            if (verb != null)
            {
                // When a reflexive prefix was stripped, "se" is appended back onto the infinitive.
                // For example, "me lavo" gives "lavarse".
                return isReflexive ? verb.Infinitive + "se" : verb.Infinitive;
            }
            
            // Search through all verbs to find if any form matches
            foreach (var entry in _verbDictionary.Values)
            {
                if (IsFormOfVerb(verbToCheck, entry))
                {
                    return isReflexive ? entry.Infinitive + "se" : entry.Infinitive;
                }
            }
            
            // If no stem found, return the original
            return conjugatedVerb;
        }

        /// <summary>
        /// Extracts the verb at the end of a phrase
        /// </summary>
        /// <param name="phrase">The phrase containing the verb</param>
        /// <returns>The conjugated verb as found at the end of the phrase, or the not-conjugatable display text if no verb is found</returns>
        public override string ExtractVerbAtEndOfPhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                return ToDisplayWhenNotConjugatable;
            
            // Split by spaces and get the last word
            string[] words = phrase.Split(new[] { ' ', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return ToDisplayWhenNotConjugatable;
            
            string lastWord = words[words.Length - 1].ToLower();
            
            // Check if it's a verb in our dictionary
            if (FindVerb(lastWord) != null)
            {
                return lastWord; // Return as-is since it's already conjugated
            }
            
            // Search for any verb form that matches
            foreach (var entry in _verbDictionary.Values)
            {
                if (IsFormOfVerb(lastWord, entry))
                {
                    return lastWord; // Return as-is
                }
            }
            
            // Check if it might be part of a compound tense (e.g., "he hablado")
            if (words.Length >= 2)
            {
                string secondLast = words[words.Length - 2].ToLower();
                // Check if this is an auxiliary verb (haber forms)
                if (IsAuxiliaryVerb(secondLast))
                {
                    // Check if lastWord is in the verb dictionary
                    var verb = FindVerb(lastWord);
                    if (verb != null)
                    {
                        return secondLast + " " + lastWord; // Return the compound form
                    }
                }
            }
            
            return ToDisplayWhenNotConjugatable;
        }
        
        /// <summary>
        /// Finds a verb in the Spanish verb dictionary
        /// </summary>
        /// <param name="verb">The verb to find</param>
        /// <returns>The verb entry if found, null otherwise</returns>
        private SpanishVerbEntry FindVerb(string verb)
        {
            // This throws on a null argument, so callers must pass a non-null string.
            if (_verbDictionary.TryGetValue(verb.ToLower(), out var entry))
            {
                return entry;
            }
            return null;
        }

        /// <summary>
        /// Checks if a word is a form of a verb
        /// </summary>
        /// <param name="word">The word to check</param>
        /// <param name="verb">The verb entry to check against</param>
        /// <returns>True if the word is a form of the verb, false otherwise</returns>
        private bool IsFormOfVerb(string word, SpanishVerbEntry verb)
        {
            if (string.IsNullOrEmpty(word) || verb == null)
                return false;
                
            word = word.ToLower();
            
            // Check infinitive
            if (verb.Infinitive?.ToLower() == word)
                return true;
                
            // Check gerund
            if (verb.Gerund?.ToLower() == word)
                return true;
                
            // Check past participle
            if (verb.PastParticiple?.ToLower() == word)
                return true;
                
            // Check all conjugations
            foreach (var conjugation in verb.Conjugations.Values)
            {
                var forms = new[] { 
                    conjugation.Form1s, 
                    conjugation.Form2s, 
                    conjugation.Form3s,
                    conjugation.Form1p, 
                    conjugation.Form2p, 
                    conjugation.Form3p 
                };
                
                foreach (var form in forms)
                {
                    // Forms that were replaced with the display text by ConjugateVerb are compared
                    // here like any other form.
                    if (!string.IsNullOrEmpty(form) && form.ToLower() == word)
                        return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Checks if a word is an auxiliary verb (haber forms especially)
        /// </summary>
        /// <param name="word">The word to check</param>
        /// <returns>True if it's an auxiliary verb, false otherwise</returns>
        private bool IsAuxiliaryVerb(string word)
        {
            // Common auxiliary verbs that can form compound tenses
            var auxiliaries = new[] { 
                "haber", "ser", "estar", "tener",
                "he", "has", "ha", "hemos", "habéis", "han",
                "había", "habías", "habíamos", "habíais", "habían",
                "habré", "habrás", "habrá", "habremos", "habréis", "habrán",
                "haya", "hayas", "hayamos", "hayáis", "hayan",
                "hubiera", "hubieras", "hubiéramos", "hubierais", "hubieran",
                "hubiere", "hubieres", "hubiéremos", "hubiereis", "hubieren"
            };
            
            return auxiliaries.Contains(word.ToLower());
        }
        
        /// <summary>
        /// Gets the appropriate reflexive pronoun for a given person
        /// </summary>
        private string GetReflexivePronoun(Persona persona)
        {
            // Third person singular and plural share "se". An unknown persona falls back to "me",
            // matching the first-person default used elsewhere.
            return persona switch
            {
                Persona.FirstSingular => "me",
                Persona.SecondSingular => "te",
                Persona.ThirdSingular => "se",
                Persona.FirstPlural => "nos",
                Persona.SecondPlural => "os",
                Persona.ThirdPlural => "se",
                _ => "me"
            };
        }
    }
}
