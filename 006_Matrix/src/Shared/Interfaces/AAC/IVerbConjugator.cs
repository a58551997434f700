/*
 * Declares a disposable verb conjugator that reports its moods, tenses and language. It conjugates
 * an infinitive either from a MoodAndTense value or from separate mood and tense strings, and maps
 * a conjugated verb back to its infinitive. LanguageChanged carries a Language value.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.VerbConjugation;
using System;
using System.Collections.Generic;

namespace Matrix.Shared.Interfaces.AAC;

public interface IVerbConjugator : IDisposable
{
    HashSet<MoodAndTense> GetAvailableMoodsAndTenses();

    MoodAndTense GetDefaultMoodAndTense();

    string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender);

    string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null, GrammarGender gender = GrammarGender.MaleGender);

    string GetInfinitiveFromConjugatedVerb(string conjugatedVerb);

    string ExtractVerbAtEndOfPhrase(string phrase);

    Language GetCurrentLanguage();

    public event EventHandler<Language> LanguageChanged;
}
