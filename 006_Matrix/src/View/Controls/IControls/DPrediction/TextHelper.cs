/*
 * Splits the text area content into phrases and saves newly completed ones to the current user's
 * settings and repository. It also pages the user's saved phrases through the grid's
 * phrase-preview cells. The CurrentTextAreaText setter triggers parsing, which rebuilds
 * _currentPhrases; the cursor and next-phrase lookups then read that list. Paging needs
 * CanSetAutoConfigurationForPhrases to be true and PhrasesPreviewCellContainers set, which happens
 * on grid appearance or change. Each paging call attaches one-shot handlers to IControlsHelper
 * events before delegating. The associated-items handler records the first shown index that
 * PreviousPhrases later starts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Matrix.DataAccess;
using Autofac;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class TextHelper : IControlHelperBase
    {
        /// <summary>
        /// Phrase preview index.
        /// </summary>
        public int LastPhrasePreviewsShownIndex { get; set; } = -1;
        /// <summary>
        /// Set from the first associated item index reported by IControlsHelper, or -1 when none
        /// are reported.
        /// </summary>
        public int FirstPhrasePreviewsShownIndex { get; set; } = -1;
        string _currentTextAreaText;
        /// <summary>
        /// Gets/sets the current text area content.
        /// </summary>
        public string CurrentTextAreaText
        {
            get => _currentTextAreaText;
            set
            {
                var oldValue = _currentTextAreaText;
                // Identical text is ignored, so reassigning the same content never reparses or
                // saves phrases.
                if (string.Equals(oldValue, value)) return;
                _currentTextAreaText = value;
                // Whitespace is stripped from both sides before the containment test. With AI
                // output "Hello world." and text "Hello  world.", both become "Helloworld.", so
                // the text counts as AI-produced and phrase saving is turned off.
                var isPresentedInTheLastAIOutput = Regex.Replace(Shared.Services.MatrixAIService.LastAIOutput, "\\s+", "").Contains(Regex.Replace(value, "\\s+", ""));
                // The returned task is not awaited, so the setter returns while parsing and any
                // repository writes may still be running.
                OnCurrentTextAreaTextChanged(oldValue, value, !isPresentedInTheLastAIOutput);
            }
        }
        CursorPosition _lastTextAreaCursorPositionStored { get; set; }
        /// <summary>
        /// Resolved from the application container when the helper is constructed.
        /// </summary>
        IGenericRepository<User> userRepository = App.Container.Resolve<IGenericRepository<User>>();
        /// <summary>
        /// To decide whether to apply the automatic configuration of the phrase previews or not.
        /// </summary>
        public bool CanSetAutoConfigurationForPhrases { get; set; }
        public IEnumerable<CellContainer> PhrasesPreviewCellContainers { get; private set; }
        List<TextPortion> _currentPhrases { get; set; }
        TextPortion _lastReadPhrase { get; set; }
        Dictionary<int, IEnumerable<TextPortion>> Paragraphs { get; set; }
        /// <summary>
        /// Content type string used to find the ordered cell containers that host PhrasePreview
        /// controls.
        /// </summary>
        string _phrasePreviewContentType { get; set; } = typeof(PhrasePreview.PhrasePreview).FullName;
        internal override void Init()
        {
            base.Init();
        }
        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(this, "ShowPreviousPhrases", (s, m) => NextPhrases(m));
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(this, "ShowNextPhrases", (s, m) => PreviousPhrases(m));
        }
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "ShowPreviousPhrases");
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "ShowNextPhrases");
        }
        internal override void OnPlayerGridAppeared()
        {
            // Cell containers are fetched again here because a newly shown grid may hold different
            // preview cells.
            PhrasesPreviewCellContainers = IControlsHelper.GetOrderedCellContainers(_phrasePreviewContentType);
            RefreshDisplayedPhrases();
        }
        protected override void OnCurrentGridChanged()
        { 
            PhrasesPreviewCellContainers = IControlsHelper.GetOrderedCellContainers(_phrasePreviewContentType);
            RefreshDisplayedPhrases();
        }
        private void RefreshDisplayedPhrases()
        {
            // When auto configuration is off, the cells and LastPhrasePreviewsShownIndex are left
            // untouched.
            if (!CanSetAutoConfigurationForPhrases) return;
            var phrases = UserSettings?.UserPhrases;
            // Fills the preview cells from index 0, and the returned value becomes the point
            // NextPhrases continues from.
            LastPhrasePreviewsShownIndex = SetListItemsConfiguration(_phrasePreviewContentType, phrases, PhrasesPreviewCellContainers, 0);
        }
        public override int NextItems(string contentType, IEnumerable<object> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
        {
            if (!CanSetAutoConfigurationForPhrases) return startingIndex;
            // Removing before adding keeps exactly one subscription per event, and each handler
            // also unsubscribes itself once it fires.
            IControlsHelper.MoreItemsSet -= IControlsHelper_MorePhrasesSet; IControlsHelper.MoreItemsSet += IControlsHelper_MorePhrasesSet;
            IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSetForPhrases; IControlsHelper.AssociatedItemsSet += IControlsHelper_AssociatedItemsSetForPhrases;
            return IControlsHelper.NextItems(contentType, involvedList, cellContainers, startingIndex);
        }
        public void NextPhrases(string message)
        {
            if (!CanSetAutoConfigurationForPhrases) return;
            var phrases = UserSettings?.UserPhrases;
            // Resumes after the last shown phrase and stores the new last index for the next call.
            LastPhrasePreviewsShownIndex = NextItems(_phrasePreviewContentType, phrases, PhrasesPreviewCellContainers, LastPhrasePreviewsShownIndex);
        }
        public override int PreviousItems(string contentType, IEnumerable<object> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
        {
            if (!CanSetAutoConfigurationForPhrases) return startingIndex;
            IControlsHelper.MoreItemsSet -= IControlsHelper_MorePhrasesSet; IControlsHelper.MoreItemsSet += IControlsHelper_MorePhrasesSet;
            IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSetForPhrases; IControlsHelper.AssociatedItemsSet += IControlsHelper_AssociatedItemsSetForPhrases;
            return IControlsHelper.PreviousItems(contentType, involvedList, cellContainers, startingIndex);
        }
        public void PreviousPhrases(string message)
        {
            if (!CanSetAutoConfigurationForPhrases) return;
            var phrases = UserSettings?.UserPhrases;
            // Pages backwards from the first index shown, which the associated-items handler
            // recorded during the previous paging call.
            LastPhrasePreviewsShownIndex = PreviousItems(_phrasePreviewContentType, phrases, PhrasesPreviewCellContainers, FirstPhrasePreviewsShownIndex);
        }
        private void IControlsHelper_MorePhrasesSet(object sender, EventArgs e)
        {
            // Re-raises the event from this helper with empty item arguments, then detaches so it
            // fires only once per paging call.
            RiseMoreItemsSet(this, new ItemsEventArgs(null));
            IControlsHelper.MoreItemsSet -= IControlsHelper_MorePhrasesSet;
        }
        /// <summary>
        /// Called back when the IControlsHelper sets the associated items.
        /// </summary>
        private void IControlsHelper_AssociatedItemsSetForPhrases(object sender, IEnumerable<int> e)
        {
            // Only the first reported index is kept; a null or empty sequence resets it to -1.
            if (e != null && e.Any()) FirstPhrasePreviewsShownIndex = e.FirstOrDefault();
            else FirstPhrasePreviewsShownIndex = -1;
            RiseAssociatedItemsSet(this, e);
            IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSetForPhrases;
        }
        /// <summary>
        /// Store the last read phrase in the text area.
        /// </summary>
        public void StoreLastReadPhrase(TextPortion phrase)
        {
            _lastReadPhrase = phrase;
        }
        public TextPortion GetLastReadPhrase()
        {
            return _lastReadPhrase;
        }
        public int GetPhraseIndex(TextPortion phrase)
        {
            int index = -1;
            if (phrase != null)
            {
                // IndexOf uses TextPortion equality; with no parsed list the result is null and
                // the method returns -1.
                var phraseIndex = _currentPhrases?.IndexOf(phrase);
                if (phraseIndex.HasValue) index = phraseIndex.Value;
            }
            return index;
        }
        public TextPortion GetNextPhrase(TextPortion phrase)
        {
            TextPortion result = null;
            if (phrase != null)
            {
                var index = GetPhraseIndex(phrase);
                if (index > -1)
                {
                    var count = _currentPhrases?.Count;
                    // Requires a following element. With 3 phrases and index 2, count 3 is not
                    // greater than 3, so the last phrase yields null.
                    if (count > index + 1) result = _currentPhrases?[index + 1];
                }
            }
            return result;
        }
        /// <summary>
        /// To call at each change of the text area content to sync the phrases.
        /// </summary>
        async Task OnCurrentTextAreaTextChanged(string oldValue, string newValue, bool userPhraseSavingActivated)
        {
            try
            {
                // Splits on CRLF, CR or LF; each line is treated as a paragraph with a 1-based
                // lineIndex.
                var lines = Regex.Split(newValue, @"\r\n|\r|\n");
                Dictionary<int, IEnumerable<TextPortion>> paragraphs = null;
                List<TextPortion> totalPhrases = null;
                // Running character offset across the whole text, advanced only by the lengths of
                // the phrases.
                var index = 0;
                int i = 0;
                foreach (var line in lines)
                {
                    var lineIndex = i + 1;
                    if (paragraphs == null) paragraphs = new Dictionary<int, IEnumerable<TextPortion>>();
                    // The lookbehind splits at the start of the line and after every '.', '!' or
                    // '?'; Skip(1) drops the empty piece at position 0. For "Hi. Bye!" the result
                    // is "Hi." and " Bye!", plus a trailing empty piece skipped below.
                    var phrases = Regex.Split(line, @"(?<=[\.!\?]|^)").Skip(1);
                    if (totalPhrases == null) totalPhrases = new List<TextPortion>();
                    List<TextPortion> paragraphPhrases = null;
                    foreach (var p in phrases)
                    {
                        if (string.IsNullOrEmpty(p)) continue;
                        var trimmedPhrase = p;
                        // Character bounds are inclusive: "Hi." at offset 0 spans 0 to 2, and the
                        // following " Bye!" spans 3 to 7.
                        TextPortion textPortion = new TextPortion(trimmedPhrase, index, index + p.Length - 1, lineIndex);
                        if (paragraphPhrases == null) paragraphPhrases = new List<TextPortion>();
                        paragraphPhrases.Add(textPortion);
                        index += p.Length;
                        // Only finished phrases, ending in '.', '!' or '?' and holding at least
                        // one letter or digit, go on to saving; "..." or an unfinished tail is
                        // skipped.
                        if ((!textPortion.TrimmedText.EndsWith(".") && !textPortion.TrimmedText.EndsWith("!") && !textPortion.TrimmedText.EndsWith("?")) || !textPortion.TrimmedText.Any(element => char.IsLetter(element) || char.IsNumber(element))) continue;
                        // Saves only when the phrase list exists and lacks this phrase and saving
                        // is active; a null UserSettings or phrase list makes the comparison
                        // non-false and skips it.
                        if (!(UserSettings?.UserPhrases?.Any(element => element == textPortion.TrimmedText) == false && userPhraseSavingActivated)) continue;
                        UserSettings.AddUserPhrase(textPortion.TrimmedText);
                        // The whole settings object is serialized and pushed to the current state,
                        // and then to the stored user record fetched by the current user's ID.
                        var userSettings = JsonConvert.SerializeObject(UserSettings);
                        CurrentStateService.SetCurrentUserSettings(userSettings);
                        var user = await userRepository.GetByIdAsync(CurrentStateService.CurrentUser.ID);
                        user.UserSettings = userSettings;
                        await userRepository.UpdateAsync(CurrentStateService.CurrentUser.ID, user);
                    }
                    // Lines with no phrases get no paragraph entry.
                    if (paragraphPhrases != null)
                    {
                        paragraphs.Add(lineIndex, paragraphPhrases);
                        totalPhrases.AddRange(paragraphPhrases);
                    }
                    paragraphPhrases = null;
                    i++;
                }
                // The parsed list replaces the previous one wholesale before the previews are
                // refreshed.
                _currentPhrases = totalPhrases;
                RefreshDisplayedPhrases();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Store the last cursor position in the text area.
        /// </summary>
        public void StoreTextAreaCursorPosition(CursorPosition cursorPosition)
        {
            _lastTextAreaCursorPositionStored = cursorPosition;
        }
        public void StoreTextAreaCursorPosition(int characterIndex, int wordIndex, int lineIndex, int paragraphIndex)
        {
            CursorPosition textAreaCursorPosition = new CursorPosition(characterIndex, wordIndex, lineIndex, paragraphIndex);
            StoreTextAreaCursorPosition(textAreaCursorPosition);
        }
        public CursorPosition GetLastTextAreaCursorPositionStored() { return _lastTextAreaCursorPositionStored; }
        /// <summary>
        /// Inverse of GetFirstCursorPositionInTextPortion, according to the given cursor position, returns the text portion that is nearer before the given cursor position
        /// </summary>
        public TextPortion GetTextPortionByCursorPosition(int position)
        {
            TextPortion result = null;
            if (_currentPhrases == null) return result;
            // Picks the last phrase starting at or before the position, skipping whitespace-only
            // portions; null when none qualify.
            result = _currentPhrases.Where(element => element.FirstPossibleCursorIndex <= position && !string.IsNullOrWhiteSpace(element.FullText)).LastOrDefault();
            return result;
        }
        /// <summary>
        /// Gets the sentence of the current cursor position.
        /// </summary>
        public string GetPhraseByCursorPosition(int position)
        {
            if (_currentPhrases == null) return null;
            // The position must fall inside the inclusive range. Position 3 matches " Bye!" (3 to
            // 7), not "Hi." (0 to 2).
            var phrases = _currentPhrases.Where(element => position >= element.FirstCharacterIndex && position <= element.LastCharacterIndex);
            return phrases.FirstOrDefault()?.TrimmedText;
        }
        internal override void SelectFromPreview(object item)
        {
            // Only string items are forwarded, as a "WritePhrase" message carrying the phrase
            // text.
            if (item is string writtenPhrase) MessagingCenter.Send<TextHelper, string>(this, "WritePhrase", writtenPhrase);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
