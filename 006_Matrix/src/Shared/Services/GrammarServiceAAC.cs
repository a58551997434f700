/*
 * Holds the grammar choices and applies them: verbs go through the language's conjugator, and
 * nouns through a Russian declensor created on first use. Each choice is kept twice, as a
 * persistent value and as a nullable one-time value that wins while it is set. The Conjugate
 * methods clear the one-time values when told that the use counts. Setters and SwitchPlural raise
 * VerbalInputChanged or NounInputChanged so listeners can redo every dynamic word. A language
 * change resets the tense to that language's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility.NounDeclension;
using Matrix.Shared.Utility.VerbConjugation;

namespace Matrix.Shared.Services
{
    /// <summary>
    /// Conjugates the dynamic verbs and declines the dynamic nouns of the typed text with the
    /// persona, tense, number, gender and case the grammar plugins chose. A choice made without
    /// persistence lasts for one conjugation (or declension); then the persistent one is back.
    /// </summary>
    public class GrammarServiceAAC : IGrammarServiceAAC
    {
        private readonly IVerbConjugator verbConjugator;
        private RussianNounDeclensor nounDeclensor;

        private Persona persistentPersona = Persona.FirstSingular;
        /// <summary>
        /// For every one-time field, null means no one-time choice is pending and the persistent
        /// value applies.
        /// </summary>
        private Persona? oneTimePersona;
        private GrammarGender persistentGender = GrammarGender.MaleGender;
        private GrammarGender? oneTimeGender;
        private MoodAndTense persistentMoodAndTense;
        private MoodAndTense? oneTimeMoodAndTense;
        private GrammarCase persistentCase = GrammarCase.Nominative;
        private GrammarCase? oneTimeCase;
        /// <summary>
        /// plural is shared by verbs and nouns and is never spent by a conjugation; only SetPersona
        /// and SwitchPlural change it.
        /// </summary>
        private bool plural;

        public event EventHandler VerbalInputChanged;

        public event EventHandler NounInputChanged;

        public GrammarServiceAAC(ICurrentStateService currentStateService)
        {
            verbConjugator = new VerbConjugator(currentStateService);
            persistentMoodAndTense = verbConjugator.GetDefaultMoodAndTense();
            // Another language has other tenses, so the choices start again from its default.
            verbConjugator.LanguageChanged += (sender, language) =>
            {
                persistentMoodAndTense = verbConjugator.GetDefaultMoodAndTense();
                oneTimeMoodAndTense = null;
                VerbalInputChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        private Persona CurrentPersona
        {
            get
            {
                // As a worked example, persona value 1 with plural on gives (1 + 3) % 6 = 4, and 4
                // gives (4 + 3) % 6 = 1, so the switch undoes itself for values 0 to 5. The
                // one-time persona, when set, is the one that gets switched.
                var persona = oneTimePersona ?? persistentPersona;
                // The plural switch moves a singular persona to its plural (FirstSingular to
                // FirstPlural) and back.
                return plural ? (Persona)(((int)persona + 3) % 6) : persona;
            }
        }

        public List<string> GetAvaiableMoodAndTenses() => verbConjugator.GetAvailableMoodsAndTenses().Select(m => m.ToString()).ToList();

        public List<string> GetAvaiablePersonas() => Enum.GetNames(typeof(Persona)).ToList();

        public List<GrammarGender> GetAvaiableGrammarGenders() => Enum.GetValues(typeof(GrammarGender)).Cast<GrammarGender>().ToList();

        /// <summary>
        /// Nouns are declined for Russian only; other languages have no cases to choose.
        /// </summary>
        public List<string> GetAvaiableCases() =>
            verbConjugator.GetCurrentLanguage() == Language.Русский ? Enum.GetNames(typeof(GrammarCase)).ToList() : new List<string>();

        /// <summary>
        /// A persistent call replaces the base persona and gender and drops any one-time pair, and
        /// a null persona then falls back to FirstSingular. A one-time call with a null persona
        /// leaves only the gender as a one-time choice. Either way plural is turned off, and
        /// passing false for needsUpdateAllDynamicVerbs keeps listeners from redoing their words.
        /// </summary>
        public void SetPersona(Persona? persona, bool persistant = false, GrammarGender grammarGender = GrammarGender.MaleGender, bool needsUpdateAllDynamicVerbs = true)
        {
            if (persistant)
            {
                persistentPersona = persona ?? Persona.FirstSingular;
                persistentGender = grammarGender;
                oneTimePersona = null;
                oneTimeGender = null;
            }
            else
            {
                oneTimePersona = persona;
                oneTimeGender = grammarGender;
            }
            plural = false;
            if (needsUpdateAllDynamicVerbs)
                VerbalInputChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetMoodAndTense(MoodAndTense moodAndTense, bool persistant = false, bool needsUpdateAllDynamicVerbs = true)
        {
            if (persistant)
            {
                persistentMoodAndTense = moodAndTense;
                oneTimeMoodAndTense = null;
            }
            else
            {
                oneTimeMoodAndTense = moodAndTense;
            }
            if (needsUpdateAllDynamicVerbs)
                VerbalInputChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises both events, since number changes conjugated verbs and declined nouns alike.
        /// </summary>
        public void SwitchPlural()
        {
            plural = !plural;
            VerbalInputChanged?.Invoke(this, EventArgs.Empty);
            NounInputChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetGrammarCase(GrammarCase grammarCase, bool persistant = false, bool needsUpdateAllDynamicVerbs = true)
        {
            if (persistant)
            {
                persistentCase = grammarCase;
                oneTimeCase = null;
            }
            else
            {
                oneTimeCase = grammarCase;
            }
            if (needsUpdateAllDynamicVerbs)
                NounInputChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Conjugates the verb (given in any form) with the current choices; when the use counts,
        /// the one-time choices are spent.
        /// </summary>
        public string ConjugateVerb(string wordToConjugate, bool affectsPersistance = false)
        {
            // Empty or whitespace input, or a word the conjugator cannot bring to an infinitive,
            // returns the not-conjugatable marker instead of throwing.
            string result = VerbConjugatorBase.ToDisplayWhenNotConjugatable;
            if (!string.IsNullOrWhiteSpace(wordToConjugate))
            {
                var infinitive = ConjugateToInfinitive(wordToConjugate);
                if (infinitive != VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                    result = verbConjugator.ConjugateVerb(infinitive, oneTimeMoodAndTense ?? persistentMoodAndTense, CurrentPersona, oneTimeGender ?? persistentGender);
            }
            // One-time choices are spent even when the word could not be conjugated, and the event
            // fires only if something was actually cleared.
            if (affectsPersistance && (oneTimePersona != null || oneTimeMoodAndTense != null || oneTimeGender != null))
            {
                oneTimePersona = null;
                oneTimeMoodAndTense = null;
                oneTimeGender = null;
                VerbalInputChanged?.Invoke(this, EventArgs.Empty);
            }
            return result;
        }

        /// <summary>
        /// The infinitive of a conjugated verb; a word already in the infinitive is kept.
        /// </summary>
        public string ConjugateToInfinitive(string text) => verbConjugator.GetInfinitiveFromConjugatedVerb(text);

        public string ReConjugateLatestVerbOnField(string textField, int cursorPosition, out string previouslyConjugatedVerb)
        {
            // The cursor is clamped to the text. Cursor 50 on a 20-character text reads all 20
            // characters, and a negative cursor reads nothing, so only text before the cursor is
            // searched for a verb.
            var head = textField.Substring(0, Math.Max(0, Math.Min(cursorPosition, textField.Length)));
            previouslyConjugatedVerb = verbConjugator.ExtractVerbAtEndOfPhrase(head);
            if (previouslyConjugatedVerb == VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                return previouslyConjugatedVerb;
            return ConjugateVerb(previouslyConjugatedVerb, true);
        }

        public string GetAllTextWithReConjugatedVerb(string fullTextField, int cursorPosition)
        {
            // By the time this returns, the one-time choices are already spent, even when the
            // replacement below leaves the text unchanged.
            var newVerb = ReConjugateLatestVerbOnField(fullTextField, cursorPosition, out var oldVerb);
            if (oldVerb == VerbConjugatorBase.ToDisplayWhenNotConjugatable || newVerb == VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                return fullTextField;
            int start = fullTextField.LastIndexOf(oldVerb, Math.Max(0, Math.Min(cursorPosition, fullTextField.Length) - 1), StringComparison.Ordinal);
            return start < 0 ? fullTextField : fullTextField.Substring(0, start) + newVerb + fullTextField.Substring(start + oldVerb.Length);
        }

        /// <summary>
        /// Matching ignores case, so "firstsingular" parses, while a name that is not a Persona
        /// throws ArgumentException.
        /// </summary>
        public Persona StringToPersona(string persona) => (Persona)Enum.Parse(typeof(Persona), persona, true);

        /// <summary>
        /// Declines the noun into the current case and number (Russian); in other languages the
        /// noun is kept.
        /// </summary>
        public string ConjugateNoun(string nounToConjugate, bool affectsPersistance = false)
        {
            string result = nounToConjugate;
            if (!string.IsNullOrWhiteSpace(nounToConjugate) && verbConjugator.GetCurrentLanguage() == Language.Русский)
            {
                // The declensor is built on the first Russian noun only and then reused.
                nounDeclensor ??= new RussianNounDeclensor();
                result = nounDeclensor.ApplyCase(nounToConjugate, oneTimeCase ?? persistentCase, plural);
            }
            // The one-time case is spent here even when the language is not Russian and the noun
            // came back unchanged.
            if (affectsPersistance && oneTimeCase != null)
            {
                oneTimeCase = null;
                NounInputChanged?.Invoke(this, EventArgs.Empty);
            }
            return result;
        }
    }
}
