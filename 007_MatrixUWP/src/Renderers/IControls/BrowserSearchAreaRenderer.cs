using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using System.Linq;
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.Shared.Enums;
using Windows.UI.Text;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using global::Windows.Data.Xml.Dom;
using global::Windows.UI.Xaml;
using global::Windows.UI.Xaml.Controls;
using global::Windows.UI.Xaml.Documents;
using WinAppTest;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Input;
using System.Diagnostics;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.PredictionCell;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea), typeof(Matrix.UWP.Renderers.IControls.BrowserSearchAreaRenderer))]
namespace Matrix.UWP.Renderers.IControls
{
    public partial class BrowserSearchAreaRenderer : VisualElementRenderer<BrowserSearchArea, Windows.UI.Xaml.Controls.Panel>
    {
        #region Constructors
        public BrowserSearchAreaRenderer() :
         base()
        {
            TextInjectorInstance =
                DependencyService.Get<ItextInjector>();
            _predictionEngine =
                (PredictionEngine_UWP)DependencyService.Get<IPredictionEngine>();
        }


        #endregion

        #region Other stuff

        BrowserSearchArea _currentBrowserSearchArea;
        public RichEditBox CurrentEditor { get; set; }
        private PredictionEngine_UWP _predictionEngine;
        private string[] CurrentSplittedText { get; set; }
        private int CurrentSplittedTextIndex { get; set; }
        private int CurrentReadWordIndex { get; set; }
        public bool HighlightWord { get; private set; }
        public bool HighlightPhrase { get; private set; }
        public string CurrentTextToRead { get; private set; }
        public int WordIndex { get; private set; }
        public string FocusedWord { get; private set; }
        public ItextInjector TextInjectorInstance { get; private set; }
        
        protected override void OnElementChanged(ElementChangedEventArgs<BrowserSearchArea> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                UnhookEvents();
                UnsubscribeFromMessaging();
                // Hands the editor back to the shared helper so the next renderer reuses it,
                // keeping its text and undo history.
                AppViewModel.App.PlayerService.CurrentInternetHelper.BrowserSearchAreaEditor = CurrentEditor;
                return;
            }

            var view = e.NewElement;

            if (view != null)
            {
                CreateCurrentEditor(view);
                HookEvents();
                SubscribeToMessaging();
                // Focuses the new editor at once so commands act on it without a tap.
                SetFocusOnEditor(null);
            }
        }

        /// <summary>
        /// After create the Control
        /// </summary>
        /// <param name="BrowserSearchArea"></param>
        private void CreateCurrentEditor(BrowserSearchArea BrowserSearchArea)
        {
            _currentBrowserSearchArea = BrowserSearchArea;

            #region If currentEditor is not null, do not create a new editor, use the current editor
            // A reused editor takes the helper's instance rather than a new RichEditBox, keeping
            // the typed text between renderers.
            if (AppViewModel.App.PlayerService.CurrentInternetHelper.BrowserSearchAreaEditor != null)
            {
                CurrentEditor = (RichEditBox)AppViewModel.App.PlayerService.CurrentInternetHelper.BrowserSearchAreaEditor;
            }
            else
            {
                CurrentEditor = CurrentEditor ?? new RichEditBox(); 
            }
            #endregion


            if (CurrentEditor is object)
            {
                // Focus is set from code often, so the touch keyboard must not pop up each time.
                CurrentEditor.PreventKeyboardDisplayOnProgrammaticFocus = true;

                if (BrowserSearchArea.BindingContext is BrowserSearchAreaViewModel searchAreaViewModel)
                {
                    var configurationValues = searchAreaViewModel.CurrentValue;

                    if (configurationValues is object)
                    {
                        var fontFamily = configurationValues.FontFamily;
                        if (!string.IsNullOrEmpty(fontFamily))
                        {
                            CurrentEditor.FontFamily = new FontFamily(fontFamily);
                        }
                        CurrentEditor.FontSize = configurationValues.TextSize;

                        // Sets colour on the selection format so newly typed text uses the
                        // configured colour.
                        CurrentEditor.Document.Selection.
                            CharacterFormat.ForegroundColor = Xamarin.Forms.Color.FromHex(configurationValues.TextColor).ToWindowsColor();
                        CurrentEditor.Background = new Windows.UI.Xaml.Media.SolidColorBrush(Xamarin.Forms.Color.FromHex(configurationValues.BackgroundColor).ToWindowsColor());
                    }
                }

                _currentBrowserSearchArea.MainGrid.Children.Add(CurrentEditor.ToView());
            } 
        }

        public void SubscribeToMessaging()
        {
            MessagingCenter.
                Subscribe<PluginBase, string>(this, "EditText",
                (s, args) => EditTextEntry(s, args));

            MessagingCenter.
                Subscribe<PluginBase>(this, "SetFocus",
                (n) => SetFocusOnEditor(n));

            MessagingCenter.
                Subscribe<PredictionCellViewModel>(this, "PushText",
                (s) => PushPredictedText("PushText", s.WordToDisplay));

            MessagingCenter.
                Subscribe<PluginBase>(this, "Read",
                (s) =>
                {
                    HighlightWord = false;
                    HighlightPhrase = false;
                    ReadAllText(s);
                });

            MessagingCenter.
                Subscribe<PluginBase>(this, "ReadAndHighlightWord",
                (s) =>
                {
                    HighlightWord = true;
                    HighlightPhrase = false;
                    ReadAllText(s);
                });

            MessagingCenter.
                Subscribe<PluginBase>(this, "ReadAndHighlightPhrase",
                (s) =>
                {
                    HighlightWord = false;
                    HighlightPhrase = true;
                    CurrentSplittedTextIndex = 0;
                    // Splits after . ! or ? followed by whitespace, so "Hi. Bye!" gives "Hi." and
                    // "Bye!"; text with no such mark stays one piece.
                    CurrentSplittedText = Regex.Split(GetCurrentTextAndSetCurrentControlText(), @"(?<=[\.!\?])\s+");
                    ReadAndHighlightPhrase(CurrentSplittedTextIndex);
                });
        }
        void HookEvents()
        {
            CurrentEditor.SelectionChanged += CurrentEditor_SelectionChanged;
            CurrentEditor.LostFocus += CurrentEditor_LostFocus;
            CurrentEditor.LosingFocus += CurrentEditor_LosingFocus;
            CurrentEditor.Loaded += CurrentEditor_Loaded;
            // The end of each phrase spoken reads the next one, and ends phrase mode after the last.
            DependencyService.Get<ITextToSpeech>().CurrentPhraseEndReached += OnCurrentPhraseEndReached;
        }

        void UnhookEvents()
        {
            CurrentEditor.SelectionChanged -= CurrentEditor_SelectionChanged;
            CurrentEditor.LostFocus -= CurrentEditor_LostFocus;
            CurrentEditor.LosingFocus -= CurrentEditor_LosingFocus;
            CurrentEditor.Loaded -= CurrentEditor_Loaded;
            DependencyService.Get<ITextToSpeech>().CurrentPhraseEndReached -= OnCurrentPhraseEndReached;
        }

        public void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "EditText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
            MessagingCenter.Unsubscribe<PredictionCellViewModel>(this, "PushText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Read");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightWord");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightPhrase");
        }

        /// <summary>
        /// This is a function that, using the knowledge of where you are is the context of a "Text or RichTextControl", aquire the full text of a "text or richtextcontrol"
        /// </summary>
        public string GetCurrentTextAndSetCurrentControlText()
        {
            CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out string controlText);
            _currentBrowserSearchArea.CurrentText = controlText;
            return controlText;
        }

        /// <summary>
        /// This function wait for the app to request some kind of "text modification", then applies this "modification" to the text
        /// of the control the user was interacting with previously
        /// </summary>
        /// 
        private void EditTextEntry(PluginBase sender, string parameter)
        {
            // Injection is off by default; cases the editor cannot do itself turn it back on so
            // the sender injects the key instead.
            sender.CanDoInjection = false;
            SetFocusOnEditor(sender);
            string currentTextValue = string.Empty;

            try
            {
                CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out currentTextValue);
                int cursorPosition = CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);

                switch (parameter)
                {
                    case "Space":
                        // Inserts at cursorPosition - 1 because the selection index is one past
                        // the character offset, then moves the cursor past the new space.
                        CurrentEditor.Document.SetText(TextSetOptions.None, (currentTextValue.Insert(cursorPosition - 1, " ")));
                        CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, cursorPosition + 1, false);
                        break;

                    case "DeleteAll":
                        CurrentEditor.Document.SetText(TextSetOptions.None, string.Empty);
                        break;

                    case "DeleteWord":
                        sender.CanDoInjection = true;
                        break;

                    case "Del":
                        sender.CanDoInjection = true;
                        break;

                    case "Enter":
                        sender.CanDoInjection = true;
                        break;

                    case "Undo":
                        CurrentEditor.Document.Undo();
                        break;

                    case "Redo":
                        CurrentEditor.Document.Redo();
                        break;

                    case "SelectAll":
                        CurrentEditor.Document.Selection.SetRange(0, currentTextValue.Length);
                        break;

                    case "CursorLeft":
                        CurrentEditor.Document.Selection.MoveLeft(TextRangeUnit.Character, 1, false);
                        break;

                    case "CursorRight":
                        CurrentEditor.Document.Selection.MoveRight(TextRangeUnit.Character, 1, false);
                        break;

                    case "CursorUp":
                        // Line moves are left to injection since this single line box handles no
                        // up or down.
                        sender.CanDoInjection = true; //Text limited control does not allow line moving
                        break;

                    case "CursorDown":
                        sender.CanDoInjection = true; //Text limited control does not allow line moving
                        break;

                    case "PreviousWord":
                        CurrentEditor.Document.Selection.MoveLeft(TextRangeUnit.Word, 1, false);
                        break;

                    case "NextWord":
                        CurrentEditor.Document.Selection.MoveRight(TextRangeUnit.Word, 1, false);
                        break;

                    case "Home":
                        // Moving left by the whole text length always reaches the start, whatever
                        // the cursor position.
                        CurrentEditor.Document.Selection.MoveLeft(TextRangeUnit.Character, GetCurrentTextAndSetCurrentControlText().Length, false);
                        break;

                    case "End":
                        // Moving right by the whole text length always reaches the end.
                        CurrentEditor.Document.Selection.MoveRight(TextRangeUnit.Character, GetCurrentTextAndSetCurrentControlText().Length, false);
                        break;

                    default:
                        sender.CanDoInjection = true;
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This function wait for the app to request a "Paste" and determine where and what to paste to the interacted control
        /// </summary>
        /// 
        private void FillTextEntry(PluginBase sender, string args)
        {
            sender.CanDoInjection = false;

            //this might throw an exception
            CurrentEditor.Focus(FocusState.Programmatic);

            // this might throw an exception
            CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out string currentTextValue);
            int cursorPosition = CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);

            //this might throw an exception
            CurrentEditor.Document.SetText(TextSetOptions.None, (currentTextValue.Insert(cursorPosition - 1, args)));
            //this might throw an exception
            CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, cursorPosition + args.Length, false);

            // A Running shift applies to one insertion only, so it drops back to Normal once the
            // paste is done.
            if (AppViewModel.App.PlayerService.CurrentShiftKeyState == PluginExecutionState.Running) //the key was activated 
            {
                AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Normal);
            }
        }

        #endregion

        #region Controller logics

        /// <summary>
        /// This is a function that reach every "task" that may change the text state of the current text in the current textControl
        /// </summary>
        /// <param name="sender"> it may be a richtextblock or a textblock </param>
        /// 
        private void CurrentEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is RichEditBox textBox))
                return;

            // While a read-aloud highlight moves the selection, these events come from that
            // highlight, not the user, so prediction and shift are left alone.
            if (HighlightWord)
                return;

            if (HighlightPhrase)
                return;

            SetFocusOnEditor(null);

            // Get the current text and cursor position
            string currentText = GetCurrentTextAndSetCurrentControlText();
            // The selection index is taken as one past the character offset, so 1 is subtracted,
            // then clamped to 0..text length so Substring cannot throw.
            int cursorPosition = CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character) - 1;

            if (cursorPosition < 0)
            { cursorPosition = 0; }

            if (cursorPosition > currentText.Length)
            { cursorPosition = currentText.Length; }

            // Extract characters before the cursor
            string charactersBeforeCursor = currentText.Substring(0, cursorPosition);

            // Call the prediction engine for suggestions based on characters before the cursor
            List<string> predictedWords = _predictionEngine.GetWordsList(charactersBeforeCursor);

            // Change ShiftState to always be capitalized at the start of a sentence and when last character is a punctuation
            if (AppViewModel.App.PlayerService.CurrentShiftKeyState != PluginExecutionState.Running)
            {
                // Shift turns on for empty text, after ". " (optionally followed by a quote), or
                // right after . ? or !, so the next typed letter is a capital.
                if (string.IsNullOrEmpty(charactersBeforeCursor)
                    || Regex.IsMatch(charactersBeforeCursor, @"[.!?] ""?$")
                    || ".?!".Contains(charactersBeforeCursor.LastOrDefault()))
                {
                    // Shift to upper case when starting a new sentence (after ending with a punctuation and a space)
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Running);

                }
                else if (charactersBeforeCursor.LastOrDefault() != ' ')
                {
                    // Shift to lower case for other cases (or every time user writes a letter after a punctuation)
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Normal);
                }
            }

            // Change Prediction when cursor is after a space or when cursor is after a puntuation (predict the most used words at the start of that sentence)
            if (charactersBeforeCursor.LastOrDefault() == ' ')
            {
                _predictionEngine.AutoCompleteOnValueChangedAsync(predictedWords, true);
            }
            else if (predictedWords.Count == 0 || charactersBeforeCursor.LastOrDefault() == '.')
            {
                _predictionEngine.MostUsedPredictionSuggestion();
            }
            else
            {
                _predictionEngine.AutoCompleteOnValueChangedAsync(predictedWords, false);
            }

        }

        /// <summary>
        /// This function is called when the user clicks on a prediction word in the prediction bar
        /// The text is inserted over the current selection at the editor, so that when we click
        /// the side capital letter, it is not added to existing words, causing weird behavior.
        /// </summary>
        private async void PushPredictedText(string v, string predictedWord)
        {
            try
            {
                SetFocusOnEditor(null);

                CurrentEditor.Focus(FocusState.Programmatic);
                var documentText = string.Empty;
                CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out documentText);
                // StartPosition is a plain character offset, unlike GetIndex, so it is used as a
                // string index directly below.
                var cursorPosition = CurrentEditor.Document.Selection.StartPosition;

                // Find the boundaries of the current word
                int wordStart, wordEnd;
                (wordStart, wordEnd) = GetWordBoundaries(documentText, cursorPosition);

                // Check if the click happened after the last letter of a word
                bool isAfterLastLetter = cursorPosition == wordEnd;

                // Determine if the cursor is at the beginning of a sentence
                bool isStartOfSentence = false;
                if (cursorPosition > 0)
                {
                    // Only a mark right before the cursor counts here; after ". " the previous
                    // char is a space and isStartOfSentence stays false.
                    char charBeforeCursor = documentText[cursorPosition - 1];
                    if (charBeforeCursor == '.' || charBeforeCursor == '!' || charBeforeCursor == '?')
                    {
                        isStartOfSentence = true;
                    }
                }


                // Only the empty editor branch types this capitalised form; the other branches
                // type predictedWord as given.
                string wordToInsert = (isStartOfSentence && predictedWord.Length > 0) ?
                    char.ToUpper(predictedWord[0]) + predictedWord.Substring(1) : predictedWord;
                

                // Equal bounds mean the cursor touches no word, either in empty text or between
                // separators, so the word is typed at the cursor.
                if (wordStart == wordEnd) // Empty Editor
                {

                    // No existing words, simply type the predicted word
                    CurrentEditor.Document.Selection.TypeText(wordToInsert + " ");
                }
                else if (isAfterLastLetter)
                {

                    // Select the entire existing word and replace it
                    CurrentEditor.Document.Selection.StartPosition = wordStart;
                    CurrentEditor.Document.Selection.EndPosition = wordEnd;
                    // Type the predicted word (replacing the entire existing word)
                    CurrentEditor.Document.Selection.TypeText(predictedWord + " ");
                }
                else
                {
                  
                    // Get the part of the word that has not been written
                    string writtenPart = documentText.Substring(wordStart, wordEnd - wordStart).Substring(0, cursorPosition - wordStart);
                

                    if (predictedWord.StartsWith(writtenPart, StringComparison.OrdinalIgnoreCase))
                    {
                       
                        // If the clicked word starts with the current word, type only the part that has not been written
                        CurrentEditor.Document.Selection.StartPosition = cursorPosition;
                        CurrentEditor.Document.Selection.EndPosition = wordEnd;
                        
                        // Skips the letters already typed: predicting "help" after "hel" types
                        // "p", replacing "lo" up to wordEnd.
                        string wordToType = predictedWord.Substring(cursorPosition - wordStart);

                        // Type the part of the word that has not been written
                        CurrentEditor.Document.Selection.TypeText(wordToType + " ");

                    }
                    else
                    {
                        // Select the entire existing word and replace it
                        CurrentEditor.Document.Selection.StartPosition = wordStart;
                        CurrentEditor.Document.Selection.EndPosition = wordEnd;
                        // Type the predicted word (replacing the entire existing word)
                        CurrentEditor.Document.Selection.TypeText(predictedWord + " ");
                    }
                }
            
                // Update the text of all editor by making the StartPosition always be in the EndPosition
                CurrentEditor.Document.Selection.StartPosition = CurrentEditor.Document.Selection.EndPosition;
                
                // To prevent bugs, the editor will always be focused after selecting a prediction word
                CurrentEditor.Focus(FocusState.Programmatic);
                await Task.Delay(1);
                    

            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error: {ex.Message}. \nStack trace: {ex.StackTrace}");
            }

            // Runs even after an exception, so the editor regains focus either way.
            CurrentEditor.Focus(FocusState.Programmatic);

        }

        private async void OnCurrentReadWordChanged(int offset, int length)
        {
            try
            {
                // The speech callback may arrive off the UI thread, and editor access must run on
                // the dispatcher.
                await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    if (HighlightWord == true)
                    {
                        CurrentEditor.Focus(FocusState.Programmatic);

                        Debug.WriteLine(DateTime.Now.Second + "." + DateTime.Now.Millisecond + " offset " + offset.ToString() + "  length " + length.ToString());
                        CurrentEditor.Document.Selection.SetRange(offset, offset + length);

                        // Counts one per spoken word boundary; when the count equals the number of
                        // space separated words in the text, reading is over.
                        CurrentReadWordIndex++;

                        if (CurrentReadWordIndex == CurrentTextToRead?.Split(' ').Where(w => !string.IsNullOrEmpty(w)).Count())
                        {
                            // Moves the cursor one place so the last word is no longer selected,
                            // and clears HighlightWord so selection handling resumes.
                            _ = TextInjectorInstance.Inject("CursorRight", "EditText");
                            // puts the cursor one place forward, so the word stops being selected
                            HighlightWord = false;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        private void OnCurrentPhraseEndReached()
        {
            if (!HighlightPhrase)
                return;

            // Speaks the next sentence until the last one; after the last the index goes back to 0
            // and the next phrase request splits the text again.
            if (CurrentSplittedTextIndex < CurrentSplittedText.Length - 1)
            {
                CurrentSplittedTextIndex++;
                ReadAndHighlightPhrase(CurrentSplittedTextIndex);
            }
            else
            {
                CurrentSplittedTextIndex = 0;
                HighlightPhrase = false;
            }
        }

        private void ReadAllText(object arg1)
        {

            // In phrase mode reading goes sentence by sentence, so a full read request is ignored
            // until HighlightPhrase is cleared.
            if (HighlightPhrase)
                return;
            // Read text with highlight

            CurrentReadWordIndex = 0;
            CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out string documentText);
            CurrentTextToRead = documentText;


            // Empty text is not spoken, and CurrentTextToRead stays empty.
            if (string.IsNullOrEmpty(documentText))
            {
                HighlightWord = false;
                return;
            }

            DependencyService
                .Get<ITextToSpeech>()
                .Speak(CurrentTextToRead);
        }

        private async void ReadAndHighlightPhrase(int index)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                var currentWord = CurrentSplittedText[CurrentSplittedTextIndex];

                CurrentEditor.Focus(FocusState.Programmatic);
                // Selects from the start so FindText searches the whole document and the found
                // sentence becomes the selection.
                CurrentEditor.Document.Selection.SetRange(0, 100000);
                var foundlength = CurrentEditor.Document.Selection.FindText(currentWord, 100000, FindOptions.None);

                #region text to speech                
                DependencyService
                    .Get<ITextToSpeech>()
                    .Speak(currentWord);
                #endregion
                return;

            });
        }

        private async void SetFocusOnEditor(PluginBase sender)
        {
            try
            {
                // Focus is not moved while the main page is busy.
                if (!Xamarin.Forms.Application.Current.MainPage.IsBusy)
                {
                    await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                    {
                        CurrentEditor.Focus(FocusState.Programmatic);
                        return;
                    });
                }
            }

            catch (Exception ex)
            {

                throw ex;
            }


        }

        void CurrentEditor_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocusOnEditor(null);
        }

        /// <summary>
        /// Focus is taken back whenever it leaves, so commands always reach this editor.
        /// </summary>
        private void CurrentEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            SetFocusOnEditor(null);
        }

        private void CurrentEditor_LosingFocus(UIElement sender, LosingFocusEventArgs args)
        {
            SetFocusOnEditor(null);
        }


        // Find the boundaries of the current word
        private static (int wordStart, int wordEnd) GetWordBoundaries(string documentText, int cursorPosition)
        {
            if (string.IsNullOrEmpty(documentText))
            {
                // Empty or null text has no word, so start and end are both 0; PushPredictedText
                // reads that as an empty editor and only types the word.
                return (0, 0);
            }

            // Find the boundaries of the current word (stop at whitespace and punctuation)
            int wordStart = cursorPosition;
            int wordEnd = cursorPosition;

            // Walks left until whitespace or punctuation, so for "Hi there" with the cursor at 5,
            // wordStart stops at 3 (just after the space).
            while (wordStart > 0 && !char.IsWhiteSpace(documentText[wordStart - 1]) && !char.IsPunctuation(documentText[wordStart - 1]))
            {
                wordStart--;
            }

            // Walks right from the cursor the same way; with the cursor inside "there" at 5 in "Hi
            // there", wordEnd becomes 8, the text length.
            while (wordEnd < documentText.Length && !char.IsWhiteSpace(documentText[wordEnd]) && !char.IsPunctuation(documentText[wordEnd]))
            {
                wordEnd++;
            }

            return (wordStart, wordEnd);
        }

        #endregion
    }
}
