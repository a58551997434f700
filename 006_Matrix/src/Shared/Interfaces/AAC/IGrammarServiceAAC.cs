/*
 * Declares a grammar service for typed text. It lists the available moods and tenses, personas,
 * genders and cases, and stores the persona, mood and tense or case that is chosen. It conjugates
 * verbs and nouns and re-conjugates text around a cursor position. Two events report changes to
 * verbal and noun input.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.VerbConjugation;
using System;
using System.Collections.Generic;

namespace Matrix.Shared.Interfaces.AAC;
public interface IGrammarServiceAAC
{
    event EventHandler VerbalInputChanged;

    event EventHandler NounInputChanged;

    List<string> GetAvaiableMoodAndTenses();

    List<string> GetAvaiablePersonas();

    List<GrammarGender> GetAvaiableGrammarGenders();

    /// <summary>
    /// A call that passes only a persona gets the defaults: not persistent, male gender, and the
    /// dynamic-verb update requested.
    /// </summary>
    void SetPersona(Persona? persona, bool persistant = false, GrammarGender grammarGender = GrammarGender.MaleGender, bool needsUpdateAllDynamicVerbs = true);

    void SetMoodAndTense(MoodAndTense moodAndTense, bool persistant = false, bool needsUpdateAllDynamicVerbs = true);

    void SwitchPlural();

    string ConjugateVerb(string wordToConjugate, bool affectsPersistance = false);

    string GetAllTextWithReConjugatedVerb(string fullTextField, int cursorPosition);

    string ReConjugateLatestVerbOnField(string textField, int cursorPosition, out string previouslyConjugatedVerb);

    string ConjugateToInfinitive(string text);

    Persona StringToPersona(string persona);

    List<string> GetAvaiableCases();

    string ConjugateNoun(string nounToConjugate, bool affectsPersistance = false);

    void SetGrammarCase(GrammarCase grammarCase, bool persistant = false, bool needsUpdateAllDynamicVerbs = true);
}
