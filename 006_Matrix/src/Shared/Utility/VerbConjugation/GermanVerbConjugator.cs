/*
 * Conjugates German verbs from a JSON table embedded in the assembly, and maps conjugated words
 * back to infinitives. The constructor fills the sein-verb set, parses each JSON entry into a
 * GermanVerbEntry keyed by infinitive, and then copies the stored forms of werden, haben and sein
 * into flat lookup dictionaries. That order matters because the auxiliary step reads the already
 * loaded table. Simple tenses and both Konjunktiv forms are read straight from an entry's stored
 * forms. Perfekt, Plusquamperfekt and the two Futur tenses are assembled from the auxiliary
 * dictionaries plus the participle or infinitive, and reverse lookups scan every entry with
 * IsFormOfVerb.
 */
using Matrix.Shared.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Matrix.Shared.Utility.VerbConjugation
{
	public class GermanVerbConjugator : VerbConjugatorBase
	{
		#region Private Classes

		/// <summary>
		/// One parsed JSON entry; Conjugations holds keys "präsens", "präteritum",
		/// "konjunktiv_i_präsens" or "konjunktiv_ii_präsens" only for sections the JSON provided,
		/// so a missing key means that tense is unavailable for the verb.
		/// </summary>
		private class GermanVerbEntry
		{
			public string Infinitive { get; set; }
			public string PresentParticiple { get; set; }
			public string PastParticiple { get; set; }
			public bool HasPrefix { get; set; }
			public Dictionary<string, PersonConjugations> Conjugations { get; set; }
			public ImperativeConjugations Imperative { get; set; }

			/// <summary>
			/// Starts Conjugations empty so an entry with no tense sections still exposes a usable
			/// dictionary.
			/// </summary>
			public GermanVerbEntry()
			{
				Conjugations = new Dictionary<string, PersonConjugations>();
			}
		}

		/// <summary>
		/// Six person slots of one tense; a slot stays null when its S or P block is absent from
		/// the JSON, so callers read them with ?. or a null check.
		/// </summary>
		private class PersonConjugations
		{
			public VerbForm Form1s { get; set; }
			public VerbForm Form2s { get; set; }
			public VerbForm Form3s { get; set; }
			public VerbForm Form1p { get; set; }
			public VerbForm Form2p { get; set; }
			public VerbForm Form3p { get; set; }
		}

		private class ImperativeConjugations
		{
			public string Singular { get; set; }
			public string Plural { get; set; }
		}

		/// <summary>
		/// One conjugated form kept as separate pieces, because the JSON may give a form as an
		/// array of words rather than one string.
		/// </summary>
		private class VerbForm
		{
			public string[] Parts { get; set; }

			/// <summary>
			/// Joins the non-empty pieces with single spaces, so Parts of ["a", "", "b"] yields "a
			/// b"; null or empty Parts yields an empty string rather than null.
			/// </summary>
			public string GetFullForm()
			{
				if (Parts == null || Parts.Length == 0)
					return "";
				return string.Join(" ", Parts.Where(p => !string.IsNullOrEmpty(p)));
			}

			public static VerbForm FromString(string value)
			{
				return new VerbForm { Parts = new[] { value } };
			}

			public static VerbForm FromArray(string[] parts)
			{
				return new VerbForm { Parts = parts };
			}
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Parsed entries compared case-insensitively by infinitive; filled once in LoadVerbData
		/// and only read afterwards.
		/// </summary>
		private readonly Dictionary<string, GermanVerbEntry> _verbDictionary;
		/// <summary>
		/// Present forms of werden under person codes "1s" to "3p", used by both Futur tenses.
		/// </summary>
		private readonly Dictionary<string, string> _werdenConjugations;
		/// <summary>
		/// haben forms under tense plus person, e.g. "präsens_3s" or "präteritum_1p"; stays empty
		/// if the table has no haben entry, and then Perfekt and Plusquamperfekt of haben verbs
		/// return the placeholder.
		/// </summary>
		private readonly Dictionary<string, string> _habenConjugations;
		/// <summary>
		/// Same key scheme as _habenConjugations, used for verbs that UsesSein accepts.
		/// </summary>
		private readonly Dictionary<string, string> _seinConjugations;
		/// <summary>
		/// Case-insensitive; UsesSein also matches separable-prefix compounds of these verbs.
		/// </summary>
		private readonly HashSet<string> _seinVerbs; // Verbs that take "sein" in perfekt tense

		#endregion

		#region Public Properties

		/// <summary>
		/// Filled by InitializeValidMoodsAndTenses at the end of the constructor.
		/// </summary>
		protected override HashSet<MoodAndTense> ValidMoodsAndTenses { get; }
		/// <summary>
		/// Case-insensitive, so "Indikativ" and "indikativ" both count as the same mood.
		/// </summary>
		protected override HashSet<string> ValidMoods { get; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
		{
			"indikativ", "konjunktiv i", "konjunktiv ii", "imperativ", "infinitiv"
		};

		protected override HashSet<string> ValidTenses { get; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
		{
			"präsens", "präteritum", "perfekt", "plusquamperfekt", "futur i", "futur ii"
		};

		#endregion

		#region Constructor

		/// <summary>
		/// Builds all collections first, then runs the initializers; InitializeAuxiliaryVerbs must
		/// come after LoadVerbData because it looks up werden, haben and sein in the loaded table.
		/// </summary>
		public GermanVerbConjugator()
		{
			_verbDictionary = new Dictionary<string, GermanVerbEntry>(System.StringComparer.OrdinalIgnoreCase);
			ValidMoodsAndTenses = new HashSet<MoodAndTense>();
			_werdenConjugations = new Dictionary<string, string>();
			_habenConjugations = new Dictionary<string, string>();
			_seinConjugations = new Dictionary<string, string>();
			_seinVerbs = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

			InitializeSeinVerbs();
			LoadVerbData();
			InitializeAuxiliaryVerbs();
			InitializeValidMoodsAndTenses();
		}

		private void InitializeSeinVerbs()
		{
			// German verbs that take "sein" for perfekt tense
			var seinVerbs = new[]
			{
				"sein", "werden", "bleiben", "geschehen", "passieren", "gehen", "kommen",
				"fahren", "laufen", "fliegen", "reisen", "wandern", "steigen", "fallen",
				"springen", "schwimmen", "rennen", "eilen", "sterben", "aufwachen",
				"einschlafen", "wachsen", "schrumpfen", "aufstehen", "ankommen",
				"abfahren", "zurückkommen", "weggehen", "hinausgehen", "hereinkommen",
				"vorbeikommen", "mitkommen", "nachkommen", "gelingen", "misslingen",
				"begegnen", "folgen"
			};

			foreach (var verb in seinVerbs)
			{
				_seinVerbs.Add(verb);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Reads the embedded JSON, whose top-level properties are infinitives mapping to objects
		/// of forms. A missing resource or an unparseable document leaves the constructor as an
		/// InvalidOperationException wrapping the cause, while a bad individual entry is only
		/// skipped.
		/// </summary>
		private void LoadVerbData()
		{
			try
			{
				var assembly = Assembly.GetExecutingAssembly();
				var resourceName = "Matrix.Resources.TextGeneration.german_verbs_rosaenlg.json";
				using (var stream = assembly.GetManifestResourceStream(resourceName))
				{
					if (stream == null)
						throw new FileNotFoundException($"Embedded resource {resourceName} not found.");
					using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
					{
						var jsonString = reader.ReadToEnd();
						var jsonData = JObject.Parse(jsonString);
						foreach(JProperty property in jsonData.Properties())
						{
							// An exception while parsing one entry drops just that entry, so one
							// malformed verb doesn't abort the whole load.
							try
							{
								string infinitive = property.Name;
								var verbData = property.Value as JObject;
								// Properties whose value is not a JSON object are ignored.
								if (verbData == null) continue;

								var entry = ParseVerbEntry(infinitive, verbData);
								// The key is lowercased although the dictionary already ignores
								// case; a later property with the same name overwrites the earlier
								// one.
								_verbDictionary[infinitive.ToLower()] = entry;
							}
							catch
							{
								// Skip invalid entries
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Failed to load German verb data", ex);
			}
		}

		/// <summary>
		/// Maps the JSON section codes to entry fields: PA1 and PA2 for the participles, PRÄ, PRT,
		/// KJ1 and KJ2 for the four person tables, IMP for the imperative.
		/// </summary>
		private GermanVerbEntry ParseVerbEntry(string infinitive, JObject verbData)
		{
			var entry = new GermanVerbEntry
			{
				Infinitive = infinitive,
				PresentParticiple = verbData["PA1"]?.ToString(),
				HasPrefix = verbData["hasPrefix"]?.ToObject<bool>() ?? false
			};

			// Handle past participle (might be array)
			var pa2Token = verbData["PA2"];
			if (pa2Token != null)
			{
				// When PA2 is an array only its first element is kept, and that single participle
				// is what all compound tenses use.
				entry.PastParticiple = pa2Token.Type == JTokenType.Array
					? pa2Token[0]?.ToString()
					: pa2Token.ToString();
			}

			// Parse Präsens conjugations
			if (verbData["PRÄ"] != null)
			{
				entry.Conjugations["präsens"] = ParsePersonConjugations(verbData["PRÄ"], entry.HasPrefix);
			}

			// Parse Präteritum conjugations
			if (verbData["PRT"] != null)
			{
				entry.Conjugations["präteritum"] = ParsePersonConjugations(verbData["PRT"], entry.HasPrefix);
			}

			// Parse Konjunktiv I
			if (verbData["KJ1"] != null)
			{
				// Stored under "konjunktiv_i_präsens" so ConjugateVerb can rebuild the key from
				// mood "konjunktiv i" and tense "präsens".
				entry.Conjugations["konjunktiv_i_präsens"] = ParsePersonConjugations(verbData["KJ1"], entry.HasPrefix);
			}

			// Parse Konjunktiv II
			if (verbData["KJ2"] != null)
			{
				entry.Conjugations["konjunktiv_ii_präsens"] = ParsePersonConjugations(verbData["KJ2"], entry.HasPrefix);
			}

			// Parse Imperative
			if (verbData["IMP"] != null)
			{
				var impData = verbData["IMP"];
				// A missing S or P imperative form becomes an empty string, not null.
				entry.Imperative = new ImperativeConjugations
				{
					Singular = impData["S"]?.ToString() ?? "",
					Plural = impData["P"]?.ToString() ?? ""
				};
			}

			return entry;
		}

		/// <summary>
		/// Reads S and P blocks, each with person keys "1", "2" and "3"; a missing block leaves its
		/// three slots null, while a missing person key inside a present block gives an empty
		/// VerbForm.
		/// </summary>
		private PersonConjugations ParsePersonConjugations(JToken conjugationData, bool hasPrefix)
		{
			var conjugations = new PersonConjugations();

			// Singular forms
			var sData = conjugationData["S"];
			if (sData != null)
			{
				conjugations.Form1s = ParseVerbForm(sData["1"], hasPrefix);
				conjugations.Form2s = ParseVerbForm(sData["2"], hasPrefix);
				conjugations.Form3s = ParseVerbForm(sData["3"], hasPrefix);
			}

			// Plural forms
			var pData = conjugationData["P"];
			if (pData != null)
			{
				conjugations.Form1p = ParseVerbForm(pData["1"], hasPrefix);
				conjugations.Form2p = ParseVerbForm(pData["2"], hasPrefix);
				conjugations.Form3p = ParseVerbForm(pData["3"], hasPrefix);
			}

			return conjugations;
		}

		private VerbForm ParseVerbForm(JToken token, bool hasPrefix)
		{
			if (token == null)
				return VerbForm.FromString("");

			// Array tokens keep each word as a separate part, which IsFormOfVerb also matches one
			// by one.
			if (token.Type == JTokenType.Array)
			{
				// Handle cases like ["komm", "ich"]
				return VerbForm.FromArray(token.ToObject<string[]>());
			}

			return VerbForm.FromString(token.ToString());
		}

		/// <summary>
		/// Flattens the auxiliaries' stored forms into string dictionaries so compound tenses need
		/// no entry lookup. Each verb and tense is optional: if one is missing from the table its
		/// keys are simply absent, and later TryGetValue calls fall back to the placeholder. For
		/// werden only the present is copied, the one tense both Futur builders read.
		/// </summary>
		private void InitializeAuxiliaryVerbs()
		{
			// Initialize werden conjugations
			var werden = FindVerb("werden");
			if (werden != null && werden.Conjugations.TryGetValue("präsens", out var werdenPres))
			{
				_werdenConjugations["1s"] = werdenPres.Form1s?.GetFullForm();
				_werdenConjugations["2s"] = werdenPres.Form2s?.GetFullForm();
				_werdenConjugations["3s"] = werdenPres.Form3s?.GetFullForm();
				_werdenConjugations["1p"] = werdenPres.Form1p?.GetFullForm();
				_werdenConjugations["2p"] = werdenPres.Form2p?.GetFullForm();
				_werdenConjugations["3p"] = werdenPres.Form3p?.GetFullForm();
			}

			// Initialize haben conjugations
			var haben = FindVerb("haben");
			if (haben != null)
			{
				if (haben.Conjugations.TryGetValue("präsens", out var habenPres))
				{
					_habenConjugations["präsens_1s"] = habenPres.Form1s?.GetFullForm();
					_habenConjugations["präsens_2s"] = habenPres.Form2s?.GetFullForm();
					_habenConjugations["präsens_3s"] = habenPres.Form3s?.GetFullForm();
					_habenConjugations["präsens_1p"] = habenPres.Form1p?.GetFullForm();
					_habenConjugations["präsens_2p"] = habenPres.Form2p?.GetFullForm();
					_habenConjugations["präsens_3p"] = habenPres.Form3p?.GetFullForm();
				}

				if (haben.Conjugations.TryGetValue("präteritum", out var habenPrät))
				{
					_habenConjugations["präteritum_1s"] = habenPrät.Form1s?.GetFullForm();
					_habenConjugations["präteritum_2s"] = habenPrät.Form2s?.GetFullForm();
					_habenConjugations["präteritum_3s"] = habenPrät.Form3s?.GetFullForm();
					_habenConjugations["präteritum_1p"] = habenPrät.Form1p?.GetFullForm();
					_habenConjugations["präteritum_2p"] = habenPrät.Form2p?.GetFullForm();
					_habenConjugations["präteritum_3p"] = habenPrät.Form3p?.GetFullForm();
				}
			}

			// Initialize sein conjugations
			var sein = FindVerb("sein");
			if (sein != null)
			{
				if (sein.Conjugations.TryGetValue("präsens", out var seinPres))
				{
					_seinConjugations["präsens_1s"] = seinPres.Form1s?.GetFullForm();
					_seinConjugations["präsens_2s"] = seinPres.Form2s?.GetFullForm();
					_seinConjugations["präsens_3s"] = seinPres.Form3s?.GetFullForm();
					_seinConjugations["präsens_1p"] = seinPres.Form1p?.GetFullForm();
					_seinConjugations["präsens_2p"] = seinPres.Form2p?.GetFullForm();
					_seinConjugations["präsens_3p"] = seinPres.Form3p?.GetFullForm();
				}

				if (sein.Conjugations.TryGetValue("präteritum", out var seinPrät))
				{
					_seinConjugations["präteritum_1s"] = seinPrät.Form1s?.GetFullForm();
					_seinConjugations["präteritum_2s"] = seinPrät.Form2s?.GetFullForm();
					_seinConjugations["präteritum_3s"] = seinPrät.Form3s?.GetFullForm();
					_seinConjugations["präteritum_1p"] = seinPrät.Form1p?.GetFullForm();
					_seinConjugations["präteritum_2p"] = seinPrät.Form2p?.GetFullForm();
					_seinConjugations["präteritum_3p"] = seinPrät.Form3p?.GetFullForm();
				}
			}
		}

		/// <summary>
		/// Ten combinations: six indicative tenses plus present-only Konjunktiv I, Konjunktiv II,
		/// Imperativ and Infinitiv.
		/// </summary>
		private void InitializeValidMoodsAndTenses()
		{
			// German tenses
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "präsens"));
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "präteritum"));
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "perfekt"));
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "plusquamperfekt"));
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "futur i"));
			ValidMoodsAndTenses.Add(new MoodAndTense("indikativ", "futur ii"));

			// Subjunctive I (Konjunktiv I - indirect speech)
			ValidMoodsAndTenses.Add(new MoodAndTense("konjunktiv i", "präsens"));

			// Subjunctive II (Konjunktiv II - hypothetical/conditional)
			ValidMoodsAndTenses.Add(new MoodAndTense("konjunktiv ii", "präsens"));

			// Imperative
			ValidMoodsAndTenses.Add(new MoodAndTense("imperativ", "präsens"));

			// Infinitive (full infinitive form: "verb" or "sich verb")
			ValidMoodsAndTenses.Add(new MoodAndTense("infinitiv", "präsens"));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a new set so callers can't alter the conjugator's own collection.
		/// </summary>
		public override HashSet<MoodAndTense> GetValidMoodsAndTenses()
		{
			return new HashSet<MoodAndTense>(ValidMoodsAndTenses);
		}

		/// <summary>
		/// Infinitiv makes ConjugateVerb return the stored infinitive, keeping "sich " for
		/// reflexive input.
		/// </summary>
		public override MoodAndTense GetDefaultMoodAndTense()
		{
			return new MoodAndTense("infinitiv", "präsens");
		}

		/// <summary>
		/// Unpacks the pair and forwards to the string overload.
		/// </summary>
		public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender)
		{
			return ConjugateVerb(infinitiveVerb, moodAndTense.Mood, moodAndTense.Tense, persona, gender);
		}

		/// <summary>
		/// Resolves the verb, then dispatches on mood and tense: infinitiv returns the infinitive,
		/// imperativ and the four compound tenses go to dedicated builders, and anything else is a
		/// direct lookup in the entry's Conjugations. The placeholder ToDisplayWhenNotConjugatable
		/// is returned for blank input, unknown verbs and tenses absent from the entry. Reflexive
		/// input such as "sich waschen" is looked up without "sich", and the pronoun for the
		/// persona is added back.
		/// </summary>
		public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender)
		{
			if (string.IsNullOrWhiteSpace(infinitiveVerb))
				return ToDisplayWhenNotConjugatable;

			// Trim whitespace
			infinitiveVerb = infinitiveVerb.Trim();

			// Detect reflexive verb - check if it starts with "sich"
			bool isReflexive = infinitiveVerb.StartsWith("sich ", StringComparison.OrdinalIgnoreCase);

			// Strip "sich " prefix to get base verb for lookup
			string verbToLookup = isReflexive ? infinitiveVerb.Substring(5).Trim() : infinitiveVerb;

			// Find the verb
			var verb = FindVerb(verbToLookup);
			if (verb == null)
				return ToDisplayWhenNotConjugatable;

			// Normalize mood and tense to lowercase
			mood = mood?.ToLower() ?? "";
			tense = tense?.ToLower() ?? "";

			// Handle infinitiv mood - return just the infinitive
			if (mood == "infinitiv")
			{
				// Uses the casing stored in the table, not the caller's input.
				return isReflexive ? "sich " + verb.Infinitive : verb.Infinitive;
			}

			// Handle special cases
			string result = "";
			// Set by the compound-tense builders, which place the reflexive pronoun themselves, so
			// it is not added a second time below.
			bool pronounHandled = false;
			if (mood == "imperativ")
			{
				result = ConjugateImperative(verb, persona);
			}
			else if (tense == "perfekt")
			{
				result = ConjugatePerfekt(verb, persona, isReflexive);
				pronounHandled = true;
			}
			else if (tense == "plusquamperfekt")
			{
				result = ConjugatePlusquamperfekt(verb, persona, isReflexive);
				pronounHandled = true;
			}
			else if (tense == "futur i")
			{
				result = ConjugateFuturI(verb, persona, isReflexive);
				pronounHandled = true;
			}
			else if (tense == "futur ii")
			{
				result = ConjugateFuturII(verb, persona, isReflexive);
				pronounHandled = true;
			}
			else
			{
				// Regular conjugation
				string key = mood == "indikativ"
					? tense
					: $"konjunktiv_{mood.Replace("konjunktiv ", "")}_{tense}";

				// Indicative uses the tense as the key; other moods strip "konjunktiv " and
				// rebuild, e.g. "konjunktiv ii" with "präsens" gives "konjunktiv_ii_präsens",
				// matching the keys ParseVerbEntry writes.
				if (!verb.Conjugations.TryGetValue(key, out var conjugations))
					return ToDisplayWhenNotConjugatable;

				// Without a persona the first-person singular form is used.
				if (!persona.HasValue)
				{
					result = conjugations.Form1s?.GetFullForm() ?? ToDisplayWhenNotConjugatable;
				}
				else
				{
					var form = persona.Value switch
					{
						Persona.FirstSingular => conjugations.Form1s,
						Persona.SecondSingular => conjugations.Form2s,
						Persona.ThirdSingular => conjugations.Form3s,
						Persona.FirstPlural => conjugations.Form1p,
						Persona.SecondPlural => conjugations.Form2p,
						Persona.ThirdPlural => conjugations.Form3p,
						_ => conjugations.Form1s
					};

					result = form?.GetFullForm() ?? ToDisplayWhenNotConjugatable;
				}
			}

			// Add reflexive pronoun if needed
			if (isReflexive && !pronounHandled && !string.IsNullOrWhiteSpace(result) && result != ToDisplayWhenNotConjugatable)
			{
				// Skipped for empty results and for the placeholder, so the pronoun is never
				// attached to a failure value; a null persona is passed as the enum's default
				// value.
				var pronoun = GetReflexivePronoun(persona.GetValueOrDefault());

				// For imperative, pronoun comes after the verb
				if (mood == "imperativ")
				{
					// Imperative puts the pronoun after the verb, e.g. the plural imperative
					// followed by "euch" for SecondPlural.
					result = $"{result} {pronoun}";
				}
				else
				{
					// For all other moods, pronoun comes before the verb
					result = $"{pronoun} {result}";
				}
			}

			return result;
		}

		/// <summary>
		/// Lowercases and trims the input, strips one leading reflexive pronoun, tries the rest as
		/// an infinitive, then scans every entry with IsFormOfVerb and returns the first match,
		/// with "sich " added if a pronoun was stripped. A form shared by several verbs resolves to
		/// whichever entry the scan meets first. If nothing matches, the lowercased, trimmed input
		/// is returned rather than the placeholder.
		/// </summary>
		public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
		{
			if (string.IsNullOrWhiteSpace(conjugatedVerb))
				return ToDisplayWhenNotConjugatable;

			// Normalize to lowercase, trim
			conjugatedVerb = conjugatedVerb.Trim().ToLower();

			// Check for reflexive pronouns at start
			bool isReflexive = false;
			string verbWithoutPronoun = conjugatedVerb;

			// Each pronoun carries a trailing space, so "sichern" is not split; any stripped
			// pronoun maps back to "sich" in the result.
			var pronouns = new[] { "mich ", "mir ", "dich ", "dir ", "sich ", "uns ", "euch " };
			foreach (var pronoun in pronouns)
			{
				if (conjugatedVerb.StartsWith(pronoun))
				{
					isReflexive = true;
					verbWithoutPronoun = conjugatedVerb.Substring(pronoun.Length).Trim();
					break;
				}
			}

			// Try to find the verb
			var verb = FindVerb(verbWithoutPronoun);
			if (verb != null)
			{
				return isReflexive ? $"sich {verb.Infinitive}" : verb.Infinitive;
			}

			// If not found, check if the word matches any conjugation
			foreach (var verbEntry in _verbDictionary.Values)
			{
				// Linear scan over all entries, each compared against every stored form.
				if (IsFormOfVerb(verbWithoutPronoun, verbEntry))
				{
					return isReflexive ? $"sich {verbEntry.Infinitive}" : verbEntry.Infinitive;
				}
			}

			// Return original if we can't find it
			return conjugatedVerb;
		}

		/// <summary>
		/// Splits on spaces and . , ! ? and returns the lowercased last word if it is an infinitive
		/// or any stored form of some verb, otherwise the placeholder. For "Wir gehen." the words
		/// are ["Wir", "gehen"], and "gehen" is returned when the table contains it.
		/// </summary>
		public override string ExtractVerbAtEndOfPhrase(string phrase)
		{
			if (string.IsNullOrWhiteSpace(phrase))
				return ToDisplayWhenNotConjugatable;

			// Split phrase into words
			var words = phrase.Split(new[] { ' ', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return ToDisplayWhenNotConjugatable;

			// Get last word
			var lastWord = words[words.Length - 1].ToLower();

			// Check if it's a known verb
			if (FindVerb(lastWord) != null)
				return lastWord;

			// Check if it matches any conjugated form
			foreach (var verb in _verbDictionary.Values)
			{
				if (IsFormOfVerb(lastWord, verb))
					return lastWord;
			}

			// Check for auxiliary verb + verb pattern (e.g., "habe gemacht")
			if (words.Length >= 2)
			{
				var secondLast = words[words.Length - 2].ToLower();
				if (IsAuxiliaryVerb(secondLast) && FindVerb(lastWord) != null)
				{
					return $"{secondLast} {lastWord}"; // Return compound form
				}
			}

			return ToDisplayWhenNotConjugatable;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Only du (or no persona) and ihr/wir yield a form: du reads Singular, ihr and wir both
		/// read Plural; first- or third-person singular and third-person plural get the
		/// placeholder. An empty string comes back when IMP lacked the requested side.
		/// </summary>
		private string ConjugateImperative(GermanVerbEntry verb, Persona? persona)
		{
			if (verb.Imperative == null)
				return ToDisplayWhenNotConjugatable;

			// German imperative typically has two forms
			if (!persona.HasValue || persona.Value == Persona.SecondSingular) // du
			{
				return verb.Imperative.Singular ?? ToDisplayWhenNotConjugatable;
			}
			else if (persona.Value == Persona.SecondPlural || persona.Value == Persona.FirstPlural) // ihr or wir
			{
				return verb.Imperative.Plural ?? ToDisplayWhenNotConjugatable;
			}

			return ToDisplayWhenNotConjugatable;
		}

		/// <summary>
		/// Builds the present of the auxiliary plus the past participle, with sein or haben chosen
		/// by UsesSein. For ThirdSingular the key is "präsens_3s", giving that auxiliary form, a
		/// space, then PastParticiple; reflexive verbs get the pronoun in front. Without a past
		/// participle or a loaded auxiliary form the placeholder is returned.
		/// </summary>
		private string ConjugatePerfekt(GermanVerbEntry verb, Persona? persona, bool isReflexive = false)
		{
			if (string.IsNullOrEmpty(verb.PastParticiple))
				return ToDisplayWhenNotConjugatable;

			// Determine which auxiliary to use
			var usesSein = UsesSein(verb.Infinitive);
			var auxDict = usesSein ? _seinConjugations : _habenConjugations;

			// Map Persona to dictionary key
			string key = GetPersonKey("präsens", persona);

			if (!auxDict.TryGetValue(key, out var auxForm))
				return ToDisplayWhenNotConjugatable;

			// For reflexive verbs: [pronoun] + auxiliary + past participle
			if (isReflexive)
			{
				var pronoun = GetReflexivePronoun(persona.GetValueOrDefault());
				return $"{pronoun} {auxForm} {verb.PastParticiple}";
			}

			return $"{auxForm} {verb.PastParticiple}";
		}

		/// <summary>
		/// Same shape as ConjugatePerfekt, but reads the auxiliary's präteritum forms, with keys
		/// like "präteritum_1p".
		/// </summary>
		private string ConjugatePlusquamperfekt(GermanVerbEntry verb, Persona? persona, bool isReflexive = false)
		{
			if (string.IsNullOrEmpty(verb.PastParticiple))
				return ToDisplayWhenNotConjugatable;

			// Determine which auxiliary to use
			var usesSein = UsesSein(verb.Infinitive);
			var auxDict = usesSein ? _seinConjugations : _habenConjugations;

			// Map Persona to dictionary key for präteritum
			string key = GetPersonKey("präteritum", persona);

			if (!auxDict.TryGetValue(key, out var auxForm))
				return ToDisplayWhenNotConjugatable;

			if (isReflexive)
			{
				var pronoun = GetReflexivePronoun(persona.GetValueOrDefault());
				return $"{pronoun} {auxForm} {verb.PastParticiple}";
			}

			return $"{auxForm} {verb.PastParticiple}";
		}

		/// <summary>
		/// werden present plus the unchanged infinitive, with a reflexive pronoun between them;
		/// needs no past participle, only the werden table.
		/// </summary>
		private string ConjugateFuturI(GermanVerbEntry verb, Persona? persona, bool isReflexive = false)
		{
			// Get werden conjugation
			var key = GetShortPersonKey(persona);
			if (!_werdenConjugations.TryGetValue(key, out var werdenForm))
				return ToDisplayWhenNotConjugatable;

			if (isReflexive)
			{
				var pronoun = GetReflexivePronoun(persona.GetValueOrDefault());
				return $"{werdenForm} {pronoun} {verb.Infinitive}";
			}

			return $"{werdenForm} {verb.Infinitive}";
		}

		/// <summary>
		/// werden present, then the past participle, then the bare auxiliary infinitive "sein" or
		/// "haben"; a reflexive pronoun follows the werden form.
		/// </summary>
		private string ConjugateFuturII(GermanVerbEntry verb, Persona? persona, bool isReflexive = false)
		{
			if (string.IsNullOrEmpty(verb.PastParticiple))
				return ToDisplayWhenNotConjugatable;

			// Get werden conjugation
			var key = GetShortPersonKey(persona);
			if (!_werdenConjugations.TryGetValue(key, out var werdenForm))
				return ToDisplayWhenNotConjugatable;

			// Determine auxiliary
			var usesSein = UsesSein(verb.Infinitive);
			var auxInf = usesSein ? "sein" : "haben";

			if (isReflexive)
			{
				var pronoun = GetReflexivePronoun(persona.GetValueOrDefault());
				return $"{werdenForm} {pronoun} {verb.PastParticiple} {auxInf}";
			}

			return $"{werdenForm} {verb.PastParticiple} {auxInf}";
		}

		/// <summary>
		/// Prefixes the person code with the tense, e.g. "präteritum" and ThirdPlural give
		/// "präteritum_3p"; null or unlisted personas fall back to "1s".
		/// </summary>
		private string GetPersonKey(string tense, Persona? persona)
		{
			var personSuffix = persona switch
			{
				Persona.FirstSingular => "1s",
				Persona.SecondSingular => "2s",
				Persona.ThirdSingular => "3s",
				Persona.FirstPlural => "1p",
				Persona.SecondPlural => "2p",
				Persona.ThirdPlural => "3p",
				_ => "1s"
			};

			return $"{tense}_{personSuffix}";
		}

		/// <summary>
		/// Same person codes without a tense prefix, matching the keys of _werdenConjugations.
		/// </summary>
		private string GetShortPersonKey(Persona? persona)
		{
			return persona switch
			{
				Persona.FirstSingular => "1s",
				Persona.SecondSingular => "2s",
				Persona.ThirdSingular => "3s",
				Persona.FirstPlural => "1p",
				Persona.SecondPlural => "2p",
				Persona.ThirdPlural => "3p",
				_ => "1s"
			};
		}

		/// <summary>
		/// True when the infinitive is in _seinVerbs, or when removing one listed separable prefix
		/// leaves a listed verb: "aufgehen" minus "auf" leaves "gehen", so it takes sein. The
		/// prefix test is case-sensitive while the set lookup is not.
		/// </summary>
		private bool UsesSein(string infinitive)
		{
			// Check direct match
			if (_seinVerbs.Contains(infinitive))
				return true;

			// Check compound verbs (remove common prefixes)
			var prefixes = new[] { "ab", "an", "auf", "aus", "ein", "fort", "hin", "her", "mit", "nach", "vor", "weg", "zurück" };
			foreach (var prefix in prefixes)
			{
				if (infinitive.StartsWith(prefix))
				{
					var withoutPrefix = infinitive.Substring(prefix.Length);
					if (_seinVerbs.Contains(withoutPrefix))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Exact infinitive lookup only, with no resolution of conjugated forms; returns null when
		/// absent.
		/// </summary>
		private GermanVerbEntry FindVerb(string verb)
		{
			// Try direct lookup first
			if (_verbDictionary.TryGetValue(verb.ToLower(), out var entry))
				return entry;

			return null;
		}

		/// <summary>
		/// Compares the word case-insensitively with the infinitive, both participles, every person
		/// form of every stored tense, each single part of multi-part forms, and both imperatives.
		/// Part matching means a form stored as ["a", "b"] is matched by "a" or "b" alone as well
		/// as by "a b".
		/// </summary>
		private bool IsFormOfVerb(string word, GermanVerbEntry verb)
		{
			if (string.IsNullOrEmpty(word) || verb == null)
				return false;

			word = word.ToLower();

			// Check infinitive
			if (verb.Infinitive?.ToLower() == word)
				return true;

			// Check participles
			if (verb.PresentParticiple?.ToLower() == word)
				return true;

			if (verb.PastParticiple?.ToLower() == word)
				return true;

			// Check conjugations (complete entry including prefixes)
			foreach (var conjugation in verb.Conjugations.Values)
			{
				var forms = new[] { conjugation.Form1s, conjugation.Form2s, conjugation.Form3s,
								   conjugation.Form1p, conjugation.Form2p, conjugation.Form3p };

				foreach (var formEntry in forms)
				{
					if (formEntry != null)
					{
						var fullForm = formEntry.GetFullForm().ToLower();
						if (!string.IsNullOrEmpty(fullForm) && fullForm == word)
							return true;

						// Also check individual parts for multi-part forms
						if (formEntry.Parts != null)
						{
							foreach (var part in formEntry.Parts)
							{
								if (!string.IsNullOrEmpty(part) && part.ToLower() == word)
									return true;
							}
						}
					}
				}
			}

			// Check imperative
			if (verb.Imperative != null)
			{
				if (verb.Imperative.Singular?.ToLower() == word)
					return true;
				if (verb.Imperative.Plural?.ToLower() == word)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Fixed list of the three auxiliary infinitives and their indicative present and past
		/// forms, compared against the lowercased word.
		/// </summary>
		private bool IsAuxiliaryVerb(string word)
		{
			var auxVerbs = new[] { "haben", "sein", "werden", "habe", "hast", "hat", "habt", "hatte", "hattest", "hatten", "hattet",
								  "bin", "bist", "ist", "sind", "seid", "war", "warst", "waren", "wart", "werde", "wirst", "wird", "werdet", "wurde", "wurdest", "wurden", "wurdet" };
			return auxVerbs.Contains(word.ToLower());
		}

		/// <summary>
		/// Accusative reflexive pronouns by person; the default arm returns "mich".
		/// </summary>
		private string GetReflexivePronoun(Persona persona)
		{
			return persona switch
			{
				Persona.FirstSingular => "mich",
				Persona.SecondSingular => "dich",
				Persona.ThirdSingular => "sich",
				Persona.FirstPlural => "uns",
				Persona.SecondPlural => "euch",
				Persona.ThirdPlural => "sich",
				_ => "mich"
			};
		}

		#endregion

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			// Nothing to dispose in this implementation
			// The dictionaries will be garbage collected
		}

		#endregion
	}
}
