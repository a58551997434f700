/*
 * Loads a table of French verb conjugations from a CSV embedded in the assembly and answers
 * conjugation queries from it. The constructor reads the rows through CsvHelper into
 * FrenchVerbCsvRow objects, and ProcessVerbData turns each one into a FrenchVerbEntry keyed by
 * infinitive. The set of valid mood/tense pairs is filled as a side effect of that load, so it is
 * complete only once construction has finished. ConjugateVerb answers simple tenses by direct
 * table lookup. It builds compound tenses from the stored avoir or être entry plus the past
 * participle, and adds reflexive pronouns with elision. The reverse helpers scan every stored form
 * to map a word back to its infinitive or to find a verb at the end of a phrase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System.Globalization;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.VerbConjugation;

namespace Matrix.Shared.Utility.VerbConjugation;

/// <summary>
/// Data is loaded once in the constructor and afterwards only read, with one exception:
/// ConjugateVerb overwrites empty person forms in stored tables with the placeholder. Unknown input
/// comes back as the base class's ToDisplayWhenNotConjugatable rather than as an exception.
/// </summary>
public class FrenchVerbConjugator : VerbConjugatorBase {
    // Data structures for verb conjugations
    // Main dictionary: infinitive -> verb entry
    private readonly Dictionary<string, FrenchVerbEntry> _verbDictionary;

    // Auxiliary verbs
    private FrenchVerbEntry _avoirVerb;
    /// <summary>
    /// _avoirVerb and _etreVerb point at the dictionary entries for the two auxiliaries, so
    /// compound tenses can conjugate them without a lookup. Each stays null if the CSV has no row
    /// for it, and ConjugateCompoundTense then returns the placeholder.
    /// </summary>
    private FrenchVerbEntry _etreVerb;

    // Valid moods and tenses - initialized in the constructor
    protected override HashSet<MoodAndTense> ValidMoodsAndTenses { get; }

    // Valid moods - lowercase for consistency
    protected override HashSet<string> ValidMoods { get; } = new(
        StringComparer.OrdinalIgnoreCase
    ) {
        "indicatif",
        "subjonctif",
        "impératif",
        "infinitif",
        "participe",
        "gérondif"
    };

    /// <summary>
    /// Compared case-insensitively, like ValidMoods. These sets hold names on their own. The pairs
    /// ConjugateVerb can actually answer are in ValidMoodsAndTenses, which is built from the loaded
    /// data.
    /// </summary>
    protected override HashSet<string> ValidTenses { get; } = new(
        StringComparer.OrdinalIgnoreCase
    ) {
        "présent",
        "imparfait",
        "passé simple",
        "futur",
        "conditionnel",
        "passé composé",
        "plus-que-parfait",
        "passé antérieur",
        "futur antérieur",
        "conditionnel passé"
    };

    /// <summary>
    /// Order matters here. Both collections must exist before LoadVerbData runs, because each
    /// AddConjugation call writes into ValidMoodsAndTenses. A missing or unreadable resource makes
    /// the constructor throw InvalidOperationException.
    /// </summary>
    public FrenchVerbConjugator() {
        // With the ignore-case comparer, 'Avoir' and 'avoir' reach the same key even where a
        // caller skips lowercasing.
        _verbDictionary = new Dictionary<string, FrenchVerbEntry>(StringComparer.OrdinalIgnoreCase);
        ValidMoodsAndTenses = new HashSet<MoodAndTense>();
        // Loading is synchronous, so every new instance rereads and parses the whole embedded CSV.
        LoadVerbData();
    }

    // Class representing the CSV structure
    private class FrenchVerbCsvRow {
        /// <summary>
        /// One property per CSV column, filled through FrenchVerbCsvRowMap. A column absent from
        /// the file leaves its property null instead of failing the row, because the reader
        /// configuration switches off missing-field errors.
        /// </summary>
        public string Infinitive { get; set; }
        public string Gerund { get; set; }
        public string PresentParticiple { get; set; }
        public string PastParticiple { get; set; }
        /// <summary>
        /// Raw text of the 'compound verb' column. GetAuxiliaryVerb splits it on ';' to choose
        /// between avoir and être.
        /// </summary>
        public string CompoundVerb { get; set; }

        // Indicative Present
        public string IndicativePresentFirstSingular { get; set; }
        public string IndicativePresentSecondSingular { get; set; }
        public string IndicativePresentThirdSingular { get; set; }
        public string IndicativePresentFirstPlural { get; set; }
        public string IndicativePresentSecondPlural { get; set; }
        public string IndicativePresentThirdPlural { get; set; }

        // Indicative Imperfect
        public string IndicativeImperfectFirstSingular { get; set; }
        public string IndicativeImperfectSecondSingular { get; set; }
        public string IndicativeImperfectThirdSingular { get; set; }
        public string IndicativeImperfectFirstPlural { get; set; }
        public string IndicativeImperfectSecondPlural { get; set; }
        public string IndicativeImperfectThirdPlural { get; set; }

        // Indicative Past Historic
        public string IndicativePastHistoricFirstSingular { get; set; }
        public string IndicativePastHistoricSecondSingular { get; set; }
        public string IndicativePastHistoricThirdSingular { get; set; }
        public string IndicativePastHistoricFirstPlural { get; set; }
        public string IndicativePastHistoricSecondPlural { get; set; }
        public string IndicativePastHistoricThirdPlural { get; set; }

        // Indicative Future
        public string IndicativeFutureFirstSingular { get; set; }
        public string IndicativeFutureSecondSingular { get; set; }
        public string IndicativeFutureThirdSingular { get; set; }
        public string IndicativeFutureFirstPlural { get; set; }
        public string IndicativeFutureSecondPlural { get; set; }
        public string IndicativeFutureThirdPlural { get; set; }

        // Indicative Conditional
        public string IndicativeConditionalFirstSingular { get; set; }
        public string IndicativeConditionalSecondSingular { get; set; }
        public string IndicativeConditionalThirdSingular { get; set; }
        public string IndicativeConditionalFirstPlural { get; set; }
        public string IndicativeConditionalSecondPlural { get; set; }
        public string IndicativeConditionalThirdPlural { get; set; }

        // Subjunctive Present
        public string SubjunctivePresentFirstSingular { get; set; }
        public string SubjunctivePresentSecondSingular { get; set; }
        public string SubjunctivePresentThirdSingular { get; set; }
        public string SubjunctivePresentFirstPlural { get; set; }
        public string SubjunctivePresentSecondPlural { get; set; }
        public string SubjunctivePresentThirdPlural { get; set; }
        
        // Subjunctive Imperfect
        public string SubjunctiveImperfectFirstSingular { get; set; }
        public string SubjunctiveImperfectSecondSingular { get; set; }
        public string SubjunctiveImperfectThirdSingular { get; set; }
        public string SubjunctiveImperfectFirstPlural { get; set; }
        public string SubjunctiveImperfectSecondPlural { get; set; }
        public string SubjunctiveImperfectThirdPlural { get; set; }

        // Imperative
        public string ImperativeFirstSingular { get; set; }
        public string ImperativeSecondSingular { get; set; }
        public string ImperativeThirdSingular { get; set; }
        public string ImperativeFirstPlural { get; set; }
        public string ImperativeSecondPlural { get; set; }
        public string ImperativeThirdPlural { get; set; }
    }

    // Sealed class for CSV mapping
    private sealed class FrenchVerbCsvRowMap : ClassMap<FrenchVerbCsvRow> {
        /// <summary>
        /// Header names follow the pattern mood|tense|person. The reader configuration sets
        /// HeaderValidated to null, so a header absent from the file does not stop loading.
        /// </summary>
        public FrenchVerbCsvRowMap() {
            // Map each property by name to the actual header from the CSV
            Map(m => m.Infinitive).Name("infinitive");
            Map(m => m.Gerund).Name("gerund");
            Map(m => m.PresentParticiple).Name("present participle");
            Map(m => m.PastParticiple).Name("past participle");
            Map(m => m.CompoundVerb).Name("compound verb");

            // Indicative Present
            Map(m => m.IndicativePresentFirstSingular).Name("indicative|present|first person singular");
            Map(m => m.IndicativePresentSecondSingular).Name("indicative|present|second person singular");
            Map(m => m.IndicativePresentThirdSingular).Name("indicative|present|third person singular");
            Map(m => m.IndicativePresentFirstPlural).Name("indicative|present|first person plural");
            Map(m => m.IndicativePresentSecondPlural).Name("indicative|present|second person plural");
            Map(m => m.IndicativePresentThirdPlural).Name("indicative|present|third person plural");

            // Indicative Imperfect
            Map(m => m.IndicativeImperfectFirstSingular).Name("indicative|imperfect|first person singular");
            Map(m => m.IndicativeImperfectSecondSingular).Name("indicative|imperfect|second person singular");
            Map(m => m.IndicativeImperfectThirdSingular).Name("indicative|imperfect|third person singular");
            Map(m => m.IndicativeImperfectFirstPlural).Name("indicative|imperfect|first person plural");
            Map(m => m.IndicativeImperfectSecondPlural).Name("indicative|imperfect|second person plural");
            Map(m => m.IndicativeImperfectThirdPlural).Name("indicative|imperfect|third person plural");

            // Indicative Past Historic
            Map(m => m.IndicativePastHistoricFirstSingular).Name("indicative|past historic|first person singular");
            Map(m => m.IndicativePastHistoricSecondSingular).Name("indicative|past historic|second person singular");
            Map(m => m.IndicativePastHistoricThirdSingular).Name("indicative|past historic|third person singular");
            Map(m => m.IndicativePastHistoricFirstPlural).Name("indicative|past historic|first person plural");
            Map(m => m.IndicativePastHistoricSecondPlural).Name("indicative|past historic|second person plural");
            Map(m => m.IndicativePastHistoricThirdPlural).Name("indicative|past historic|third person plural");

            // Indicative Future
            Map(m => m.IndicativeFutureFirstSingular).Name("indicative|future|first person singular");
            Map(m => m.IndicativeFutureSecondSingular).Name("indicative|future|second person singular");
            Map(m => m.IndicativeFutureThirdSingular).Name("indicative|future|third person singular");
            Map(m => m.IndicativeFutureFirstPlural).Name("indicative|future|first person plural");
            Map(m => m.IndicativeFutureSecondPlural).Name("indicative|future|second person plural");
            Map(m => m.IndicativeFutureThirdPlural).Name("indicative|future|third person plural");

            // Indicative Conditional
            Map(m => m.IndicativeConditionalFirstSingular).Name("indicative|conditional|first person singular");
            Map(m => m.IndicativeConditionalSecondSingular).Name("indicative|conditional|second person singular");
            Map(m => m.IndicativeConditionalThirdSingular).Name("indicative|conditional|third person singular");
            Map(m => m.IndicativeConditionalFirstPlural).Name("indicative|conditional|first person plural");
            Map(m => m.IndicativeConditionalSecondPlural).Name("indicative|conditional|second person plural");
            Map(m => m.IndicativeConditionalThirdPlural).Name("indicative|conditional|third person plural");

            // Subjunctive Present
            Map(m => m.SubjunctivePresentFirstSingular).Name("subjunctive|present|first person singular");
            Map(m => m.SubjunctivePresentSecondSingular).Name("subjunctive|present|second person singular");
            Map(m => m.SubjunctivePresentThirdSingular).Name("subjunctive|present|third person singular");
            Map(m => m.SubjunctivePresentFirstPlural).Name("subjunctive|present|first person plural");
            Map(m => m.SubjunctivePresentSecondPlural).Name("subjunctive|present|second person plural");
            Map(m => m.SubjunctivePresentThirdPlural).Name("subjunctive|present|third person plural");
            
            // Subjunctive Imperfect
            Map(m => m.SubjunctiveImperfectFirstSingular).Name("subjunctive|imperfect|first person singular");
            Map(m => m.SubjunctiveImperfectSecondSingular).Name("subjunctive|imperfect|second person singular");
            Map(m => m.SubjunctiveImperfectThirdSingular).Name("subjunctive|imperfect|third person singular");
            Map(m => m.SubjunctiveImperfectFirstPlural).Name("subjunctive|imperfect|first person plural");
            Map(m => m.SubjunctiveImperfectSecondPlural).Name("subjunctive|imperfect|second person plural");
            Map(m => m.SubjunctiveImperfectThirdPlural).Name("subjunctive|imperfect|third person plural");

            // Imperative
            Map(m => m.ImperativeFirstSingular).Name("imperative|first person singular");
            Map(m => m.ImperativeSecondSingular).Name("imperative|second person singular");
            Map(m => m.ImperativeThirdSingular).Name("imperative|third person singular");
            Map(m => m.ImperativeFirstPlural).Name("imperative|first person plural");
            Map(m => m.ImperativeSecondPlural).Name("imperative|second person plural");
            Map(m => m.ImperativeThirdPlural).Name("imperative|third person plural");
        }
    }

    /// <summary>
    /// Reads the embedded CSV into rows and hands them to ProcessVerbData. Any exception outside
    /// the per-row catch is wrapped in InvalidOperationException, including the missing-resource
    /// case, so callers see a single failure type.
    /// </summary>
    private void LoadVerbData() {
        try {
            // Get the embedded resource from the executing assembly
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "Matrix.Resources.TextGeneration.french_verbs_extended.csv";
            // GetManifestResourceStream gives null when no resource has exactly this name, and the
            // check below turns that into FileNotFoundException.
            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null) {
                throw new FileNotFoundException("Embedded resource " + resourceName + " not found.");
            }
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            // With the header, missing-field and bad-data callbacks set to null, rows with absent
            // columns or stray quotes still load with whatever fields parsed. Trimming strips
            // spaces around each field, and a doubled quote inside a quoted field reads as one
            // quote.
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) {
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
            });

            // Register the class map before reading any records
            csv.Context.RegisterClassMap<FrenchVerbCsvRowMap>();

            // Read all records using the mapping
            var records = new List<FrenchVerbCsvRow>();
            // The class map is registered before the first Read, so GetRecord binds columns by the
            // header names in FrenchVerbCsvRowMap rather than by property names.
            while (csv.Read()) {
                try {
                    // A row that throws during conversion is dropped and reading continues, so one
                    // malformed line loses only that verb.
                    var record = csv.GetRecord<FrenchVerbCsvRow>();
                    if (record != null) {
                        records.Add(record);
                    }
                }
                catch (Exception) {
                    // If we can't parse a record, skip it
                    continue;
                }
            }

            // Only rows that converted successfully reach processing.
            ProcessVerbData(records);
        }
        catch (Exception ex) {
            // The original failure is kept as the inner exception.
            throw new InvalidOperationException("Failed to load French verb data", ex);
        }
    }

    /// <summary>
    /// Converts each parsed row into a FrenchVerbEntry holding eight simple mood/tense tables of
    /// six person forms each, and registers every stored pair as valid. Rows with a blank
    /// infinitive are skipped. The dictionary key is the lowercased infinitive and assignment
    /// overwrites, so a later row with the same infinitive replaces an earlier one. Compound tenses
    /// and the special moods are registered once, after the loop.
    /// </summary>
    private void ProcessVerbData(List<FrenchVerbCsvRow> records) {
        foreach (var row in records) {
            // Skip empty rows
            if (string.IsNullOrWhiteSpace(row.Infinitive))
                continue;
                
            // Create the verb entry
            var entry = new FrenchVerbEntry {
                Infinitive = row.Infinitive,
                Gerund = row.Gerund,
                PresentParticiple = row.PresentParticiple,
                PastParticiple = row.PastParticiple,
                CompoundVerb = row.CompoundVerb
            };
            
            // INDICATIF
            // Présent
            AddConjugation(entry, "indicatif", "présent", new PersonConjugations {
                Form1s = row.IndicativePresentFirstSingular,
                Form2s = row.IndicativePresentSecondSingular,
                Form3s = row.IndicativePresentThirdSingular,
                Form1p = row.IndicativePresentFirstPlural,
                Form2p = row.IndicativePresentSecondPlural,
                Form3p = row.IndicativePresentThirdPlural
            });
            
            // Imparfait
            AddConjugation(entry, "indicatif", "imparfait", new PersonConjugations {
                Form1s = row.IndicativeImperfectFirstSingular,
                Form2s = row.IndicativeImperfectSecondSingular,
                Form3s = row.IndicativeImperfectThirdSingular,
                Form1p = row.IndicativeImperfectFirstPlural,
                Form2p = row.IndicativeImperfectSecondPlural,
                Form3p = row.IndicativeImperfectThirdPlural
            });
            
            // Passé simple
            AddConjugation(entry, "indicatif", "passé simple", new PersonConjugations {
                Form1s = row.IndicativePastHistoricFirstSingular,
                Form2s = row.IndicativePastHistoricSecondSingular,
                Form3s = row.IndicativePastHistoricThirdSingular,
                Form1p = row.IndicativePastHistoricFirstPlural,
                Form2p = row.IndicativePastHistoricSecondPlural,
                Form3p = row.IndicativePastHistoricThirdPlural
            });
            
            // Futur
            AddConjugation(entry, "indicatif", "futur", new PersonConjugations {
                Form1s = row.IndicativeFutureFirstSingular,
                Form2s = row.IndicativeFutureSecondSingular,
                Form3s = row.IndicativeFutureThirdSingular,
                Form1p = row.IndicativeFutureFirstPlural,
                Form2p = row.IndicativeFutureSecondPlural,
                Form3p = row.IndicativeFutureThirdPlural
            });
            
            // Conditionnel
            AddConjugation(entry, "indicatif", "conditionnel", new PersonConjugations {
                Form1s = row.IndicativeConditionalFirstSingular,
                Form2s = row.IndicativeConditionalSecondSingular,
                Form3s = row.IndicativeConditionalThirdSingular,
                Form1p = row.IndicativeConditionalFirstPlural,
                Form2p = row.IndicativeConditionalSecondPlural,
                Form3p = row.IndicativeConditionalThirdPlural
            });
            
            // SUBJONCTIF
            // Présent
            AddConjugation(entry, "subjonctif", "présent", new PersonConjugations {
                Form1s = row.SubjunctivePresentFirstSingular,
                Form2s = row.SubjunctivePresentSecondSingular,
                Form3s = row.SubjunctivePresentThirdSingular,
                Form1p = row.SubjunctivePresentFirstPlural,
                Form2p = row.SubjunctivePresentSecondPlural,
                Form3p = row.SubjunctivePresentThirdPlural
            });
            
            // Imparfait
            AddConjugation(entry, "subjonctif", "imparfait", new PersonConjugations {
                Form1s = row.SubjunctiveImperfectFirstSingular,
                Form2s = row.SubjunctiveImperfectSecondSingular,
                Form3s = row.SubjunctiveImperfectThirdSingular,
                Form1p = row.SubjunctiveImperfectFirstPlural,
                Form2p = row.SubjunctiveImperfectSecondPlural,
                Form3p = row.SubjunctiveImperfectThirdPlural
            });
            
            // IMPÉRATIF
            // Présent
            AddConjugation(entry, "impératif", "présent", new PersonConjugations {
                Form1s = row.ImperativeFirstSingular,
                Form2s = row.ImperativeSecondSingular,
                Form3s = row.ImperativeThirdSingular,
                Form1p = row.ImperativeFirstPlural,
                Form2p = row.ImperativeSecondPlural,
                Form3p = row.ImperativeThirdPlural
            });
            
            // INFINITIF, PARTICIPE and GÉRONDIF have no conjugated tenses;
            // they're handled specially in ConjugateVerb
            
            // Add to dictionary
            _verbDictionary[row.Infinitive.ToLower()] = entry;
            
            // Track auxiliary verbs
            if (row.Infinitive.ToLower() == "avoir") {
                // The auxiliary references are set in the same loop, so if the file repeats avoir
                // or être, the last row wins, just as in the dictionary.
                _avoirVerb = entry;
            } else if (row.Infinitive.ToLower() == "être") {
                _etreVerb = entry;
            }
        }
        
        // Add compound tenses (passé composé, plus-que-parfait, etc.)
        AddCompoundTenses();
    }
    
    /// <summary>
    /// Stores one person table under the (mood, tense) key and records that pair as valid. Storing
    /// the same key again on one entry replaces the earlier table.
    /// </summary>
    private void AddConjugation(FrenchVerbEntry entry, string mood, string tense, PersonConjugations conjugations) {
        var key = new MoodAndTense(mood, tense);
        entry.Conjugations[key] = conjugations;
        // ValidMoodsAndTenses is a set, so each verb row adding the same pair keeps one copy.
        ValidMoodsAndTenses.Add(key);
    }
    
    /// <summary>
    /// Registers pairs that have no stored table. Compound tenses are answered by
    /// ConjugateCompoundTense from an auxiliary. The infinitive, participle and gerund are answered
    /// from single fields of the entry. Without these lines GetValidMoodsAndTenses would leave
    /// these pairs out, although ConjugateVerb would still answer them.
    /// </summary>
    private void AddCompoundTenses() {
        // Add the compound tenses to valid mood/tense combinations
        ValidMoodsAndTenses.Add(new MoodAndTense("indicatif", "passé composé"));
        ValidMoodsAndTenses.Add(new MoodAndTense("indicatif", "plus-que-parfait"));
        ValidMoodsAndTenses.Add(new MoodAndTense("indicatif", "passé antérieur"));
        ValidMoodsAndTenses.Add(new MoodAndTense("indicatif", "futur antérieur"));
        ValidMoodsAndTenses.Add(new MoodAndTense("indicatif", "conditionnel passé"));
        // Subjonctif passé and subjonctif plus-que-parfait reach ConjugateCompoundTense with mood
        // 'subjonctif'. The auxiliary is then taken from its subjonctif présent or subjonctif
        // imparfait table.
        ValidMoodsAndTenses.Add(new MoodAndTense("subjonctif", "passé"));
        ValidMoodsAndTenses.Add(new MoodAndTense("subjonctif", "plus-que-parfait"));
        
        // Add special moods without conjugated tenses
        ValidMoodsAndTenses.Add(new MoodAndTense("infinitif", "présent"));
        ValidMoodsAndTenses.Add(new MoodAndTense("participe", "présent"));
        ValidMoodsAndTenses.Add(new MoodAndTense("participe", "passé"));
        ValidMoodsAndTenses.Add(new MoodAndTense("gérondif", "présent"));
    }

    public override HashSet<MoodAndTense> GetValidMoodsAndTenses() {
        // Returns a copy, so a caller that adds or removes pairs cannot change what this instance
        // reports.
        return new HashSet<MoodAndTense>(ValidMoodsAndTenses);
    }

    /// <summary>
    /// ConjugateVerb answers this pair with the stored infinitive, whatever persona is passed,
    /// prefixed with 'se ' for reflexive input.
    /// </summary>
    public override MoodAndTense GetDefaultMoodAndTense() {
        // French default is infinitive (present)
        return new MoodAndTense("infinitif", "présent");
    }
    
    public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender) {
        // Unpacks the pair and defers to the string overload, so both overloads behave the same.
        return ConjugateVerb(infinitiveVerb, moodAndTense.Mood, moodAndTense.Tense, persona, gender);
    }

    /// <summary>
    /// Steps run in this order: blank check, reflexive prefix removal, exact infinitive lookup, the
    /// infinitif, gérondif and participe branches, compound tenses, and only then a direct table
    /// lookup. The gender argument is accepted, but no branch here reads it, and participles are
    /// returned exactly as stored.
    /// </summary>
    public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender) {
        if (string.IsNullOrWhiteSpace(infinitiveVerb)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Handle reflexive verbs that might start with "se" or "s'"
        infinitiveVerb = infinitiveVerb.Trim();
        // Only 'se ' with a space or "s'" marks a reflexive verb. Example: 'se laver' drops three
        // characters to give 'laver', and "s'asseoir" drops two to give 'asseoir'.
        var isReflexive = infinitiveVerb.StartsWith("se ", StringComparison.OrdinalIgnoreCase) || 
                         infinitiveVerb.StartsWith("s'", StringComparison.OrdinalIgnoreCase);
        
        // Extract base verb without the reflexive pronoun
        var baseVerb = isReflexive
            ? (infinitiveVerb.StartsWith("se ", StringComparison.OrdinalIgnoreCase) 
                ? infinitiveVerb.Substring(3) 
                : infinitiveVerb.Substring(2))
            : infinitiveVerb;
        
        // Find the verb in our dictionary
        var verb = FindVerb(baseVerb);
        // Lookup is by exact infinitive only, so a conjugated form passed in yields the
        // placeholder.
        if (verb == null) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // A null mood or tense becomes empty, which matches no branch below and no stored key, so
        // the result is the placeholder.
        mood = mood?.ToLower() ?? "";
        tense = tense?.ToLower() ?? "";
        
        // Handle non-conjugated forms
        if (mood == "infinitif") {
            // Infinitive is never gender-specific
            return isReflexive ? $"se {verb.Infinitive}" : verb.Infinitive;
        }
        
        // A reflexive gerund is prefixed with 'se ' without elision. A missing gerund returns the
        // placeholder in both cases.
        if (mood == "gérondif") {
            if (isReflexive && !string.IsNullOrWhiteSpace(verb.Gerund)) {
                return $"se {verb.Gerund}";
            }
            return verb.Gerund ?? ToDisplayWhenNotConjugatable;
        }
        
        // Participles ignore persona and the reflexive flag. A participe with any other tense ends
        // in the placeholder, because no stored table has mood participe.
        if (mood == "participe") {
            // Direct participle access returns the base form
            if (tense == "présent") {
                return verb.PresentParticiple ?? ToDisplayWhenNotConjugatable;
            }
            if (tense == "passé") {
                return verb.PastParticiple ?? ToDisplayWhenNotConjugatable;
            }
        }
        
        // Handle compound tenses
        if (IsCompoundTense(tense)) {
            // IsCompoundTense also counts plain 'passé' as compound. Participe passé has already
            // returned above, so here 'passé' covers subjonctif passé and any other mood paired
            // with it.
            return ConjugateCompoundTense(verb, mood, tense, persona, isReflexive);
        }
        
        var key = new MoodAndTense(mood, tense);
        // A pair the CSV row did not supply returns the placeholder, for example impératif with
        // any tense other than présent.
        if (!verb.Conjugations.TryGetValue(key, out var personConjugations)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // With no persona, the first-person singular form is returned bare. No reflexive pronoun
        // is added even for reflexive input, and an empty stored form comes back as an empty
        // string.
        if (persona == null) {
            return personConjugations.Form1s ?? ToDisplayWhenNotConjugatable;
        }
        
        // Fill in any blank conjugations with ToDisplayWhenNotConjugatable
        if (personConjugations.Form1s == "") personConjugations.Form1s = ToDisplayWhenNotConjugatable;
        // PersonConjugations is a class held by the entry, so these writes change the stored table
        // itself. After the first call with a persona, empty forms read as the placeholder for
        // every later caller, including IsFormOfVerb.
        if (personConjugations.Form2s == "") personConjugations.Form2s = ToDisplayWhenNotConjugatable;
        if (personConjugations.Form3s == "") personConjugations.Form3s = ToDisplayWhenNotConjugatable;
        if (personConjugations.Form1p == "") personConjugations.Form1p = ToDisplayWhenNotConjugatable;
        if (personConjugations.Form2p == "") personConjugations.Form2p = ToDisplayWhenNotConjugatable;
        if (personConjugations.Form3p == "") personConjugations.Form3p = ToDisplayWhenNotConjugatable;
        
        // A Persona value outside the six listed falls back to the first-person singular form. The
        // ?? fallbacks cover forms left null by a missing column.
        var conjugatedForm = persona.Value switch {
            Persona.FirstSingular => personConjugations.Form1s ?? ToDisplayWhenNotConjugatable,
            Persona.SecondSingular => personConjugations.Form2s ?? ToDisplayWhenNotConjugatable,
            Persona.ThirdSingular => personConjugations.Form3s ?? ToDisplayWhenNotConjugatable,
            Persona.FirstPlural => personConjugations.Form1p ?? ToDisplayWhenNotConjugatable,
            Persona.SecondPlural => personConjugations.Form2p ?? ToDisplayWhenNotConjugatable,
            Persona.ThirdPlural => personConjugations.Form3p ?? ToDisplayWhenNotConjugatable,
            _ => personConjugations.Form1s ?? ToDisplayWhenNotConjugatable
        };
        
        // Add reflexive pronoun if needed
        if (isReflexive && !string.IsNullOrWhiteSpace(conjugatedForm) && conjugatedForm != ToDisplayWhenNotConjugatable) {
            // For imperative, the reflexive pronoun comes AFTER the verb
            if (mood == "impératif") {
                // Example: 'se lever' in impératif présent with SecondPlural gives the stored
                // form, a hyphen, then 'vous'. Personas without an imperative pronoun of their own
                // get 'toi'.
                var pronoun = GetImperativeReflexivePronoun(persona.Value);
                conjugatedForm = $"{conjugatedForm}-{pronoun}";
            } else {
                // Example: for ThirdPlural the pronoun is 'se'. If the stored form begins with
                // 'a', ApplyElision turns it into "s'", and the next line joins it without a
                // space. For FirstPlural, 'nous' never elides and is followed by a space.
                var reflexivePronoun = GetReflexivePronoun(persona.Value);
                
                // Apply elision if the verb starts with a vowel sound
                reflexivePronoun = ApplyElision(reflexivePronoun, conjugatedForm);
                
                // A pronoun ending in an apostrophe is attached directly to the verb; any other
                // pronoun is separated by one space.
                conjugatedForm = $"{reflexivePronoun}{(reflexivePronoun.EndsWith("'") ? "" : " ")}{conjugatedForm}";
            }
        }
        
        return conjugatedForm;
    }

    /// <summary>
    /// Exact match against six names after lowercasing. A spelling such as 'plus que parfait'
    /// counts as simple and then fails the table lookup.
    /// </summary>
    private bool IsCompoundTense(string tense) {
        // Special handling for "passé" - it can refer to a mood/tense combo as well
        var compoundTenses = new string[] {
            "passé composé", "plus-que-parfait", "passé antérieur", 
            "futur antérieur", "conditionnel passé", "passé"
        };
        return compoundTenses.Contains(tense.ToLower());
    }
    
    /// <summary>
    /// Picks the auxiliary's tense from the compound name. The mood is kept unchanged, so
    /// subjonctif plus-que-parfait reads the auxiliary's subjonctif imparfait table. Unknown names
    /// fall back to présent.
    /// </summary>
    private string GetBaseTenseForCompound(string compoundTense) {
        // Map compound tense to the tense needed for the auxiliary bit
        return compoundTense.ToLower() switch {
            "passé composé" => "présent",
            "plus-que-parfait" => "imparfait",
            "passé antérieur" => "passé simple",
            "futur antérieur" => "futur",
            "conditionnel passé" => "conditionnel",
            "passé" => "présent",
            _ => "présent"
        };
    }

    /// <summary>
    /// Builds auxiliary plus past participle, with the reflexive pronoun in front when needed. It
    /// returns the placeholder in four cases: the verb has no past participle, no auxiliary entry
    /// was loaded, the auxiliary lacks a (mood, base tense) table, or the chosen person form is
    /// blank. The participle is used as stored, with no agreement for gender or number.
    /// </summary>
    private string ConjugateCompoundTense(FrenchVerbEntry verb, string mood, string tense, Persona? persona, bool isReflexive = false) {
        if (string.IsNullOrWhiteSpace(verb.PastParticiple)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Determine which auxiliary verb to use
        var auxiliaryVerb = GetAuxiliaryVerb(verb, isReflexive);
        
        // GetAuxiliaryVerb returns null when the CSV supplied no row for the auxiliary it picks.
        if (auxiliaryVerb == null) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Determine the base tense needed
        var baseTense = GetBaseTenseForCompound(tense);
        // Example: mood 'indicatif' with tense 'futur antérieur' gives the key (indicatif, futur).
        // ThirdSingular then yields the auxiliary's stored futur third-person singular form, a
        // space, and the participle.
        var key = new MoodAndTense(mood, baseTense);
        
        if (!auxiliaryVerb.Conjugations.TryGetValue(key, out var auxiliaryConjugations)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Get the conjugated auxiliary based on persona
        string auxiliaryForm;
        // With no persona, the auxiliary's first-person singular form is used without the blank
        // check applied further down. A reflexive verb gets 'me', which elides to "m'" when that
        // auxiliary form begins with a vowel.
        if (persona == null) {
            // If no persona specified, use first person singular
            if (isReflexive) {
                // For reflexive verbs without persona, use "me" with "suis/ai/étais/etc"
                var pronoun = ApplyElision("me", auxiliaryConjugations.Form1s);
                return $"{pronoun}{(pronoun.EndsWith("'") ? "" : " ")}{auxiliaryConjugations.Form1s} {verb.PastParticiple}";
            }
            return $"{auxiliaryConjugations.Form1s} {verb.PastParticiple}";
        }
        
        // Same persona mapping as in ConjugateVerb; any other value uses the first-person singular
        // form.
        auxiliaryForm = persona switch {
            Persona.FirstSingular => auxiliaryConjugations.Form1s,
            Persona.SecondSingular => auxiliaryConjugations.Form2s,
            Persona.ThirdSingular => auxiliaryConjugations.Form3s,
            Persona.FirstPlural => auxiliaryConjugations.Form1p,
            Persona.SecondPlural => auxiliaryConjugations.Form2p,
            Persona.ThirdPlural => auxiliaryConjugations.Form3p,
            _ => auxiliaryConjugations.Form1s
        };
        
        if (string.IsNullOrWhiteSpace(auxiliaryForm)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Combine auxiliary + participle
        if (isReflexive) {
            // Add reflexive pronoun: "je me suis lavé", "tu t'es lavé", "il s'est lavé"
            var pronoun = GetReflexivePronoun(persona.Value);
            // Example: 'se laver' in passé composé with SecondSingular takes the pronoun 'te'. If
            // the auxiliary form begins with 'e', this returns "t'", which is attached to the
            // auxiliary without a space and followed by the participle.
            pronoun = ApplyElision(pronoun, auxiliaryForm);
            return $"{pronoun}{(pronoun.EndsWith("'") ? "" : " ")}{auxiliaryForm} {verb.PastParticiple}";
        }
        return $"{auxiliaryForm} {verb.PastParticiple}";
    }

    /// <summary>
    /// Reflexive input always gets être, whatever the entry's compound field says. Otherwise a
    /// blank field, or a list with no exact 'être' item, gives avoir. Items are lowercased but not
    /// trimmed, so ' être' with a leading space does not match.
    /// </summary>
    private FrenchVerbEntry GetAuxiliaryVerb(FrenchVerbEntry verb, bool isReflexive = false) {
        // Reflexive verbs ALWAYS use être as their auxiliary
        if (isReflexive) {
            return _etreVerb;
        }
        
        // For non-reflexive verbs, check if this verb uses être or avoir
        if (string.IsNullOrWhiteSpace(verb.CompoundVerb)) {
            // Default to avoir
            return _avoirVerb;
        }
        
        // Check the compound verb field - it may hold several values separated by ';'
        var compoundItems = verb.CompoundVerb.ToLower().Split(';');
        
        // If it contains "être", use être as auxiliary
        if (compoundItems.Contains("être")) {
            return _etreVerb;
        }
        
        // Default to avoir (for "avoir" or any other value)
        return _avoirVerb;
    }

    /// <summary>
    /// Maps a single word, optionally preceded by one pronoun, back to a stored infinitive. It
    /// first strips one leading pronoun, then tries the rest as an infinitive, then scans every
    /// entry's forms. If nothing matches, the trimmed, lowercased input is returned rather than the
    /// placeholder.
    /// </summary>
    public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb) {
        if (string.IsNullOrWhiteSpace(conjugatedVerb)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        conjugatedVerb = conjugatedVerb.Trim().ToLower();
        
        // Check for reflexive pronouns and compound tenses
        bool hasReflexive = false;
        string baseVerb = conjugatedVerb;
        
        // Word-boundary-aware reflexive detection
        var reflexivePrefixes = new[] { "me ", "te ", "se ", "nous ", "vous " };
        // The prefix test is purely textual and includes the trailing space. A bare 'me' is not
        // stripped, and elided "m'" or "s'" are not recognized. A leading 'nous ' or 'vous ' is
        // stripped and marks the result reflexive whatever follows.
        foreach (var prefix in reflexivePrefixes) {
            if (conjugatedVerb.StartsWith(prefix)) {
                hasReflexive = true;
                baseVerb = conjugatedVerb.Substring(prefix.Length).Trim();
                break;
            }
        }
        
        // Check if it's already an infinitive
        var verb = FindVerb(baseVerb);
        if (verb != null) {
            return hasReflexive ? $"se {verb.Infinitive}" : verb.Infinitive;
        }
        
        // Try to find the verb by checking all conjugated forms
        foreach (var entry in _verbDictionary.Values) {
            // A linear scan over all verbs. The first entry in dictionary enumeration order that
            // contains the form wins, so a form shared by two verbs resolves to only one of them.
            if (IsFormOfVerb(baseVerb, entry)) {
                return hasReflexive ? $"se {entry.Infinitive}" : entry.Infinitive;
            }
        }
        
        // Could not determine infinitive, return the input
        return conjugatedVerb;
    }
    

    /// <summary>
    /// Returns the lowercased last word when it is an infinitive or any stored form of a verb,
    /// otherwise the placeholder. Splitting uses spaces and , . ! ? only, so apostrophes stay
    /// inside words: "qu'il mange" ends in 'mange'.
    /// </summary>
    public override string ExtractVerbAtEndOfPhrase(string phrase) {
        if (string.IsNullOrWhiteSpace(phrase)) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Split the phrase into words
        var words = phrase.Split(new[] { ' ', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);
        // Input made only of separators gives an empty array and the placeholder.
        if (words.Length == 0) {
            return ToDisplayWhenNotConjugatable;
        }
        
        // Get the last word
        var lastWord = words[words.Length - 1].ToLower();
        
        // Check if the last word is a verb in any of its forms
        if (FindVerb(lastWord) != null) {
            // Example: 'Il faut Manger!' splits into three words, and 'manger' is returned when it
            // is a stored infinitive.
            return lastWord;
        }
        
        // Check all verb forms
        foreach (var entry in _verbDictionary.Values) {
            if (IsFormOfVerb(lastWord, entry)) {
                return lastWord;
            }
        }
        
        // Check for compound verbs (e.g., "a mangé", "ont été")
        if (words.Length >= 2) {
            var secondLastWord = words[words.Length - 2].ToLower();
            if (IsAuxiliaryVerb(secondLastWord) && FindVerb(lastWord) != null) {
                return $"{secondLastWord} {lastWord}";
            }
        }
        
        // No verb found
        return ToDisplayWhenNotConjugatable;
    }

    /// <summary>
    /// Builds a fresh conjugator, which reloads the CSV, then lists every registered mood/tense
    /// pair for one verb. Forms without person are shown once and all others for six personas. The
    /// text is written to the console and also returned. Bad input yields an error string, but a
    /// failed load still throws from the constructor.
    /// </summary>
    public static string TestConjugateAllForms(string infinitiveVerb) {
        var conjugator = new FrenchVerbConjugator();
        var output = new System.Text.StringBuilder();
        
        if (string.IsNullOrWhiteSpace(infinitiveVerb)) {
            return "Error: No verb provided";
        }
        
        // Every "se " and "s'" anywhere in the string is removed for this existence check only.
        // Example: 'se laver' is checked as 'laver'. The original input, prefix included, is what
        // gets conjugated below.
        var verb = conjugator.FindVerb(infinitiveVerb.Replace("se ", "").Replace("s'", "").Trim());
        if (verb == null) {
            return $"Error: Verb '{infinitiveVerb}' not found in dictionary";
        }
        
        output.AppendLine($"=== Conjugations for: {infinitiveVerb} ===\n");
        
        // Define persons to conjugate
        var persons = new[] {
            (Persona.FirstSingular, "je"),
            (Persona.SecondSingular, "tu"),
            (Persona.ThirdSingular, "il/elle"),
            (Persona.FirstPlural, "nous"),
            (Persona.SecondPlural, "vous"),
            (Persona.ThirdPlural, "ils/elles")
        };
        
        // Get all valid mood/tense combinations
        foreach (var moodTense in conjugator.ValidMoodsAndTenses.OrderBy(mt => mt.Mood).ThenBy(mt => mt.Tense)) {
            // Pairs are sorted by mood and then tense with the default string comparer, so the
            // order follows the current culture's sorting rules.
            output.AppendLine($"\n--- {moodTense.Mood.ToUpper()} - {moodTense.Tense} ---");
            
            // For non-conjugated forms (infinitive, participles, gerund), just show once
            if (moodTense.Mood == "infinitif" || moodTense.Mood == "participe" || moodTense.Mood == "gérondif") {
                // A null persona takes ConjugateVerb's persona-free branches. Compound tenses are
                // not in this mood list, so they are printed per person.
                var form = conjugator.ConjugateVerb(infinitiveVerb, moodTense, null, GrammarGender.MaleGender);
                output.AppendLine($"  {form}");
            } else {
                // For conjugated forms, show all persons
                foreach (var (person, pronoun) in persons) {
                    var conjugated = conjugator.ConjugateVerb(infinitiveVerb, moodTense, person, GrammarGender.MaleGender);
                    // Pads the pronoun label to 12 characters so the forms line up in one column.
                    output.AppendLine($"  {pronoun,-12} {conjugated}");
                }
            }
        }
        
        var result = output.ToString();
        Console.WriteLine(result);
        return result;
    }

    /// <summary>
    /// Exact lookup of the lowercased word. It returns null for anything that is not a stored
    /// infinitive, including an infinitive still carrying its reflexive pronoun.
    /// </summary>
    private FrenchVerbEntry FindVerb(string verb) {
        // First try exact match
        if (_verbDictionary.TryGetValue(verb.ToLower(), out var entry)) {
            return entry;
        }
        
        // If not found, return null
        return null;
    }
    
    /// <summary>
    /// Case-insensitive equality against the infinitive, the gerund, both participles and every
    /// person form of every stored table. Null or empty stored forms never match, and forms already
    /// replaced by the placeholder compare as the placeholder text.
    /// </summary>
    private bool IsFormOfVerb(string word, FrenchVerbEntry verb) {
        if (string.IsNullOrEmpty(word) || verb == null) {
            return false;
        }
        
        word = word.ToLower();
        
        // Check infinitive
        if (verb.Infinitive?.ToLower() == word) {
            return true;
        }
        
        // Check gerund
        if (verb.Gerund?.ToLower() == word) {
            return true;
        }
        
        // Check participles
        if (verb.PresentParticiple?.ToLower() == word) {
            return true;
        }
        if (verb.PastParticiple?.ToLower() == word) {
            return true;
        }
        
        // Check all conjugated forms
        foreach (var conjugation in verb.Conjugations.Values) {
            if (new[] { conjugation.Form1s, conjugation.Form2s, conjugation.Form3s, 
                       conjugation.Form1p, conjugation.Form2p, conjugation.Form3p }
                .Any(form => !string.IsNullOrEmpty(form) && form.ToLower() == word)) {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Checks membership in a fixed list: the two infinitives plus their présent, imparfait and
    /// futur forms. Passé simple, conditionnel and subjonctif forms of avoir and être are not in
    /// the list.
    /// </summary>
    private bool IsAuxiliaryVerb(string word) {
        return new[] { "avoir", "être", "ai", "as", "a", "avons", "avez", "ont", "avais", "avait", "avions", "aviez", "avaient",
                       "aurai", "auras", "aura", "aurons", "aurez", "auront", "suis", "es", "est", "sommes", "êtes", "sont",
                       "étais", "était", "étions", "étiez", "étaient", "serai", "seras", "sera", "serons", "serez", "seront" }
            .Contains(word.ToLower());
    }
    
    /// <summary>
    /// Pronoun placed before the verb for non-imperative reflexive forms. Third person singular and
    /// plural share 'se', and unknown values get 'me'.
    /// </summary>
    private string GetReflexivePronoun(Persona persona) {
        return persona switch {
            Persona.FirstSingular => "me",
            Persona.SecondSingular => "te",
            Persona.ThirdSingular => "se",
            Persona.FirstPlural => "nous",
            Persona.SecondPlural => "vous",
            Persona.ThirdPlural => "se",
            _ => "me"
        };
    }
    
    /// <summary>
    /// Only three personas have an imperative pronoun here. Every other value, FirstSingular and
    /// the third persons included, returns 'toi'.
    /// </summary>
    private string GetImperativeReflexivePronoun(Persona persona) {
        // In imperative, reflexive pronouns come AFTER the verb with a hyphen
        // Note: the tu form uses "toi" (not "te")
        return persona switch {
            Persona.SecondSingular => "toi", // tu form
            Persona.FirstPlural => "nous", // nous form
            Persona.SecondPlural => "vous", // vous form
            _ => "toi" // default to tu form
        };
    }
    
    /// <summary>
    /// Elides me, te and se before a word whose first non-space character, lowercased, is in the
    /// vowel list. 'h' is not in the list, so no elision happens before it. A blank following word
    /// leaves the pronoun unchanged, which also keeps the index below from reading past an empty
    /// string.
    /// </summary>
    private string ApplyElision(string reflexivePronoun, string followingWord) {
        if (string.IsNullOrWhiteSpace(followingWord)) {
            return reflexivePronoun;
        }
        
        // Check if the following word starts with a vowel sound
        var firstChar = followingWord.TrimStart().ToLower()[0];
        var vowels = "aeiouyéèêàâôîûù";
        
        if (vowels.Contains(firstChar)) {
            // Apply elision: me→m', te→t', se→s'
            // Note: nous and vous don't elide because they end in consonants
            return reflexivePronoun switch {
                "me" => "m'",
                "te" => "t'",
                "se" => "s'",
                _ => reflexivePronoun // nous and vous don't elide
            };
        }
        
        return reflexivePronoun;
    }

    // Data structures
    private class FrenchVerbEntry {
        /// <summary>
        /// Keeps the infinitive's original casing for output, while the dictionary key is its
        /// lowercased form.
        /// </summary>
        public string Infinitive { get; set; }
        /// <summary>
        /// One PersonConjugations per (mood, tense) loaded from the CSV; compound tenses are never
        /// stored here.
        /// </summary>
        public Dictionary<MoodAndTense, PersonConjugations> Conjugations { get; set; }
        
        // Non-conjugated forms
        public string Gerund { get; set; }
        public string PresentParticiple { get; set; }
        public string PastParticiple { get; set; }
        
        // Auxiliary verb for compound tenses
        public string CompoundVerb { get; set; } // "avoir", "être", or null
        
        /// <summary>
        /// Created non-null so AddConjugation can write to it straight after the object
        /// initializer.
        /// </summary>
        public FrenchVerbEntry() {
            Conjugations = new Dictionary<MoodAndTense, PersonConjugations>();
        }
    }
    
    /// <summary>
    /// A mutable reference type shared between the entry and every lookup that returns it. This is
    /// why ConjugateVerb's replacement of blank forms persists.
    /// </summary>
    private class PersonConjugations {
        // First person singular (je)
        public string Form1s { get; set; }
        // Second person singular (tu)
        public string Form2s { get; set; }
        // Third person singular (il/elle/on)
        public string Form3s { get; set; }
        // First person plural (nous)
        public string Form1p { get; set; }
        // Second person plural (vous)
        public string Form2p { get; set; }
        // Third person plural (ils/elles)
        public string Form3p { get; set; }
    }

    /// <summary>
    /// Overrides the base disposal hook without releasing anything, since the instance holds only
    /// managed collections.
    /// </summary>
    protected override void Dispose(bool disposing) {
        // No unmanaged resources to dispose
    }
}
