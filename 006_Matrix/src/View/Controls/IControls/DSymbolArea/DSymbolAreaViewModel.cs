using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.VerbConjugation;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.PredictionCell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DSymbolArea
{
    /// <summary>
    /// View model for the symbol text area. It keeps two lists in step: displayedCustomSybols,
    /// whose TextIndex values are character offsets into InputText, and DSymbolsItemDisplayed,
    /// whose TextIndex values are token indices from SplitByCharType. Any edit to InputText must
    /// also shift or drop the custom symbols, or the redraw will match them against the wrong text.
    /// </summary>
    internal class DSymbolAreaViewModel : VMPluginContent<DSymbolAreaConfiguration>
    {

        #region Properties

        ObservableCollection<DSymbolItem> dSymbolsItemDisplayed;

        /// <summary>
        /// Symbols inserted from predictions or symbol buttons. TextIndex is the character offset
        /// where SymbolName starts in InputText, so "ciao" inserted at offset 6 covers characters 6
        /// to 9.
        /// </summary>
        List<DSymbolItem> displayedCustomSybols { get; set; } = new List<DSymbolItem>();

        /// <summary>
        /// Cursor position before the last change. HandleTextChange uses it to find which custom
        /// symbols a typed character touched, because CurrentCursorIndex may already have moved by
        /// then.
        /// </summary>
        int previousCursorIndex { get; set; }

        int currentCursorIndex;

        int currentSelectionLenght;

        /// <summary>
        /// Set while SendTextFromPredictionCell or SendTextImage edits InputText. HandleTextChange
        /// then anchors on CurrentCursorIndex instead of previousCursorIndex.
        /// </summary>
        bool isInjectingText { get; set; }

        /// <summary>
        /// While true, HandleTextChange does no index bookkeeping. The inserting method shifts the
        /// custom symbols itself, and without this flag each of its InputText writes would shift
        /// them a second time.
        /// </summary>
        bool isAddingCustomSymbol { get; set; }

        IPredictionEngine _predictionEngine;

        /// <summary>
        /// Lets only one redraw edit the displayed collection and the old word list at a time.
        /// </summary>
        readonly SemaphoreSlim redrawLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// All information needed to make the portal works as required
        /// </summary>
        public DSymbolAreaHelper CurrentIControlHelper { get; set; }

        public ObservableCollection<DSymbolItem> DSymbolsItemDisplayed
        {
            get => dSymbolsItemDisplayed;
            set
            {
                var oldValue = dSymbolsItemDisplayed;
                if (dSymbolsItemDisplayed == value) return;
                dSymbolsItemDisplayed = value;
                OnPropertyChanged(oldValue);
            }
        }

        string inputText = string.Empty;
        public string InputText
        {
            get => inputText;
            set
            {
                var oldValue = inputText;
                if (inputText == value) return;
                inputText = value;
                // The player service gets the text before change notification and
                // HandleTextChange, so anything reacting to the notification already reads the new
                // value.
                AppViewModel.App.PlayerService.CurrentDpredictionText = value;
                OnPropertyChanged(oldValue);
                // Runs after the field is assigned, so HandleTextChange and ShowSuggestions read
                // the new InputText.
                HandleTextChange(oldValue, value);
            }
        }

        public int CurrentCursorIndex
        {
            get => currentCursorIndex;
            set
            {
                var oldValue = currentCursorIndex;
                if (currentCursorIndex == value) return;
                // Stored before the new value, so previousCursorIndex is always the position just
                // left.
                previousCursorIndex = currentCursorIndex;
                currentCursorIndex = value;
                CurrentIControlHelper.CursorIndex = value;
                // Suggestions and the shift state depend on the text left of the cursor, so every
                // cursor move recomputes them.
                ShowSuggestions(InputText);
                OnPropertyChanged(oldValue);
            }
        }

        public int CurrentSelectionLenght
        {
            get => currentSelectionLenght;
            set
            {
                if (currentSelectionLenght == value) return;
                currentSelectionLenght = value;
            }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// Parameterless constructor with a query that matches no Content and NoSetCurrent set to
        /// true.
        /// </summary>
        public DSymbolAreaViewModel() : base(_ => false, null, true) { }

        public DSymbolAreaViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null,
                                    Includes<Content> Includes = null,
                                    bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent) { }
        public DSymbolAreaViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        #endregion

        #region Methods

        public override void Init()
        {
            // Init ends with CurrentIControlHelper set from the player service. If
            // AppViewModel.App is null, the helper is never assigned and the lines after the if
            // block use whatever value the property already holds.
            base.Init();

            _predictionEngine = DependencyService.Get<IPredictionEngine>();

            if (AppViewModel.App != null)
            {
                // The helper is kept on the player service, so text, cursor and symbols carry over
                // to the next instance of this view model.
                if (AppViewModel.App.PlayerService.CurrentDSymbolAreaHelper == null)
                {
                    var newDSymbolAreaHelper = new DSymbolAreaHelper();
                    AppViewModel.App.PlayerService.CurrentDSymbolAreaHelper = newDSymbolAreaHelper;
                }

                CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentDSymbolAreaHelper;
            }

            // The collection is assigned before InputText. The InputText setter calls
            // HandleTextChange, which redraws into DSymbolsItemDisplayed, so that collection must
            // already be set.
            DSymbolsItemDisplayed = CurrentIControlHelper.DSymbolsItemDisplayed;
            InputText = CurrentIControlHelper.TextDisplayed;
            // Set after InputText, so the cursor is checked against the restored text.
            CurrentCursorIndex = CurrentIControlHelper.CursorIndex;
            
            ShowSuggestions(InputText);
            
            // Subscriptions are tied to this instance and are removed in Dispose.
            SubscribeToMessaging();
        }

        void SubscribeToMessaging()
        {
            // Two "PushText" subscriptions exist. They differ by sender type, and only the
            // PluginBase one carries a DSymbolItem argument.
            MessagingCenter.Subscribe<PluginBase, DSymbolItem>(this, "PushText", (s, item) =>
            {
                SendTextImageFromSymbol(s, item);
            });
            MessagingCenter.Subscribe<PredictionCellViewModel>(this, "PushText", (s) =>
            {
                SendTextFromPredictionCell(s);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "PushShiftRelatedText", (s, text) =>
            {
                SendTextImage(s, text);
            });

            MessagingCenter.Subscribe<PluginBase>(this, "Grammar_ModifyPerson", (s) =>
            {
                ReConjugateAndInsertNewVerb(s);
            });
            MessagingCenter.Subscribe<PluginBase>(this, "Grammar_ModifyTense", (s) =>
            {
                ReConjugateAndInsertNewVerb(s);
            });
            MessagingCenter.Subscribe<PluginBase, TextConfiguration>(this, "Grammar_SetPredictionCellsAAC", (s, textPluginConf) =>
            {
                ShowVerbSuggestions(s, textPluginConf);
            });
            MessagingCenter.Subscribe<PluginBase>(this, "Read", (s) =>
            {
                ReadAllText(s);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ChangeTextTo", (PluginBase sender, string phrase) =>
            {
                // The cursor goes to 0 before the text is replaced. ShowSuggestions takes
                // Substring(0, CurrentCursorIndex), so an old index larger than the new phrase
                // would make it skip the update.
                CurrentCursorIndex = 0;
                InputText = phrase;
            });
        }


        void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, DSymbolItem>(this, "PushText");
            MessagingCenter.Unsubscribe<PredictionCellViewModel>(this, "PushText");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PushShiftRelatedText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Grammar_ModifyPerson");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Grammar_ModifyTense");
            MessagingCenter.Unsubscribe<PluginBase, TextConfiguration>(this, "Grammar_SetPredictionCellsAAC");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Read");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ChangeTextTo");
        }

        void ReadAllText(PluginBase s)
        {
            // Null, empty or whitespace-only text is not spoken.
            if (string.IsNullOrWhiteSpace(InputText)) return;
            DependencyService.Get<ITextToSpeech>().Speak(InputText);
        }

        /// <summary>
        /// Get the exact word at the cursor position (no whitespaces in the middle)
        /// </summary>
        /// <param name="cursorIndex"></param>
        /// <returns></returns>
        public static (string StringFound, int StartingIndex, int EndingIndex) GetWordAtCursorWithIndices(string inputText, int cursorIndex)
        {
            // Returns the word around the caret, with start inclusive and end exclusive. Example:
            // for "hello world" and cursor 8, it returns ("world", 6, 11). Whitespace and
            // punctuation end a word.
            if (string.IsNullOrEmpty(inputText))
                return (string.Empty, 0, 0);

            // Adjust cursor to the end of the previous character if at start
            int currentCharIndex = cursorIndex - 1;
            // Cursor 0 looks at character 0, so a word at the very start of the text is still
            // found.
            if (currentCharIndex < 0)
                currentCharIndex = 0;

            // If the character at current position is whitespace or punctuation, return empty string
            if (currentCharIndex > 0 && (char.IsWhiteSpace(inputText[currentCharIndex]) || char.IsPunctuation(inputText[currentCharIndex])))
            {
                // Example: for "hi, there" and cursor 3, the character before the caret is ',' and
                // the result is ("", 3, 3). At index 0 this check is skipped, so a leading space
                // goes through the scans and gives an empty word at 0.
                return (string.Empty, currentCharIndex + 1, currentCharIndex + 1); // No word found, but cursor is within a segment
            }

            // Find the beginning of the word
            int start = currentCharIndex;
            // Walks left while the previous character is part of the word.
            while (start > 0 && !char.IsWhiteSpace(inputText[start - 1]) && !char.IsPunctuation(inputText[start - 1]))
                start--;

            // Find the end of the word
            int end = currentCharIndex;
            // Walks right to the first whitespace or punctuation, or to the end of the text. The
            // end index is exclusive.
            while (end < inputText.Length && !char.IsWhiteSpace(inputText[end]) && !char.IsPunctuation(inputText[end]))
                end++;

            // A non-empty text is needed here. A cursor past Length would throw in the checks
            // above, and the caller clamps the cursor first for that reason.
            return (inputText.Substring(start, end - start), start, end);
        }

        /// <summary>
        /// Insert inputText at current index
        ///
        /// If inputText is longer than 1, create a custom symbol and add it to dSymbolsItemDisplayed
        /// 
        /// Save this custom symbol in displayedCustomSymbols
        /// </summary>
        /// <param name="predictionCellViewModel"></param>
        void SendTextFromPredictionCell(PredictionCellViewModel predictionCellViewModel)
        {
            // Inserts a prediction word so that it replaces the word at the caret. A single
            // character with no image goes in as plain text. Anything else becomes a custom symbol
            // followed by a space.
            string inputText = predictionCellViewModel.WordToDisplay;
            string imagePath = predictionCellViewModel.ImageToDisplay;

            if (string.IsNullOrWhiteSpace(inputText))
                return;

            // Every InputText write from here on sees isInjectingText. The single-character path
            // below returns without resetting it, so the flag stays true until the next full
            // insertion.
            isInjectingText = true;

            // Ensure CurrentCursorIndex is within bounds
            if (CurrentCursorIndex < 0)
                CurrentCursorIndex = 0;
            // Only the upper bound is clamped here. InputText is assumed not to be null at this
            // point.
            if (CurrentCursorIndex > InputText.Length)
                CurrentCursorIndex = InputText.Length;

            // Get the word to the left of the cursor and its indices
            (string wordToLeft, int wordStartingIndex, int wordEndingIndex) = GetWordAtCursorWithIndices(InputText, CurrentCursorIndex);

            // Update the current cursor index and selection length to the word to the left
            CurrentCursorIndex = wordStartingIndex;
            CurrentSelectionLenght = wordEndingIndex - wordStartingIndex;

            string inputTextTrimmed = inputText.Trim();

            // If inputText is a single character, just insert it at the current cursor position
            if (inputTextTrimmed.Length == 1 && string.IsNullOrWhiteSpace(imagePath))
            {
                // The selection length set above is not used on this path, so the partial word
                // stays in the text and the character is inserted at its start.
                InputText = InputText.Insert(CurrentCursorIndex, inputTextTrimmed);
                CurrentCursorIndex++;
                CurrentSelectionLenght = 0;
                return;
            }

            // From now on, the symbol is added as a customSymbol
            // After adding customSymbol for any reasons, call:
            // isAddingCustomSymbol = isInjectingText = false;
            isAddingCustomSymbol = true;

            // If currently after whitespace, use cursor position as CustomSymbol starting index
            // Else, will treat currentCursorIndex as starting index
            int customSymbolTextIndex;

            if (InputText == null)
                InputText = "";

            //// If text is selected:
            //// - Remove text selected
            //// - Remove image symbols on the text selected
            //// - Decrease the symbols index on the right side by the len of the text selected
            if (CurrentSelectionLenght > 0)
            {
                // The selection is removed before the insert, so the prediction replaces the
                // partial word. Custom symbols overlapping it are dropped, and those after it move
                // left by the removed length.
                InputText = InputText.Remove(CurrentCursorIndex, CurrentSelectionLenght);

                // CurrentCursorIndex is not changed by the Remove above, so the range still
                // matches the deleted text.
                var removedCustomSymbols = GetCustomStymbolsByIndexRange(CurrentCursorIndex, CurrentCursorIndex + CurrentSelectionLenght);
                RemoveCustomSymbols(removedCustomSymbols);

                // Where is evaluated lazily. The shift therefore applies to the symbols that
                // remain after RemoveCustomSymbols.
                var symbolsOnTheRightSide = displayedCustomSybols.Where(element => element.TextIndex >= CurrentCursorIndex);
                DecreaseSymbolsIndex(symbolsOnTheRightSide, CurrentSelectionLenght);
            }

            customSymbolTextIndex = CurrentCursorIndex;

            int addedTextLength = inputTextTrimmed.Length;

            // Insert image symbol at the current cursor index
            InputText = InputText.Insert(wordStartingIndex, inputTextTrimmed);
            var customSymbol = new DSymbolItem(Guid.NewGuid().ToString(), inputTextTrimmed, getFullImagePath(imagePath), customSymbolTextIndex);
            displayedCustomSybols.Add(customSymbol);

            // Position right after the inserted text
            int newCursorIndex = CurrentCursorIndex + addedTextLength;
            // At the end of the text, the last character is tested instead. If the text already
            // ends in whitespace, no extra space is added and the cursor goes one past the end.
            // That is allowed because the bounds checks above clamp it on the next insert.
            char nextChar = newCursorIndex >= InputText.Length ? InputText.LastOrDefault() : InputText[newCursorIndex];

            // Add a space after the inserted text if needed, otherwise skip the existing one
            if (!char.IsWhiteSpace(nextChar))
            {
                // Keeps the next word separate. The added space counts toward the shift of the
                // symbols that follow.
                InputText = InputText.Insert(newCursorIndex, " ");
                newCursorIndex++;
                addedTextLength++;
                CurrentCursorIndex = newCursorIndex;
            }
            else
            {
                CurrentCursorIndex = newCursorIndex + 1;
            }

            // Update the symbols after the current index by the added text lenght
            var symbolsAfterTheCustomSymbol = displayedCustomSybols?.Where(element => element.ID != customSymbol.ID &&
                                                                               element.TextIndex >= CurrentCursorIndex);

            IncreaseSymbolsIndex(symbolsAfterTheCustomSymbol, addedTextLength);

            // Runs while isAddingCustomSymbol is still true. The flags are reset only after the
            // token list has been rebuilt.
            RedrawSymbols();

            isAddingCustomSymbol = isInjectingText = false;
            // Leaving a selection length set would make the next insertion delete text.
            CurrentSelectionLenght = 0;
        }
        /// <summary>
        /// Inserts a word as a custom symbol and looks up its image when none is given. The method
        /// is async void, so callers continue before the image lookup finishes, and any exception
        /// is not returned to them.
        /// </summary>
        async void SendTextImage(PluginBase sender, string text, string imagePath = "")
        {
            // Applied before the empty check, so injection is disabled on the sender even when
            // nothing is inserted.
            if (sender != null) sender.CanDoInjection = false;

            if (string.IsNullOrWhiteSpace(text))
                return;

            isInjectingText = true;

            // Ensure CurrentCursorIndex is within bounds
            if (CurrentCursorIndex < 0)
                CurrentCursorIndex = 0;
            if (CurrentCursorIndex > InputText.Length)
                CurrentCursorIndex = InputText.Length;

            // The text is trimmed, so a space pushed alone becomes empty and falls through to the
            // custom-symbol path with an empty name.
            string textToInsert = text.Trim();

            // If inputText is only a character or a whitespace and no image path is passed, just insert it inside the current cursor position
            if (textToInsert.Length == 1 && string.IsNullOrWhiteSpace(imagePath))
            {
                InputText = InputText.Insert(CurrentCursorIndex, textToInsert);
                CurrentCursorIndex++;
                return;
            }

            // From now on, the symbol is added as a customSymbol
            // After adding customSymbol for any reasons, call:
            // isAddingCustomSymbol = isInjectingText = false;
            isAddingCustomSymbol = true;

            // If currently after whitespace, use cursor position as CustomSymbol starting index
            // Else, will treat currentCursorIndex as starting index
            int customSymbolTextIndex;

            if (InputText == null)
                InputText = "";

            //// If text is selected:
            //// - Remove text selected
            //// - Remove image symbols on the text selected
            //// - Decrease the symbols index on the right side by the len of the text selected
            if (CurrentSelectionLenght > 0)
            {
                InputText = InputText.Remove(CurrentCursorIndex, CurrentSelectionLenght);

                var removedCustomSymbols = GetCustomStymbolsByIndexRange(CurrentCursorIndex, CurrentCursorIndex + CurrentSelectionLenght);
                RemoveCustomSymbols(removedCustomSymbols);

                var symbolsOnTheRightSide = displayedCustomSybols.Where(element => element.TextIndex >= CurrentCursorIndex);
                DecreaseSymbolsIndex(symbolsOnTheRightSide, CurrentSelectionLenght);
            }

            customSymbolTextIndex = CurrentCursorIndex;

            int addedTextLength = textToInsert.Length;

            // Add a space symbol before if needed
            if (CurrentCursorIndex > 0 && !char.IsWhiteSpace(InputText[CurrentCursorIndex - 1]))
            {
                InputText = InputText.Insert(CurrentCursorIndex, " ");
                addedTextLength += 1;
                customSymbolTextIndex += 1;
            }

            // Insert image symbol at the current cursor index
            InputText = InputText.Insert(customSymbolTextIndex, textToInsert);

            if (string.IsNullOrWhiteSpace(imagePath))
            {
                // The lookup runs after the text is already inserted, with the flags still set.
                // The UI thread can process other edits while it waits, and those edits skip the
                // index bookkeeping.
                var searchResultImage = await App.Container.Resolve<ISymbolsService>().SearchImagesByExactNameAsync(textToInsert);

                if (searchResultImage.Count == 0)
                {
                    // When the exact form has no image, the infinitive is tried. For example, a
                    // conjugated verb gets its base verb's image.
                    var infiniteConcordance = App.Container.Resolve<IGrammarServiceAAC>().ConjugateToInfinitive(textToInsert);
                    if (infiniteConcordance != null && infiniteConcordance != VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                    {
                        searchResultImage = await App.Container.Resolve<ISymbolsService>().SearchImagesByExactNameAsync(infiniteConcordance);
                    }
                }

                // FirstOrDefault on an empty list gives a default tuple, so imagePath can be null.
                // getFullImagePath then returns it unchanged.
                imagePath = searchResultImage.FirstOrDefault().Item1;
            }

            var customSymbol = new DSymbolItem(Guid.NewGuid().ToString(), textToInsert, getFullImagePath(imagePath), customSymbolTextIndex);
            displayedCustomSybols.Add(customSymbol);

            // New cursor index
            int newCursorIndex = CurrentCursorIndex + addedTextLength;

            // Only the last character of the whole text is checked. An insert in the middle of
            // text that already ends in a space gets no trailing space.
            if (!char.IsWhiteSpace(InputText.LastOrDefault()))
            {
                InputText = InputText.Insert(newCursorIndex, " ");
                newCursorIndex += 1;
                addedTextLength += 1;
            }

            CurrentCursorIndex = newCursorIndex;

            // Update the symbols after the current index by the added text lenght
            var symbolsAfterTheCustomSymbol = displayedCustomSybols?.Where(element => element.ID != customSymbol.ID &&
                                                                               element.TextIndex >= CurrentCursorIndex);

            IncreaseSymbolsIndex(symbolsAfterTheCustomSymbol, addedTextLength);

            RedrawSymbols();

            isAddingCustomSymbol = isInjectingText = false;
        }

        void ReConjugateAndInsertNewVerb(PluginBase sender)
        {
            // Replaces the verb found by the grammar service with a new conjugation, by selecting
            // the old form and sending the new one through SendTextImage.
            if (InputText.Length == 0)
            {
                return;
            }

            var newConjugation = App.Container.Resolve<IGrammarServiceAAC>()
                .ReConjugateLatestVerbOnField(InputText, CurrentCursorIndex, out string oldConjugation);

            // When no verb can be conjugated, the text is left unchanged.
            if (oldConjugation == VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                return;

            // If the text ends with a whitespace, move the cursor one position to the left
            if (char.IsWhiteSpace(InputText.Last()))
            {
                // Steps back over a trailing space so the look-back window can start inside the
                // old verb.
                CurrentCursorIndex--;
            }

            // Look back from the cursor to find the position of the old conjugation
            int indexLookBackWindow = CurrentCursorIndex - oldConjugation.Length;
            indexLookBackWindow = indexLookBackWindow < 0 ? 0 : indexLookBackWindow;
            var tempIndex = InputText.IndexOf(oldConjugation, indexLookBackWindow);

            // Becomes -1 if the old form is not found after the window start.
            CurrentCursorIndex = tempIndex;
            CurrentSelectionLenght = oldConjugation.Length;

            // SendTextImage is async void. It reads the selection synchronously before its first
            // await, so clearing the selection on the next line comes after it has already been
            // used.
            SendTextImage(sender, newConjugation);

            CurrentSelectionLenght = 0;
        }

        void ShowVerbSuggestions(PluginBase sender, TextConfiguration textPluginConf)
        {
            DependencyService.Get<IPredictionEngine>().ShowVerbSuggestions(InputText, CurrentCursorIndex, textPluginConf.SelectedPersonas, textPluginConf.SelectedVerbalTenses, textPluginConf.GrammarGenderToUse);
        }

        void SendTextImageFromSymbol(PluginBase sender, DSymbolItem item)
        {
            if (item != null)
                SendTextImage(sender, item.SymbolName, item.SymbolImagePath);
        }

        /// <summary>
        /// Adjusts custom symbol offsets for edits typed directly by the user, then redraws. Text
        /// inserted by this class only updates state and suggestions here, because those methods
        /// shift their own symbols.
        /// </summary>
        internal void HandleTextChange(string oldText, string newText)
        {
            // Speaking, persisting and suggestions run for every change, including injected text.
            AutoTTS.AutoSpeak(newText);

            CurrentIControlHelper.TextDisplayed = newText;

            ShowSuggestions(newText);

            // Nothing else to do if the text did not change or a custom symbol is being added
            if (newText.Equals(oldText) || isAddingCustomSymbol)
                return;

            if (CurrentCursorIndex < 0)
                CurrentCursorIndex = 0;

            // In this method is not allowed to send symbols inside the inputText
            // Symbols can be added "SendTextAndImage()" and "ReEvaluateTextColor()"
            oldText = oldText ?? string.Empty;
            newText = newText ?? string.Empty;

            // Check if is an add action or a remove action
            if (newText.Length > oldText.Length)
            {
                // Add Action
                int stringChangeIndex = oldText.Zip(newText, (c1, c2) => c1 == c2).TakeWhile(b => b).Count();

                // Assumes a single contiguous insertion. Only the length of changedPart is used
                // below.
                string changedPart = newText.Substring(stringChangeIndex, newText.Length - oldText.Length);

                int indexToReffer = isInjectingText ? CurrentCursorIndex : previousCursorIndex;
                // Typing inside or directly next to a custom symbol breaks it, so every symbol
                // touching or containing the reference index is dropped.
                List<DSymbolItem> symbolsAfterPrevCursorIndex = displayedCustomSybols.Where(element => element.TextIndex + element.SymbolName.Length == indexToReffer || // touching after
                                                                                                     element.TextIndex == indexToReffer || // touching before
                                                                                                     (element.TextIndex <= indexToReffer &&
                                                                                                     !(element.TextIndex + element.SymbolName.Length < indexToReffer)) // contained
                                                                                                     ).ToList();

                RemoveCustomSymbols(symbolsAfterPrevCursorIndex);

                // Symbols at or after the first changed character move right by the inserted
                // length.
                var symbolsAffectedFromTextChange = displayedCustomSybols.Where(element => element.TextIndex >= stringChangeIndex)
                                                                              .OrderBy(element => element.TextIndex)
                                                                                .ToList();

                IncreaseSymbolsIndex(symbolsAffectedFromTextChange, changedPart.Length);
            }
            else
            {
                // Remove Action or Replace All
                int removedTextLength = oldText.Length - newText.Length;

                // Assumes the deletion started at the cursor, as after a backspace has moved the
                // caret. When the range would run past the old text, no offsets are changed.
                if (removedTextLength > 0 && CurrentCursorIndex + removedTextLength <= oldText.Length)
                {
                    string removedText = oldText.Substring(CurrentCursorIndex, removedTextLength);

                    // Any custom symbol that overlaps the deleted range, even partly, is dropped.
                    var customSymbolsInCurrentIndex = GetCustomStymbolsByIndexRange(CurrentCursorIndex, CurrentCursorIndex + removedText.Length);
                    RemoveCustomSymbols(customSymbolsInCurrentIndex);

                    var symbolsAffectedFromTextChange = displayedCustomSybols.Where(element => element.TextIndex >= CurrentCursorIndex)
                                                                                .OrderBy(element => element.TextIndex)
                                                                                    .ToList();


                    DecreaseSymbolsIndex(symbolsAffectedFromTextChange, removedText.Length);
                }
            }

            // Custom symbol lookup is only up to date after the offsets have been fixed.
            RedrawSymbols();
        }

        /// <summary>
        /// Drives prediction and auto-capitalisation from the text left of the cursor.
        /// </summary>
        void ShowSuggestions(string text)
        {
            if (text == null) return;
            // A cursor past the text is ignored rather than clamped, so a stale cursor leaves
            // suggestions unchanged.
            if (CurrentCursorIndex > text.Length) return;
            
            if (CurrentCursorIndex < 0) CurrentCursorIndex = 0;

            text = text.Substring(0, CurrentCursorIndex);

            var wordSuggestionList = _predictionEngine.GetWordsList(text);

            // A Blocked shift state is never overwritten here. Otherwise the shift key is set to
            // OneTime at the start of a sentence and cleared elsewhere.
            if (AppViewModel.App.PlayerService.CurrentShiftKeyState != PluginExecutionState.Blocked)
            {
                // Check whether the next letter must be capitalized: at the start of the text or after a sentence end
                if (string.IsNullOrEmpty(text) || Regex.IsMatch(text, "[.!?] $") || ".?!".Contains(text.LastOrDefault()))
                {
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.OneTime);
                }
                else
                {
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Disabled);
                }
            }

            // After a space, the next word is predicted from the word list, and the true argument
            // tells the engine a new word starts.
            if (text.LastOrDefault() == ' ')
            {
                _predictionEngine.AutoCompleteOnValueChangedAsync(wordSuggestionList, true);
                return;
            }

            // With no match, or right after a full stop, the most-used suggestions are shown.
            if (wordSuggestionList.Count == 0 || text.LastOrDefault() == '.')
            {
                _predictionEngine.MostUsedPredictionSuggestion();
                return;
            }

            _predictionEngine.AutoCompleteOnValueChangedAsync(wordSuggestionList, false);
        }

        /// <summary>
        /// Check if any custom symbol matches a string starting at the given index in the token list.
        /// Returns the best match (custom symbol, and number of tokens it spans).
        /// </summary>
        (DSymbolItem CustomSymbol, int SpanLength) GetCustomSymbolSpan(List<string> tokens, int index)
        {
            DSymbolItem bestMatch = null;
            int bestMatchLength = 0;

            foreach (var customSymbol in displayedCustomSybols ?? Enumerable.Empty<DSymbolItem>())
            {
                var customTokens = SplitByCharType(customSymbol.SymbolName);
                // Only symbols longer than the current best are checked, so the longest match is
                // kept without comparing ties.
                if (customTokens.Count > bestMatchLength && (index + customTokens.Count <= tokens.Count))
                {
                    bool isMatch = true;
                    for (int i = 0; i < customTokens.Count; i++)
                    {
                        if (tokens[index + i] != customTokens[i])
                        {
                            isMatch = false;
                            break;
                        }
                    }
                    if (isMatch)
                    {
                        bestMatch = customSymbol;
                        bestMatchLength = customTokens.Count;
                    }
                }
            }
            return (bestMatch, bestMatchLength);
        }

        /// <summary>
        /// Optimized symbol rendering that minimizes container rebuilding by updating only changed elements.
        /// </summary>
        async void RedrawSymbolsOptimized()
        {
            await redrawLock.WaitAsync();
            try
            {
                // Create the new list of words.
                List<string> newWords = SplitByCharType(InputText).ToList();

                // If no previous display exists, initialize from scratch.
                if (CurrentIControlHelper.OldWords == null || CurrentIControlHelper.OldWords.Count == 0)
                {
                    // Instead of calling ComputeSegments for each word, just create one segment for the entire word list
                    var segments = new List<(int Start, int End)>();
                    
                    // Add just one segment that covers the entire range
                    segments.Add((0, Math.Max(0, newWords.Count - 1)));
                    
                    // The whole word list becomes one segment and is added in order. This assumes
                    // DSymbolsItemDisplayed is empty when OldWords is null or empty.
                    await ProcessSegments(segments, newWords, App.Container.Resolve<ISymbolsService>(), isInitialLoad: true);
                    CurrentIControlHelper.OldWords = newWords;
                    return;
                }

                // Compute segments based on new word list.
                var cleanSegments = ComputeSegments(newWords);
                // Identify only those segments that have changed.
                var updatedSegments = IdentifyChangedSegments(cleanSegments, newWords, CurrentIControlHelper.OldWords);

                // Process only changed segments.
                await ProcessSegments(updatedSegments, newWords, App.Container.Resolve<ISymbolsService>(), isInitialLoad: false);

                // Remove excess symbols.
                RemoveExcessItems(newWords.Count);

                // Save current word list.
                CurrentIControlHelper.OldWords = newWords;
            }
            finally
            {
                redrawLock.Release();
            }
        }

        /// <summary>
        /// Processes a list of segments (each defined as (StartIndex, EndIndex)) so that the corresponding tokens 
        /// are converted into DSymbolItem instances. 
        /// On initial load, segments are processed in ascending order.
        /// Otherwise, they are processed in descending order (from the end) to minimize shifting.
        /// </summary>
        async Task ProcessSegments(List<(int Start, int End)> segments, List<string> newWords, ISymbolsService symbolsService, bool isInitialLoad)
        {
            // On initial load, process segments in ascending order so DSymbolsItemDisplayed is built in order.
            // For subsequent updates, process in descending order (from the end) to minimize shifting.
            var orderedSegments = isInitialLoad ? segments : segments.OrderByDescending(seg => seg.Start).ToList();

            foreach (var seg in orderedSegments)
            {
                // Empty or out-of-range segments are skipped. An empty text gives the segment (0,
                // 0) with no tokens, and it is skipped here.
                if (seg.Start > seg.End || seg.Start >= newWords.Count)
                    continue;
                    
                // The count is clamped so a segment past the end of the list is cut short rather
                // than throwing.
                var segmentTokens = newWords.GetRange(seg.Start, Math.Min(seg.End - seg.Start + 1, newWords.Count - seg.Start));
                var segmentSymbolItems = await ProcessTokensToSymbols(segmentTokens, seg.Start, symbolsService);
                
                if (isInitialLoad)
                {
                    // In initial load, add items sequentially to build the complete list
                    foreach (var item in segmentSymbolItems)
                    {
                        DSymbolsItemDisplayed.Add(item);
                    }
                }
                else
                {
                    // In update mode, replace only the corresponding range in the display
                    UpdateDisplayedSegment(seg, segmentSymbolItems);
                }
            }
        }

        /// <summary>
        /// Converts a list of tokens (from a segment) into a list of DSymbolItem, searching images via
        /// the provided ISymbolsService. The globalOffset is added so that each symbol gets its correct TextIndex.
        /// </summary>
        async Task<List<DSymbolItem>> ProcessTokensToSymbols(List<string> tokens, int globalOffset, ISymbolsService symbolsService)
        {
            var symbolItems = new List<DSymbolItem>();
            int i = 0;
            while (i < tokens.Count)
            {
                // Calculate the global index for the token.
                int globalIndex = globalOffset + i;
                var (customSymbol, spanLength) = GetCustomSymbolSpan(tokens, i);
                if (customSymbol != null)
                {
                    // The custom symbol's ID is reused so the display item stays linked to it.
                    // TextIndex here is a token index and not a character offset.
                    var newItem = new DSymbolItem(customSymbol.ID, customSymbol.SymbolName, getFullImagePath(customSymbol.SymbolImagePath))
                    {
                        TextIndex = globalIndex
                    };
                    symbolItems.Add(newItem);
                    i += spanLength;
                }
                else
                {
                    var (symbolItem, newIndex) = await FindBestMatchingTermWithImage(tokens, i, globalIndex, symbolsService);
                    symbolItems.Add(symbolItem);
                    i = newIndex;
                }
            }
            return symbolItems;
        }

        /// <summary>
        /// Updates the part of the displayed collection corresponding to a given segment.
        /// It computes the range of observable items to be replaced and only modifies if the content has actually changed.
        /// </summary>
        void UpdateDisplayedSegment((int Start, int End) segment, List<DSymbolItem> newSegmentItems)
        {
            // Find the range in the displayed list that corresponds to this segment
            var (displayedStartIndex, displayedEndIndex) = FindDisplayedRange(segment);
            
            if (displayedStartIndex != -1)
            {
                // Update the existing range in the displayed collection
                UpdateSegmentWithDiff(displayedStartIndex, displayedEndIndex, newSegmentItems);
            }
            else
            {
                // If no existing range found, insert at the appropriate position
                InsertNewSegment(segment.End, newSegmentItems);
            }
        }

        /// <summary>
        /// Divides the global word list (newWords) into contiguous segments.
        /// Each segment is defined by a start index and an end index (inclusive).
        /// Custom symbols (i.e. tokens that exactly match a DSymbolItem.SymbolName) form their own segments.
        /// </summary>
        List<(int Start, int End)> ComputeSegments(List<string> words)
        {
            var segments = new List<(int Start, int End)>();
            int segStart = 0;
            int i = 0;
            while (i < words.Count)
            {
                // Check if a custom symbol begins at this index.
                int spanLength = GetCustomSymbolSpan(words, i).SpanLength;
                if (spanLength > 0)
                {
                    // End the current normal segment before the custom symbol.
                    if (segStart < i)
                        segments.Add((segStart, i - 1));
                    // Add custom symbol segment.
                    segments.Add((i, i + spanLength - 1));
                    // Start a new segment after the custom symbol.
                    segStart = i + spanLength;
                    i = segStart;
                    continue;
                }
                i++;
            }
            // Add any remaining tokens as a segment.
            if (segStart < words.Count)
                segments.Add((segStart, words.Count - 1));
            return segments;
        }

        /// <summary>
        /// For each segment in 'segments', compares its words with the corresponding words in oldWords.
        /// Returns only those segments where at least one word has changed.
        /// </summary>
        List<(int Start, int End)> IdentifyChangedSegments(List<(int Start, int End)> segments, List<string> newWords, List<string> oldWords)
        {
            var changed = new List<(int Start, int End)>();
            foreach (var seg in segments)
            {
                bool isChanged = false;
                for (int i = seg.Start; i <= seg.End; i++)
                {
                    // Tokens past the old list count as changed. Shifts are not detected, so text
                    // inserted early marks every later segment as changed.
                    if (i >= oldWords.Count || newWords[i] != oldWords[i])
                    {
                        isChanged = true;
                        break;
                    }
                }
                if (isChanged)
                    changed.Add(seg);
            }
            return changed;
        }

        /// <summary>
        /// Finds the range of indices in DSymbolsItemDisplayed that corresponds to a given segment
        /// using the TextIndex of each symbol. Returns (obsStart, obsEnd) where obsEnd is inclusive.
        /// </summary>
        (int Start, int End) FindDisplayedRange((int Start, int End) segment)
        {
            int obsStart = -1;
            int obsEnd = -1;
            for (int i = 0; i < DSymbolsItemDisplayed.Count; i++)
            {
                var symbol = DSymbolsItemDisplayed[i];
                if (symbol.TextIndex >= segment.Start && symbol.TextIndex <= segment.End)
                {
                    if (obsStart == -1)
                        obsStart = i;
                    obsEnd = i;
                }
            }
            return (obsStart, obsEnd);
        }

        /// <summary>
        /// Updates the displayed segment with minimal changes. It trims any identical prefix and suffix
        /// between the existing items (from DSymbolsItemDisplayed) and the new segment items.
        /// </summary>
        void UpdateSegmentWithDiff(int obsStart, int obsEnd, List<DSymbolItem> newSegmentItems)
        {
            var existingSegment = DSymbolsItemDisplayed.Skip(obsStart).Take(obsEnd - obsStart + 1).ToList();

            int prefix = 0;
            while (prefix < existingSegment.Count && prefix < newSegmentItems.Count &&
                   AreDSymbolItemsEqual(existingSegment[prefix], newSegmentItems[prefix]))
            {
                prefix++;
            }

            int suffix = 0;
            // The suffix is limited to what the prefix has not matched, so the same item is never
            // counted twice.
            while (suffix < existingSegment.Count - prefix && suffix < newSegmentItems.Count - prefix &&
                   AreDSymbolItemsEqual(existingSegment[existingSegment.Count - 1 - suffix],
                                          newSegmentItems[newSegmentItems.Count - 1 - suffix]))
            {
                suffix++;
            }

            int removeStart = obsStart + prefix;
            int removeCount = existingSegment.Count - prefix - suffix;
            for (int i = 0; i < removeCount; i++)
            {
                // Items are removed at a fixed position because every RemoveAt moves the later
                // items down into it.
                DSymbolsItemDisplayed.RemoveAt(removeStart);
            }

            int insertPos = removeStart;
            for (int i = prefix; i < newSegmentItems.Count - suffix; i++)
            {
                DSymbolsItemDisplayed.Insert(insertPos, newSegmentItems[i]);
                insertPos++;
            }
        }

        /// <summary>
        /// Inserts a new segment's items at the correct position in DSymbolsItemDisplayed.
        /// The insertion point is determined by finding the first item with TextIndex greater than the segment's end.
        /// </summary>
        void InsertNewSegment(int segmentEnd, List<DSymbolItem> newSegmentItems)
        {
            int insertPos = DSymbolsItemDisplayed.Count;
            for (int i = 0; i < DSymbolsItemDisplayed.Count; i++)
            {
                if (DSymbolsItemDisplayed[i].TextIndex > segmentEnd)
                {
                    insertPos = i;
                    break;
                }
            }
            foreach (var item in newSegmentItems)
            {
                DSymbolsItemDisplayed.Insert(insertPos, item);
                insertPos++;
            }
        }

        /// <summary>
        /// Removes any excess items from the displayed collection that exceed the current word count.
        /// </summary>
        void RemoveExcessItems(int newWordCount)
        {
            for (int i = DSymbolsItemDisplayed.Count - 1; i >= 0; i--)
            {
                if (DSymbolsItemDisplayed[i].TextIndex >= newWordCount)
                {
                    DSymbolsItemDisplayed.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Builds one display item starting at startIndex. A whitespace token maps on its own.
        /// Other tokens are extended over following tokens for the longest exact name with an
        /// image. Returns the item and the next token index to process.
        /// </summary>
        async Task<(DSymbolItem Symbol, int NextIndex)> FindBestMatchingTermWithImage(List<string> tokens, int startIndex, int globalIndex, ISymbolsService symbolsService)
        {
            string token = tokens[startIndex];

            // If the token is a whitespace, create a whitespace symbol.
            if (token == "\u00A0")
            {
                var imageResults = await symbolsService.SearchImagesAsync(token);
                // An empty or null result gives no image, and the item is still created so the
                // token keeps its slot.
                string imagePath = imageResults.Count == 0 ? "" : imageResults?.FirstOrDefault().Item1 ?? "";
                var symbolItem = new DSymbolItem(Guid.NewGuid().ToString(), token,
                    !string.IsNullOrWhiteSpace(imagePath) ? getFullImagePath(imagePath) : ""
                )
                { TextIndex = globalIndex };
                return (symbolItem, startIndex + 1);
            }

            // Otherwise, use an algorithm to extend the token.
            var bestToken = await GetBestTermMatchWithImage(tokens, startIndex, symbolsService);
            if (bestToken == null)
            {
                // No exact name match: the token is shown on its own without an image and the walk
                // moves one token on.
                var symbolItem = new DSymbolItem(Guid.NewGuid().ToString(), token, "") { TextIndex = globalIndex };
                return (symbolItem, startIndex + 1);
            }
            else
            {
                var symbolItem = new DSymbolItem(Guid.NewGuid().ToString(), bestToken.Term,
                    !string.IsNullOrWhiteSpace(bestToken.ImagePath) ? getFullImagePath(bestToken.ImagePath) : ""
                )
                { TextIndex = globalIndex };
                return (symbolItem, bestToken.EndIndex + 1);
            }
        }

        /// <summary>
        /// Keeps growing the term while the free-text search still returns results, and remembers
        /// the longest extension that has an exact name match. Example: "ice", "ice cream", "ice
        /// cream cone" returns the last one that had an exact image.
        /// </summary>
        async Task<TermSearchResult> GetBestTermMatchWithImage(List<string> tokens, int startIndex, ISymbolsService symbolsService)
        {
            if (tokens == null || startIndex >= tokens.Count)
                return null;

            string candidateTerm = tokens[startIndex];
            string searchTerm = candidateTerm.Trim();
            TermSearchResult bestExactMatch = null;


            var exactMatchResults = await symbolsService.SearchImagesByExactNameAsync(searchTerm);

            if (exactMatchResults != null && exactMatchResults.Count > 0)
            {
                bestExactMatch = new TermSearchResult
                {
                    Term = candidateTerm,
                    ImagePath = exactMatchResults.First().Item1,
                    EndIndex = startIndex
                };
            }


            var initialResults = await symbolsService.SearchImagesAsync(searchTerm);

            // When the trimmed form gives nothing, the untrimmed form is tried. If that also
            // fails, the term cannot be extended.
            if (initialResults == null || initialResults.Count == 0)
            {
                if (searchTerm != candidateTerm)
                {
                    initialResults = await symbolsService.SearchImagesAsync(candidateTerm);
                    if (initialResults == null || initialResults.Count == 0)
                        return bestExactMatch;
                }
                else
                {
                    return bestExactMatch;
                }
            }

            int j = startIndex + 1;
            while (j < tokens.Count)
            {
                string nextToken = tokens[j];

                // Don't extend into a custom symbol.
                var customSymbol = displayedCustomSybols?.FirstOrDefault(elem => elem.SymbolName == nextToken && elem.TextIndex >= j);
                if (customSymbol != null)
                {
                    break;
                }

                // If the next token is a non-breaking space, extend the candidate with a simple space.
                if (nextToken == "\u00A0")
                {
                    // Whitespace tokens join the term as a plain space. Exact matches are only
                    // recorded on word tokens, so the term never ends on whitespace.
                    candidateTerm += " ";
                    j++;
                    continue;
                }

                string extendedTerm = candidateTerm.EndsWith(" ") ? candidateTerm + nextToken : candidateTerm + " " + nextToken;

                var extendedExactMatches = await symbolsService.SearchImagesByExactNameAsync(extendedTerm.Trim());
                if (extendedExactMatches != null && extendedExactMatches.Count > 0)
                {
                    bestExactMatch = new TermSearchResult
                    {
                        Term = extendedTerm,
                        ImagePath = extendedExactMatches.First().Item1,
                        EndIndex = j
                    };
                }

                var extendedResults = await symbolsService.SearchImagesAsync(extendedTerm.Trim());

                // The term stops growing when the free-text search no longer finds anything.
                // Without this check, every token to the end of the list would be queried.
                if (extendedResults == null || extendedResults.Count == 0)
                {
                    break;
                }

                candidateTerm = extendedTerm;
                j++;
            }

            return bestExactMatch;
        }

        /// <summary>
        /// The ID is not compared, so items rebuilt with new GUIDs still count as unchanged when
        /// name, image and position are the same.
        /// </summary>
        bool AreDSymbolItemsEqual(DSymbolItem a, DSymbolItem b)
        {
            return a.SymbolName == b.SymbolName &&
                   a.SymbolImagePath == b.SymbolImagePath &&
                   a.TextIndex == b.TextIndex;
        }

        void RedrawSymbols()
        {
            RedrawSymbolsOptimized();
        }

        /// <summary>
        /// This static field is not used by the code in this class.
        /// </summary>
        public static string SymbolAreaLastText = "";


        public async void AddSymbolItemFromWord(string word, int index = -1)
        {
            string imagePath = string.Empty;

            if (!string.IsNullOrWhiteSpace(word))
            {
                // An empty result gives a default tuple, so imagePath becomes null.
                imagePath = (await App.Container.Resolve<ISymbolsService>().SearchImagesAsync(word))
                    .FirstOrDefault().Item1;
            }

            AddSymbolItemFromWordAndImagePath(word, imagePath, index);
        }

        public void AddSymbolItemFromWordAndImagePath(string word, string imagePath, int index = -1)
        {
            string simplePath = imagePath;

            if (!string.IsNullOrWhiteSpace(word))
            {
                simplePath = getFullImagePath(imagePath);
            }

            var symbol = new DSymbolItem(Guid.NewGuid().ToString(), word, simplePath);

            // A negative index means the front of the list.
            int customIndex = index > -1 ? index : 0;

            AddSymbolItemFromIndex(symbol, customIndex);
        }

        public void AddSymbolItemFromIndex(DSymbolItem symbol, int index = -1)
        {
            int customIndex = index > -1 ? index : 0;

            // Clamped to the count so Insert cannot go out of range. With a null collection the
            // comparison is false and the collection is created below.
            if (customIndex > DSymbolsItemDisplayed?.Count)
                customIndex = DSymbolsItemDisplayed.Count;

            if (DSymbolsItemDisplayed == null)
                DSymbolsItemDisplayed = new ObservableCollection<DSymbolItem>();

            DSymbolsItemDisplayed.Insert(customIndex, symbol);
        }

        /// <summary>
        /// Relative names are resolved under AppViewModel.Folder. Null or whitespace input is
        /// returned unchanged.
        /// </summary>
        string getFullImagePath(string imagePath)
        {
            string simplePath = imagePath;

            if (!string.IsNullOrWhiteSpace(imagePath))
            {
                //Some icons have a card name after the physical image path, we need to strip that value, the first item in tabbed string is the real image path/name
                var apithetIcon = imagePath.Split('\t').FirstOrDefault();
                if (string.IsNullOrEmpty(apithetIcon))
                    return imagePath;

                // Path.Combine returns its second argument unchanged when that argument is rooted.
                simplePath = System.IO.Path.Combine(AppViewModel.Folder, apithetIcon);
            }

            return simplePath;
        }

        void IncreaseSymbolsIndex(IEnumerable<DSymbolItem> symbols, int increasementValue)
        {
            // The sequence can be a lazy query over displayedCustomSybols. It is read while the
            // loop runs, so it must not be a filter on TextIndex that the loop itself changes.
            if (symbols == null) return;

            // In this case a foreach must be used because dSymbolsItemDisplayed collection start notifying changes
            // at the first TextIndex change
            foreach (DSymbolItem symbol in symbols)
            {
                symbol.TextIndex += increasementValue;
            }
        }

        void DecreaseSymbolsIndex(IEnumerable<DSymbolItem> symbols, int decreasementValue)
        {
            if (symbols == null) return;

            // In this case a foreach must be used because dSymbolsItemDisplayed collection start notifying changes
            // at the first TextIndex change
            foreach (DSymbolItem symbol in symbols)
            {
                symbol.TextIndex -= decreasementValue;
            }
        }

        /// <summary>
        /// Removal matches by reference through List.Remove. Callers pass items taken from
        /// displayedCustomSybols.
        /// </summary>
        void RemoveCustomSymbols(IEnumerable<DSymbolItem> symbols)
        {
            if (symbols == null || displayedCustomSybols == null) return;

            foreach (DSymbolItem symbol in symbols)
            {
                displayedCustomSybols.Remove(symbol);
            }
        }

        /// <summary>
        /// Returns the custom symbols overlapping the half-open range [startingIndex, endingIndex).
        /// Example: a symbol at 4 of length 3 covers [4,7), so it overlaps [6,8) but not [7,9).
        /// </summary>
        List<DSymbolItem> GetCustomStymbolsByIndexRange(int startingIndex, int endingIndex)
        {
            List<DSymbolItem> symbols = new List<DSymbolItem>();

            if (displayedCustomSybols != null)
            {
                // Popola la lista con i simboli che si trovano all'interno
                // dell'intervallo, tenendo conto della lunghezza del simbolo
                foreach (DSymbolItem symbol in displayedCustomSybols)
                {
                    int symbolEnd = symbol.TextIndex + symbol.SymbolName.Length;

                    // Controlla se l'inizio del simbolo o la sua fine si trova all'interno dell'intervallo
                    if (symbol.TextIndex < endingIndex && symbolEnd > startingIndex)
                    {
                        symbols.Add(symbol);
                    }
                }
            }

            return symbols;
        }

        /// <summary>
        /// Tokenises text as runs of letters, one token per whitespace character, converted to a
        /// non-breaking space, and one token per other character. Example: "Hi, you" gives [Hi,
        /// ",", NBSP, you]. Digits split into single tokens. An empty string gives an empty list.
        /// </summary>
        List<string> SplitByCharType(string text)
        {
            List<string> resultList = new List<string>();
            string currentWord = string.Empty;

            foreach (char c in text)
            {
                // Check if the character is a letter
                if (char.IsLetter(c))
                {
                    currentWord += c;
                }
                // Check if the character is whitespace
                else if (char.IsWhiteSpace(c))
                {
                    // Add the current word if it exists
                    if (!string.IsNullOrEmpty(currentWord))
                    {
                        resultList.Add(currentWord);
                        currentWord = string.Empty;
                    }
                    // Add the whitespace character
                    resultList.Add("\u00A0");
                }
                else
                {
                    // Add the current word if it exists
                    if (!string.IsNullOrEmpty(currentWord))
                    {
                        resultList.Add(currentWord);
                        currentWord = string.Empty;
                    }
                    // Add the non-letter character
                    resultList.Add(c.ToString());
                }
            }

            // Add the final word if it exists
            if (!string.IsNullOrEmpty(currentWord))
            {
                resultList.Add(currentWord);
            }

            return resultList;
        }

        /// <summary>
        /// Unsubscribes first so no message reaches this view model after the base has been
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromMessaging();

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// The best term found in the token list. EndIndex is the inclusive index of the last token
        /// it covers.
        /// </summary>
        class TermSearchResult
        {
            public string Term { get; set; }
            public string ImagePath { get; set; }
            public int EndIndex { get; set; }
        }
    }
}
