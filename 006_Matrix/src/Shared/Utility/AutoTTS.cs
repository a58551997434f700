/*
 * Speaks a tail of the typed text through the platform text-to-speech service, choosing that tail
 * by the current user's AutoTTSSelected setting; it does nothing when the text is empty, the
 * container is missing or no setting matches.
 */
using System.Linq;
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Xamarin.Forms;

namespace Matrix.Shared.Utility
{
    /// <summary>
    /// Speaks what the user writes, as the user's AutoTTSSelected setting asks: each letter, each
    /// finished word (on a space) or each finished phrase (on . ! ?).
    /// </summary>
    public static class AutoTTS
    {
        public static void AutoSpeak(string text)
        {
            if (string.IsNullOrEmpty(text) || App.Container == null)
                return;

            var settings = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
            string toSpeak = null;
            // A null settings object switches on null and matches no case, so nothing is spoken.
            switch (settings?.AutoTTSSelected)
            {
                case AutoTTSType.EveryLetter:
                    toSpeak = text.Substring(text.Length - 1);
                    break;
                case AutoTTSType.EveryWord:
                    if (text.EndsWith(" "))
                        toSpeak = text.TrimEnd().Split(' ').LastOrDefault();
                    break;
                case AutoTTSType.EveryPhrase:
                    // Drops the closing mark and keeps the last sentence, trimmed: "Ciao. Come
                    // stai?" gives "Come stai".
                    if (".!?".IndexOf(text[text.Length - 1]) >= 0)
                        toSpeak = text.Substring(0, text.Length - 1).Split('.', '!', '?').Last().Trim();
                    break;
            }

            if (!string.IsNullOrWhiteSpace(toSpeak))
                DependencyService.Get<ITextToSpeech>()?.Speak(toSpeak);
        }
    }
}
