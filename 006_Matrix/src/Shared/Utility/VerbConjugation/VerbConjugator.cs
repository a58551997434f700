/*
 * Delegates all conjugation to one language-specific VerbConjugatorBase, chosen from the current
 * user's prediction language. That conjugator is built at construction. It is rebuilt when the
 * UserPredictionLanguage setting changes or the user changes, and each rebuild disposes the old
 * one and raises LanguageChanged. A NotSupportedException during the switch falls back to English.
 */
using System;
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Shared.Utility.VerbConjugation
{
    /// <summary>
    /// Provides methods for conjugating verbs in a given language and for a specific persona.
    /// </summary>
    public class VerbConjugator : IVerbConjugator, IDisposable
    {
        /// <summary>
        /// Owned by this class: it is replaced and disposed on each language switch, and disposed
        /// again in Dispose.
        /// </summary>
        private VerbConjugatorBase _currentConjugator;
        private readonly ICurrentStateService _currentStateService;
        private bool _disposed;
        /// <summary>
        /// Gets the current language used for conjugation.
        /// </summary>
        private Language currentLanguage;

        /// <summary>
        /// Event raised when the language is changed.
        /// </summary>
        public event EventHandler<Language> LanguageChanged;

        public VerbConjugator(ICurrentStateService currentStateService)
        {
            _currentStateService = currentStateService ?? throw new ArgumentNullException(nameof(currentStateService));
            // Built before the handlers are attached, so no event can arrive while
            // _currentConjugator is still null.
            InitializeConjugator(_currentStateService.CurrentUserSettings.UserPredictionLanguage);
            // Both subscriptions keep this instance referenced by the service until Dispose
            // removes them.
            _currentStateService.CurrentUserSettings.PropertyChanged += OnUserSettingsPropertyChanged;
            _currentStateService.UserChanged += _currentStateService_UserChanged;
        }

        private void InitializeConjugator(Language language)
        {
            // Skips rebuilding when the language is unchanged. The null check forces creation on
            // the first call, even when the language equals the field's default value.
            if (language == currentLanguage && _currentConjugator != null)
                return;

            // Recorded before construction. After a NotSupportedException for another language,
            // the English retry therefore sees a different language and builds a fresh conjugator.
            currentLanguage = language;
            _currentConjugator?.Dispose();

            switch (language)
            {
                case Language.English:
                    _currentConjugator = new EnglishConjugator();
                    break;
                case Language.Italiano:
                    _currentConjugator = new ItalianConjugator();
                    break;
                case Language.Русский:
                    _currentConjugator = new RussianVerbConjugator();
                    break;
                case Language.Español:
                    _currentConjugator = new SpanishVerbConjugator();
                    break;
                case Language.Deutsch:
                    _currentConjugator = new GermanVerbConjugator();
                    break;
                case Language.Français:
                    _currentConjugator = new FrenchVerbConjugator();
                    break;
                // Languages without a case here get the English conjugator instead of an error.
                default:
                    _currentConjugator = new EnglishConjugator();
                    break;
            }
        }

        private void OnUserSettingsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserSettings.UserPredictionLanguage))
                SwapLanguageTo(_currentStateService.CurrentUserSettings.UserPredictionLanguage);
        }


        private void _currentStateService_UserChanged(object? sender, PropertyValueChangedEventArgs<User> e)
        {
            // The new user's settings are read through the service, so the language follows
            // whoever is now current.
            SwapLanguageTo(_currentStateService.CurrentUserSettings.UserPredictionLanguage);
        }

        private void SwapLanguageTo(Language newLanguage)
        {
            try
            {
                InitializeConjugator(newLanguage);
                // Raised with a null sender, including when the language did not change and no
                // rebuild took place.
                LanguageChanged?.Invoke(null, newLanguage);
            }
            catch (NotSupportedException)
            {
                // Only NotSupportedException triggers the English fallback; any other exception
                // propagates to whoever raised the settings or user event.
                InitializeConjugator(Language.English);
                LanguageChanged?.Invoke(null, Language.English);
            }
        }

        public System.Collections.Generic.HashSet<MoodAndTense> GetAvailableMoodsAndTenses() =>
            _currentConjugator.GetValidMoodsAndTenses();

        public MoodAndTense GetDefaultMoodAndTense() => _currentConjugator.GetDefaultMoodAndTense();

        public string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Persona? persona = null,
            GrammarGender gender = GrammarGender.MaleGender)
        {
            return _currentConjugator.ConjugateVerb(infinitiveVerb, moodAndTense, persona, gender);
        }

        /// <summary>
        /// Unlike the MoodAndTense overload, this checks the pair against the current language,
        /// ignoring case. Example: ('Indicativo', 'PRESENTE') passes when ('indicativo',
        /// 'presente') is listed.
        /// </summary>
        public string ConjugateVerb(string infinitiveVerb, string mood, string tense, Persona? persona = null,
            GrammarGender gender = GrammarGender.MaleGender)
        {
            var moodAndTense = new MoodAndTense(mood, tense);
            if (!_currentConjugator.GetValidMoodsAndTenses().Contains(moodAndTense))
                throw new ArgumentException(
                    $"The combination of mood '{mood}' and tense '{tense}' is not valid for the current language.");
            return _currentConjugator.ConjugateVerb(infinitiveVerb, moodAndTense, persona, gender);
        }

        public string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
        {
            return _currentConjugator.GetInfinitiveFromConjugatedVerb(conjugatedVerb);
        }

        public string ExtractVerbAtEndOfPhrase(string phrase) =>
            _currentConjugator.ExtractVerbAtEndOfPhrase(phrase);

        /// <summary>
        /// After an English fallback this reports English.
        /// </summary>
        public Language GetCurrentLanguage() => currentLanguage;

        public void Dispose()
        {
            if (!_disposed)
            {
                // Unsubscribe from events
                _currentStateService.CurrentUserSettings.PropertyChanged -= OnUserSettingsPropertyChanged;
                _currentStateService.UserChanged -= _currentStateService_UserChanged;

                // Dispose of the current conjugator
                _currentConjugator?.Dispose();

                _disposed = true;
            }
        }

        public static void Test()
        {
            // Resolves the concrete CurrentStateService from the app container. The results of
            // both calls are discarded, and the Italian input goes to whichever conjugator is
            // active.
            var conjugator = new VerbConjugator(App.Container.Resolve<CurrentStateService>());

            conjugator.GetAvailableMoodsAndTenses();
            conjugator.ConjugateVerb("mangiare", new MoodAndTense("indicativo", "presente"), Persona.FirstSingular,
                GrammarGender.MaleGender);
        }
    }
}
