/*
 * Declines Russian words and multi-word phrases into a requested case and number, and finds their
 * lemma, gender and animacy, using noun and adjective tables read from tab-separated resources
 * embedded in the assembly. The constructor loads both tables into case-insensitive dictionaries
 * keyed by bare and accented headword. It then builds reverse lookups from every inflected form
 * back to its entry, so every later call is a read-only dictionary lookup. ApplyCase, GetLemma,
 * GetGender and IsAnimate split their input on spaces and resolve each word through FindNoun or
 * FindAdjective, which try headwords before inflected forms. Forms returned by ApplyCase pass
 * through RemoveAccents, which also cuts a cell down to its first comma-separated alternative.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.NounDeclension
{
    /// <summary>
    /// All dictionaries are filled in the constructor and no method writes to them afterwards.
    /// Construction throws InvalidOperationException when either embedded table is missing or
    /// cannot be read.
    /// </summary>
    public class RussianNounDeclensor : IDisposable
    {
        // Dictionaries for noun data
        private readonly Dictionary<string, NounEntry> _nounDictionary;
        /// <summary>
        /// Entries keyed by their accented headword. An entry with both a bare and an accented
        /// headword sits in this dictionary and in the bare one as the same object.
        /// </summary>
        private readonly Dictionary<string, NounEntry> _accentedNounDictionary;
        /// <summary>
        /// Adjective counterparts of the two noun dictionaries, filled the same way by
        /// LoadAdjectiveData.
        /// </summary>
        private readonly Dictionary<string, AdjectiveEntry> _adjectiveDictionary;
        private readonly Dictionary<string, AdjectiveEntry> _accentedAdjectiveDictionary;

        // Reverse lookups for inflected forms
        private readonly Dictionary<string, NounEntry> _nounFormsLookup;
        /// <summary>
        /// These and the noun lookup above map every non-empty form cell of an entry, its
        /// comma-split alternatives and their accent-stripped variants back to the entry. The first
        /// entry to claim a key keeps it.
        /// </summary>
        private readonly Dictionary<string, AdjectiveEntry> _adjectiveFormsLookup;

        /// <summary>
        /// All six dictionaries use OrdinalIgnoreCase, so matching ignores letter case but compares
        /// characters without culture rules.
        /// </summary>
        public RussianNounDeclensor()
        {
            _nounDictionary = new Dictionary<string, NounEntry>(StringComparer.OrdinalIgnoreCase);
            _accentedNounDictionary = new Dictionary<string, NounEntry>(StringComparer.OrdinalIgnoreCase);
            _adjectiveDictionary = new Dictionary<string, AdjectiveEntry>(StringComparer.OrdinalIgnoreCase);
            _accentedAdjectiveDictionary = new Dictionary<string, AdjectiveEntry>(StringComparer.OrdinalIgnoreCase);
            _nounFormsLookup = new Dictionary<string, NounEntry>(StringComparer.OrdinalIgnoreCase);
            _adjectiveFormsLookup = new Dictionary<string, AdjectiveEntry>(StringComparer.OrdinalIgnoreCase);

            // Order matters: BuildReverseLookups walks the headword dictionaries, so it finds
            // nothing to index unless both loaders have run first.
            LoadNounData();
            LoadAdjectiveData();
            BuildReverseLookups();
        }

        /// <summary>
        /// Reads the noun table row by row, keeps every row CsvHelper can map, then indexes each
        /// kept row by its bare and its accented headword. Any failure outside the per-row handler,
        /// including a missing resource, is rethrown as InvalidOperationException, which aborts the
        /// constructor.
        /// </summary>
        private void LoadNounData()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Must equal the manifest resource name exactly, or GetManifestResourceStream
                // returns null and the load fails below.
                var resourceName = "Matrix.Resources.TextGeneration.RussianGrammarResources.nouns.csv";
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // The throw is caught by the outer handler and wrapped like any other load
                    // failure.
                    if (stream == null)
                        throw new FileNotFoundException($"Embedded resource {resourceName} not found.");

                    // The table is tab-delimited with a header row. Setting HeaderValidated,
                    // MissingFieldFound and BadDataFound to null turns those checks off, so absent
                    // columns or malformed fields do not throw at reader level. Trim strips
                    // surrounding whitespace from every field.
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    using (var csv = new CsvReader(reader, new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {
                        Delimiter = "\t",
                        HeaderValidated = null,
                        MissingFieldFound = null,
                        BadDataFound = null,
                        TrimOptions = CsvHelper.Configuration.TrimOptions.Trim,
                        IgnoreBlankLines = true,
                        HasHeaderRecord = true,
                        Quote = '"',
                        Escape = '"',
                        DetectDelimiter = false
                    }))
                    {
                        // The map binds properties to header names, not positions, so the column
                        // order in the file does not matter.
                        csv.Context.RegisterClassMap<NounEntryMap>();
                        var records = new List<NounEntry>();

                        // A row whose mapping throws is dropped by the bare catch and reading goes
                        // on with the next row, so one bad row never fails the load but also
                        // leaves no trace.
                        while (csv.Read())
                        {
                            try
                            {
                                var record = csv.GetRecord<NounEntry>();
                                if (record != null)
                                {
                                    records.Add(record);
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        // A later row whose headword matches an earlier one, ignoring case,
                        // replaces it, so the last duplicate in the file wins. A row with neither
                        // headword is read but never indexed, and no lookup can reach it.
                        foreach (var noun in records)
                        {
                            if (!string.IsNullOrWhiteSpace(noun.Bare))
                            {
                                _nounDictionary[noun.Bare] = noun;
                            }
                            if (!string.IsNullOrWhiteSpace(noun.Accented))
                            {
                                _accentedNounDictionary[noun.Accented] = noun;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to load Russian noun data", ex);
            }
        }

        /// <summary>
        /// Same procedure as LoadNounData, applied to the adjective table with the same reader
        /// settings, bad-row skipping and last-duplicate-wins indexing.
        /// </summary>
        private void LoadAdjectiveData()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "Matrix.Resources.TextGeneration.RussianGrammarResources.adjectives.csv";
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        throw new FileNotFoundException($"Embedded resource {resourceName} not found.");

                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    using (var csv = new CsvReader(reader, new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {
                        Delimiter = "\t",
                        HeaderValidated = null,
                        MissingFieldFound = null,
                        BadDataFound = null,
                        TrimOptions = CsvHelper.Configuration.TrimOptions.Trim,
                        IgnoreBlankLines = true,
                        HasHeaderRecord = true,
                        Quote = '"',
                        Escape = '"',
                        DetectDelimiter = false
                    }))
                    {
                        csv.Context.RegisterClassMap<AdjectiveEntryMap>();
                        var records = new List<AdjectiveEntry>();

                        while (csv.Read())
                        {
                            try
                            {
                                var record = csv.GetRecord<AdjectiveEntry>();
                                if (record != null)
                                {
                                    records.Add(record);
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        foreach (var adj in records)
                        {
                            if (!string.IsNullOrWhiteSpace(adj.Bare))
                            {
                                _adjectiveDictionary[adj.Bare] = adj;
                            }
                            if (!string.IsNullOrWhiteSpace(adj.Accented))
                            {
                                _accentedAdjectiveDictionary[adj.Accented] = adj;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to load Russian adjective data", ex);
            }
        }

        /// <summary>
        /// Concatenating both dictionaries visits an entry that has a bare and an accented headword
        /// twice. The second pass adds nothing, because AddFormToLookup never replaces an existing
        /// key.
        /// </summary>
        private void BuildReverseLookups()
        {
            // Build reverse lookup for nouns
            foreach (var noun in _nounDictionary.Values.Concat(_accentedNounDictionary.Values))
            {
                AddNounFormsToLookup(noun);
            }

            // Build reverse lookup for adjectives
            foreach (var adj in _adjectiveDictionary.Values.Concat(_accentedAdjectiveDictionary.Values))
            {
                AddAdjectiveFormsToLookup(adj);
            }
        }

        /// <summary>
        /// Collects the noun's two headwords and its twelve case cells. A cell with comma-separated
        /// alternatives is registered whole and then once per trimmed alternative. A cell "a, b"
        /// therefore yields the keys "a, b", "a" and "b", each plus its accent-stripped variant
        /// when that differs.
        /// </summary>
        private void AddNounFormsToLookup(NounEntry noun)
        {
            var forms = new[] {
                noun.Bare, noun.Accented,
                noun.SgNom, noun.SgGen, noun.SgDat, noun.SgAcc, noun.SgInst, noun.SgPrep,
                noun.PlNom, noun.PlGen, noun.PlDat, noun.PlAcc, noun.PlInst, noun.PlPrep
            };

            // Null and empty cells are filtered here; whitespace-only ones are dropped inside
            // AddFormToLookup.
            foreach (var form in forms.Where(f => !string.IsNullOrEmpty(f)))
            {
                AddFormToLookup(_nounFormsLookup, form, noun);
                if (form.Contains(','))
                {
                    foreach (var subForm in form.Split(','))
                    {
                        AddFormToLookup(_nounFormsLookup, subForm.Trim(), noun);
                    }
                }
            }
        }

        /// <summary>
        /// Same registration as for nouns, over thirty-two cells. These are the two headwords, the
        /// twenty-four case cells for three genders and the plural, the four short forms, and the
        /// comparative and superlative. Each form leads back to this entry.
        /// </summary>
        private void AddAdjectiveFormsToLookup(AdjectiveEntry adj)
        {
            var forms = new[] {
                adj.Bare, adj.Accented,
                adj.DeclMNom, adj.DeclMGen, adj.DeclMDat, adj.DeclMAcc, adj.DeclMInst, adj.DeclMPrep,
                adj.DeclFNom, adj.DeclFGen, adj.DeclFDat, adj.DeclFAcc, adj.DeclFInst, adj.DeclFPrep,
                adj.DeclNNom, adj.DeclNGen, adj.DeclNDat, adj.DeclNAcc, adj.DeclNInst, adj.DeclNPrep,
                adj.DeclPlNom, adj.DeclPlGen, adj.DeclPlDat, adj.DeclPlAcc, adj.DeclPlInst, adj.DeclPlPrep,
                adj.ShortM, adj.ShortF, adj.ShortN, adj.ShortPl,
                adj.Comparative, adj.Superlative
            };

            foreach (var form in forms.Where(f => !string.IsNullOrEmpty(f)))
            {
                AddFormToLookup(_adjectiveFormsLookup, form, adj);
                if (form.Contains(','))
                {
                    foreach (var subForm in form.Split(','))
                    {
                        AddFormToLookup(_adjectiveFormsLookup, subForm.Trim(), adj);
                    }
                }
            }
        }

        /// <summary>
        /// Registers one form on a first-writer-wins basis. An existing key, from this entry or an
        /// earlier one, is never overwritten, so which entry a shared form resolves to depends on
        /// visiting order. The accent-stripped variant is added too. Because RemoveAccents keeps
        /// only the text before the first comma, that variant of "a, b" is "a".
        /// </summary>
        private void AddFormToLookup<T>(Dictionary<string, T> lookup, string form, T entry)
        {
            if (string.IsNullOrWhiteSpace(form))
                return;

            // Add original form
            if (!lookup.ContainsKey(form))
            {
                lookup[form] = entry;
            }

            // Add unaccented version for fallback lookup
            var unaccented = RemoveAccents(form);
            // Skipped when stripping changed nothing but letter case, since the case-insensitive
            // dictionary would treat it as the same key.
            if (!string.Equals(form, unaccented, StringComparison.OrdinalIgnoreCase) && !lookup.ContainsKey(unaccented))
            {
                lookup[unaccented] = entry;
            }
        }

        /// <summary>
        /// Fixed answer; the loaded tables are not consulted.
        /// </summary>
        public GrammarCase GetDefaultRussianCase()
        {
            return GrammarCase.Nominative;
        }

        /// <summary>
        /// Builds a new set on every call, holding every value defined in GrammarCase, so a caller
        /// that changes it affects no one else.
        /// </summary>
        public HashSet<GrammarCase> GetValidCases()
        {
            return new HashSet<GrammarCase>(Enum.GetValues(typeof(GrammarCase)).Cast<GrammarCase>());
        }

        /// <summary>
        /// Declines each space-separated word on its own and rejoins the words with single spaces.
        /// A word found in neither table is copied unchanged. Because the split is on one space, a
        /// run of spaces gives empty words that are kept, so the spacing survives. Null, empty or
        /// whitespace-only input returns an empty string.
        /// </summary>
        public string ApplyCase(string phrase, GrammarCase targetCase, bool plural = false)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                return string.Empty;

            var words = phrase.Trim().Split(' ');
            var declinedWords = new List<string>();

            for (int i = 0; i < words.Length; i++)
            {
                var word = words[i];

                // Try noun
                var noun = FindNoun(word);
                if (noun != null)
                {
                    string form;

                    // Handle indeclinable nouns - always use base form
                    if (noun.Indeclinable == "1")
                    {
                        // The headword is used for every case and number; its accents come off
                        // where the form is added below.
                        form = string.IsNullOrEmpty(noun.Accented) ? noun.Bare : noun.Accented;
                    }
                    // Handle singular-only or plural-only nouns
                    else if (plural && noun.SgOnly == "1")
                    {
                        form = GetSingularForm(noun, targetCase); // Use singular form for plural context
                    }
                    else if (!plural && noun.PlOnly == "1")
                    {
                        form = GetPluralForm(noun, targetCase); // Use plural form for singular context
                    }
                    else
                    {
                        form = plural ? GetPluralForm(noun, targetCase) : GetSingularForm(noun, targetCase);
                    }

                    // Stripping removes stress marks and keeps only the first comma-separated
                    // alternative, so a cell "a, b" contributes just "a".
                    declinedWords.Add(RemoveAccents(form));
                }
                else
                {
                    // Try adjective
                    var adj = FindAdjective(word);
                    if (adj != null)
                    {
                        // Determine gender and animacy from the last noun in the phrase
                        var gender = GrammarGender.MaleGender;
                        var animate = false;
                        // Agreement comes from the phrase's last word, not from the nearest noun.
                        // If that word is not a noun, or its gender code is not recognised, the
                        // adjective is declined as masculine and inanimate. For "x y" where y is a
                        // feminine noun, x takes its feminine form.
                        var lastNoun = FindNoun(words[words.Length - 1]);
                        if (lastNoun != null)
                        {
                            gender = GetGenderFromString(lastNoun.Gender) ?? GrammarGender.MaleGender;
                            animate = lastNoun.Animate == "1";
                        }

                        // Animacy matters only in the accusative, where GetDeclinedAdjective uses
                        // the genitive cell for masculine singular and for plural.
                        var form = GetDeclinedAdjective(adj, targetCase, gender, plural, animate);
                        declinedWords.Add(RemoveAccents(form));
                    }
                    else
                    {
                        // Fallback: keep original word
                        declinedWords.Add(word);
                    }
                }
            }

            return string.Join(" ", declinedWords);
        }

        /// <summary>
        /// Calls ApplyCase once per GrammarCase value, resolving every word again each time; the
        /// result has one key per defined case.
        /// </summary>
        public Dictionary<GrammarCase, string> GetAllCases(string phrase, bool plural = false)
        {
            var result = new Dictionary<GrammarCase, string>();
            foreach (GrammarCase c in Enum.GetValues(typeof(GrammarCase)))
            {
                result[c] = ApplyCase(phrase, c, plural);
            }
            return result;
        }

        /// <summary>
        /// Maps each space-separated word to its headword, preferring the accented one. Unlike
        /// ApplyCase, adjectives are tried before nouns, and accent marks stay in the result
        /// because nothing here goes through RemoveAccents. Unknown words are kept as given.
        /// </summary>
        public string GetLemma(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var words = text.Trim().Split(' ');
            var result = new List<string>();

            foreach (var word in words)
            {
                // Try adjective first
                var adj = FindAdjective(word);
                if (adj != null)
                {
                    // An empty Accented cell falls back to Bare, as a null one does.
                    result.Add(string.IsNullOrEmpty(adj.Accented) ? adj.Bare : adj.Accented);
                    continue;
                }

                // Try noun
                var noun = FindNoun(word);
                if (noun != null)
                {
                    result.Add(string.IsNullOrEmpty(noun.Accented) ? noun.Bare : noun.Accented);
                    continue;
                }

                // Fallback
                result.Add(word);
            }

            return string.Join(" ", result);
        }

        /// <summary>
        /// Only the last space-separated word counts, so for an adjective-plus-noun phrase the
        /// noun's gender is returned. Returns null when the input is blank, the word is not a known
        /// noun form, or the gender code is not one GetGenderFromString accepts.
        /// </summary>
        public GrammarGender? GetGender(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return null;

            var words = word.Trim().Split(' ');
            // After Trim the input neither starts nor ends with a space, so the last element is a
            // non-empty word.
            var lemma = words[words.Length - 1];

            NounEntry noun = FindNoun(lemma);
            if (noun == null)
                return null;

            return GetGenderFromString(noun.Gender);
        }

        /// <summary>
        /// Uses the same last-word rule as GetGender. An unknown word, or any animate value other
        /// than "1", gives false.
        /// </summary>
        public bool IsAnimate(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            var words = word.Trim().Split(' ');
            var lemma = words[words.Length - 1];

            NounEntry noun = FindNoun(lemma);
            return noun?.Animate == "1";
        }        // Comprehensive noun lookup
        /// <summary>
        /// Tries, in order: the bare headword, the accented headword, the accent-stripped word as a
        /// bare headword, then the registered inflected forms, raw and then stripped. The first hit
        /// wins, so a word that is one entry's headword and another entry's inflected form resolves
        /// to the headword's entry. Null or empty input returns null.
        /// </summary>
        private NounEntry FindNoun(string word)
        {
            if (string.IsNullOrEmpty(word))
                return null;

            NounEntry result;

            // Try exact matches first
            if (_nounDictionary.TryGetValue(word, out result))
                return result;

            if (_accentedNounDictionary.TryGetValue(word, out result))
                return result;

            // Try unaccented version
            var unaccented = RemoveAccents(word);
            // Stripping also cuts at the first comma, so input "a,b" is looked up as "a" from here
            // on. The stripped form is never tried against the accented headword dictionary.
            if (_nounDictionary.TryGetValue(unaccented, out result))
                return result;

            // Try exact inflected form lookup
            if (_nounFormsLookup.TryGetValue(word, out result))
                return result;

            // Try unaccented inflected form lookup
            if (_nounFormsLookup.TryGetValue(unaccented, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Same search order as FindNoun, run against the adjective dictionaries and the adjective
        /// reverse lookup.
        /// </summary>
        private AdjectiveEntry FindAdjective(string word)
        {
            if (string.IsNullOrEmpty(word))
                return null;

            AdjectiveEntry result;

            // Try exact matches first
            if (_adjectiveDictionary.TryGetValue(word, out result))
                return result;

            if (_accentedAdjectiveDictionary.TryGetValue(word, out result))
                return result;

            // Try unaccented version
            var unaccented = RemoveAccents(word);
            if (_adjectiveDictionary.TryGetValue(unaccented, out result))
                return result;

            // Try exact inflected form lookup
            if (_adjectiveFormsLookup.TryGetValue(word, out result))
                return result;

            // Try unaccented inflected form lookup
            if (_adjectiveFormsLookup.TryGetValue(unaccented, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Picks the singular cell for the case, falling back to the accented and then the bare
        /// headword when the cell is null. The ?? operator skips only null, so an empty-string cell
        /// is taken as is, and the final check then returns Bare rather than Accented: with SgGen
        /// "" the genitive is Bare. A case value not listed falls through to the nominative.
        /// </summary>
        private string GetSingularForm(NounEntry noun, GrammarCase targetCase)
        {
            string form;
            switch (targetCase)
            {
                case GrammarCase.Nominative:
                    form = noun.SgNom ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Genitive:
                    form = noun.SgGen ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Dative:
                    form = noun.SgDat ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Accusative:
                    form = noun.SgAcc ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Instrumental:
                    form = noun.SgInst ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Prepositional:
                    form = noun.SgPrep ?? noun.Accented ?? noun.Bare;
                    break;
                default:
                    form = noun.SgNom ?? noun.Accented ?? noun.Bare;
                    break;
            }

            // Return the accented version if available, otherwise the bare form
            return (!string.IsNullOrEmpty(form)) ? form : noun.Bare;
        }

        /// <summary>
        /// Plural counterpart of GetSingularForm, with the same fallback order and the same
        /// handling of empty cells.
        /// </summary>
        private string GetPluralForm(NounEntry noun, GrammarCase targetCase)
        {
            string form;
            switch (targetCase)
            {
                case GrammarCase.Nominative:
                    form = noun.PlNom ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Genitive:
                    form = noun.PlGen ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Dative:
                    form = noun.PlDat ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Accusative:
                    form = noun.PlAcc ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Instrumental:
                    form = noun.PlInst ?? noun.Accented ?? noun.Bare;
                    break;
                case GrammarCase.Prepositional:
                    form = noun.PlPrep ?? noun.Accented ?? noun.Bare;
                    break;
                default:
                    form = noun.PlNom ?? noun.Accented ?? noun.Bare;
                    break;
            }

            // Return the accented version if available, otherwise the bare form
            return (!string.IsNullOrEmpty(form)) ? form : noun.Bare;
        }

        /// <summary>
        /// Chooses the cell by number first, then by gender for the singular. Animacy changes only
        /// the plural and masculine accusatives, which take the genitive cell instead; feminine and
        /// neuter accusatives ignore it. For example, a masculine animate noun in the accusative
        /// gets DeclMGen. Missing cells fall back to Accented, then Bare, as for nouns.
        /// </summary>
        private string GetDeclinedAdjective(AdjectiveEntry adjective, GrammarCase targetCase, GrammarGender gender, bool plural, bool animate)
        {
            string form = "";
            if (plural)
            {
                // Use plural declension
                switch (targetCase)
                {
                    case GrammarCase.Nominative: form = adjective.DeclPlNom; break;
                    case GrammarCase.Genitive: form = adjective.DeclPlGen; break;
                    case GrammarCase.Dative: form = adjective.DeclPlDat; break;
                    case GrammarCase.Accusative: form = animate ? adjective.DeclPlGen : adjective.DeclPlAcc; break;
                    case GrammarCase.Instrumental: form = adjective.DeclPlInst; break;
                    case GrammarCase.Prepositional: form = adjective.DeclPlPrep; break;
                    default: form = adjective.DeclPlNom; break;
                }
                // ?? covers null cells; the check below turns an empty result into Bare.
                form = form ?? adjective.Accented ?? adjective.Bare;
                return (!string.IsNullOrEmpty(form)) ? form : adjective.Bare;
            }

            // Use gender-specific declension for singular
            switch (gender)
            {
                case GrammarGender.FemaleGender:
                    switch (targetCase)
                    {
                        case GrammarCase.Nominative: form = adjective.DeclFNom; break;
                        case GrammarCase.Genitive: form = adjective.DeclFGen; break;
                        case GrammarCase.Dative: form = adjective.DeclFDat; break;
                        case GrammarCase.Accusative: form = adjective.DeclFAcc; break;
                        case GrammarCase.Instrumental: form = adjective.DeclFInst; break;
                        case GrammarCase.Prepositional: form = adjective.DeclFPrep; break;
                        default: form = adjective.DeclFNom; break;
                    }
                    break;
                case GrammarGender.NeuterGender:
                    switch (targetCase)
                    {
                        case GrammarCase.Nominative: form = adjective.DeclNNom; break;
                        case GrammarCase.Genitive: form = adjective.DeclNGen; break;
                        case GrammarCase.Dative: form = adjective.DeclNDat; break;
                        case GrammarCase.Accusative: form = adjective.DeclNAcc; break;
                        case GrammarCase.Instrumental: form = adjective.DeclNInst; break;
                        case GrammarCase.Prepositional: form = adjective.DeclNPrep; break;
                        default: form = adjective.DeclNNom; break;
                    }
                    break;
                // Serves MaleGender and any other value outside the two branches above; ApplyCase
                // defaults to MaleGender when no gender is known.
                default:
                    switch (targetCase)
                    {
                        case GrammarCase.Nominative: form = adjective.DeclMNom; break;
                        case GrammarCase.Genitive: form = adjective.DeclMGen; break;
                        case GrammarCase.Dative: form = adjective.DeclMDat; break;
                        case GrammarCase.Accusative: form = animate ? adjective.DeclMGen : adjective.DeclMAcc; break;
                        case GrammarCase.Instrumental: form = adjective.DeclMInst; break;
                        case GrammarCase.Prepositional: form = adjective.DeclMPrep; break;
                        default: form = adjective.DeclMNom; break;
                    }
                    break;
            }
            // Same null-then-empty fallback as in the plural branch.
            form = form ?? adjective.Accented ?? adjective.Bare;

            // Return the accented version if available, otherwise the bare form
            return (!string.IsNullOrEmpty(form)) ? form : adjective.Bare;
        }

        /// <summary>
        /// Maps the table's gender code to the enum, ignoring letter case, so "M" works like "m".
        /// Null, empty or any other code gives null. ToLower uses the current culture.
        /// </summary>
        private GrammarGender? GetGenderFromString(string gender)
        {
            switch (gender?.ToLower())
            {
                case "m": return GrammarGender.MaleGender;
                case "f": return GrammarGender.FemaleGender;
                case "n": return GrammarGender.NeuterGender;
                default: return null;
            }
        }

        /// <summary>
        /// Normalises a form for lookup and output. Null or empty input comes back unchanged, text
        /// from the first comma onward is dropped, and each character named in the trailing
        /// comments is removed. For "a, b" the result is "a". Nothing is trimmed, so "a , b" gives
        /// "a " with a trailing space.
        /// </summary>
        private string RemoveAccents(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Remove alternative forms (text after comma)
            var commaIndex = text.IndexOf(',');
            if (commaIndex >= 0)
            {
                text = text.Substring(0, commaIndex);
            }

            return text.Replace("'", "")     // RIGHT SINGLE QUOTATION MARK (U+2019)
                      .Replace("'", "")       // LEFT SINGLE QUOTATION MARK (U+2018)
                      .Replace("́", "");      // COMBINING ACUTE ACCENT (U+0301)
        }

        /// <summary>
        /// Console run: builds a fresh declensor, then for each sample phrase prints its gender,
        /// its animacy and every case in singular and plural through ApplyCase. Construction reads
        /// both embedded tables, so this throws if either is absent.
        /// </summary>
        public static void Test()
        {
            var declensor = new RussianNounDeclensor();

            var testPhrases = new[] { "младший брат", "большой дом", "новая книга", "хорошее время", "русский язык" };

            Console.WriteLine("Testing multi-word declension:\n");

            foreach (var phrase in testPhrases)
            {
                Console.WriteLine($"\nPhrase: {phrase}");
                Console.WriteLine($"Gender: {declensor.GetGender(phrase)}");
                Console.WriteLine($"Animate: {declensor.IsAnimate(phrase)}");

                Console.WriteLine("\nSingular:");
                foreach (GrammarCase grammarCase in Enum.GetValues(typeof(GrammarCase)))
                {
                    var declined = declensor.ApplyCase(phrase, grammarCase, false);
                    Console.WriteLine($"  {grammarCase}: {declined}");
                }

                Console.WriteLine("\nPlural:");
                foreach (GrammarCase grammarCase in Enum.GetValues(typeof(GrammarCase)))
                {
                    var declined = declensor.ApplyCase(phrase, grammarCase, true);
                    Console.WriteLine($"  {grammarCase}: {declined}");
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern; the class holds only managed dictionaries, so there is nothing
        /// to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here. A subclass that owns resources overrides it and frees them when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// One row of the noun table. Every column, flags included, stays a string, and a form cell
        /// may list alternatives separated by commas, which the reverse lookup and RemoveAccents
        /// both handle.
        /// </summary>
        private class NounEntry
        {
            public string Bare { get; set; }
            public string Accented { get; set; }
            public string TranslationsEn { get; set; }
            public string TranslationsDe { get; set; }
            /// <summary>
            /// Code read by GetGenderFromString: "m", "f" or "n", in either letter case.
            /// </summary>
            public string Gender { get; set; }
            public string Partner { get; set; }
            /// <summary>
            /// Counts as animate only when it is exactly "1".
            /// </summary>
            public string Animate { get; set; }
            public string Indeclinable { get; set; } // 0/1
            public string SgOnly { get; set; } // 0/1
            public string PlOnly { get; set; } // 0/1
            /// <summary>
            /// The six singular case cells read by GetSingularForm; a null cell falls back to the
            /// headword.
            /// </summary>
            public string SgNom { get; set; }
            public string SgGen { get; set; }
            public string SgDat { get; set; }
            public string SgAcc { get; set; }
            public string SgInst { get; set; }
            public string SgPrep { get; set; }
            /// <summary>
            /// The six plural case cells read by GetPluralForm, with the same fallback.
            /// </summary>
            public string PlNom { get; set; }
            public string PlGen { get; set; }
            public string PlDat { get; set; }
            public string PlAcc { get; set; }
            public string PlInst { get; set; }
            public string PlPrep { get; set; }
        }

        /// <summary>
        /// One row of the adjective table, all strings. The declension cells come in four groups of
        /// six cases: masculine, feminine and neuter singular, and plural. The short, comparative
        /// and superlative forms are registered for lookup, but GetDeclinedAdjective never selects
        /// them.
        /// </summary>
        private class AdjectiveEntry
        {
            public string Bare { get; set; }
            public string Accented { get; set; }
            public string TranslationsEn { get; set; }
            public string TranslationsDe { get; set; }
            public string Comparative { get; set; }
            public string Superlative { get; set; }
            public string ShortM { get; set; }
            public string ShortF { get; set; }
            public string ShortN { get; set; }
            public string ShortPl { get; set; }
            public string DeclMNom { get; set; }
            public string DeclMGen { get; set; }
            public string DeclMDat { get; set; }
            public string DeclMAcc { get; set; }
            public string DeclMInst { get; set; }
            public string DeclMPrep { get; set; }
            public string DeclFNom { get; set; }
            public string DeclFGen { get; set; }
            public string DeclFDat { get; set; }
            public string DeclFAcc { get; set; }
            public string DeclFInst { get; set; }
            public string DeclFPrep { get; set; }
            public string DeclNNom { get; set; }
            public string DeclNGen { get; set; }
            public string DeclNDat { get; set; }
            public string DeclNAcc { get; set; }
            public string DeclNInst { get; set; }
            public string DeclNPrep { get; set; }
            public string DeclPlNom { get; set; }
            public string DeclPlGen { get; set; }
            public string DeclPlDat { get; set; }
            public string DeclPlAcc { get; set; }
            public string DeclPlInst { get; set; }
            public string DeclPlPrep { get; set; }
        }

        /// <summary>
        /// Maps NounEntry to CSV columns.
        /// </summary>
        private sealed class NounEntryMap : CsvHelper.Configuration.ClassMap<NounEntry>
        {
            /// <summary>
            /// Names must match the noun table's header row exactly. An unmatched name leaves its
            /// property at its default, since the loader turns off header validation and
            /// missing-field errors.
            /// </summary>
            public NounEntryMap()
            {
                Map(m => m.Bare).Name("bare");
                Map(m => m.Accented).Name("accented");
                Map(m => m.TranslationsEn).Name("translations_en");
                Map(m => m.TranslationsDe).Name("translations_de");
                Map(m => m.Gender).Name("gender");
                Map(m => m.Partner).Name("partner");
                Map(m => m.Animate).Name("animate");
                Map(m => m.Indeclinable).Name("indeclinable");
                Map(m => m.SgOnly).Name("sg_only");
                Map(m => m.PlOnly).Name("pl_only");
                Map(m => m.SgNom).Name("sg_nom");
                Map(m => m.SgGen).Name("sg_gen");
                Map(m => m.SgDat).Name("sg_dat");
                Map(m => m.SgAcc).Name("sg_acc");
                Map(m => m.SgInst).Name("sg_inst");
                Map(m => m.SgPrep).Name("sg_prep");
                Map(m => m.PlNom).Name("pl_nom");
                Map(m => m.PlGen).Name("pl_gen");
                Map(m => m.PlDat).Name("pl_dat");
                Map(m => m.PlAcc).Name("pl_acc");
                Map(m => m.PlInst).Name("pl_inst");
                Map(m => m.PlPrep).Name("pl_prep");
            }
        }

        /// <summary>
        /// Maps AdjectiveEntry to CSV columns.
        /// </summary>
        private sealed class AdjectiveEntryMap : CsvHelper.Configuration.ClassMap<AdjectiveEntry>
        {
            /// <summary>
            /// Binds the adjective table by header name in the same way; the same defaulting
            /// applies to unmatched names.
            /// </summary>
            public AdjectiveEntryMap()
            {
                Map(m => m.Bare).Name("bare");
                Map(m => m.Accented).Name("accented");
                Map(m => m.TranslationsEn).Name("translations_en");
                Map(m => m.TranslationsDe).Name("translations_de");
                Map(m => m.Comparative).Name("comparative");
                Map(m => m.Superlative).Name("superlative");
                Map(m => m.ShortM).Name("short_m");
                Map(m => m.ShortF).Name("short_f");
                Map(m => m.ShortN).Name("short_n");
                Map(m => m.ShortPl).Name("short_pl");
                Map(m => m.DeclMNom).Name("decl_m_nom");
                Map(m => m.DeclMGen).Name("decl_m_gen");
                Map(m => m.DeclMDat).Name("decl_m_dat");
                Map(m => m.DeclMAcc).Name("decl_m_acc");
                Map(m => m.DeclMInst).Name("decl_m_inst");
                Map(m => m.DeclMPrep).Name("decl_m_prep");
                Map(m => m.DeclFNom).Name("decl_f_nom");
                Map(m => m.DeclFGen).Name("decl_f_gen");
                Map(m => m.DeclFDat).Name("decl_f_dat");
                Map(m => m.DeclFAcc).Name("decl_f_acc");
                Map(m => m.DeclFInst).Name("decl_f_inst");
                Map(m => m.DeclFPrep).Name("decl_f_prep");
                Map(m => m.DeclNNom).Name("decl_n_nom");
                Map(m => m.DeclNGen).Name("decl_n_gen");
                Map(m => m.DeclNDat).Name("decl_n_dat");
                Map(m => m.DeclNAcc).Name("decl_n_acc");
                Map(m => m.DeclNInst).Name("decl_n_inst");
                Map(m => m.DeclNPrep).Name("decl_n_prep");
                Map(m => m.DeclPlNom).Name("decl_pl_nom");
                Map(m => m.DeclPlGen).Name("decl_pl_gen");
                Map(m => m.DeclPlDat).Name("decl_pl_dat");
                Map(m => m.DeclPlAcc).Name("decl_pl_acc");
                Map(m => m.DeclPlInst).Name("decl_pl_inst");
                Map(m => m.DeclPlPrep).Name("decl_pl_prep");
            }
        }
    }
}
