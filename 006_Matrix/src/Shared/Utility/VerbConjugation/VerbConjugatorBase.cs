/*
 * Defines the contract each language conjugator fulfils: it lists its valid mood and tense pairs
 * and a default pair, and conjugates an infinitive for a persona and gender. It also maps a
 * conjugated form back to its infinitive and picks out the verb that ends a phrase. VerbConjugator
 * holds one instance at a time and forwards its calls to it.
 */
using System;
using System.Collections.Generic;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.VerbConjugation
{
    public abstract class VerbConjugatorBase : IDisposable
    {
        /// <summary>
        /// A single static, writable value shared by every conjugator; assigning it changes it for
        /// all of them.
        /// </summary>
        public static string ToDisplayWhenNotConjugatable = "-";

        /// <summary>
        /// Gets the set of valid moods supported by the conjugator.
        /// </summary>
        protected abstract HashSet<string> ValidMoods { get; }

        /// <summary>
        /// Gets the set of valid tenses supported by the conjugator.
        /// </summary>
        protected abstract HashSet<string> ValidTenses { get; }

        /// <summary>
        /// Gets the set of valid combinations of moods and tenses supported by the conjugator.
        /// </summary>
        protected abstract HashSet<MoodAndTense> ValidMoodsAndTenses { get; }

        public abstract HashSet<MoodAndTense> GetValidMoodsAndTenses();
        public abstract MoodAndTense GetDefaultMoodAndTense();

        public abstract string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null,
            GrammarGender gender = GrammarGender.MaleGender);

        public abstract string ConjugateVerb(string infinitiveVerb, string mood, string tense,
            Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender);

        public abstract string GetInfinitiveFromConjugatedVerb(string conjugatedVerb);
        
        public abstract string ExtractVerbAtEndOfPhrase(string phrase);
        
        protected abstract void Dispose(bool disposing);
        
        /// <summary>
        /// Always passes true, since there is no finalizer calling Dispose(false).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
