/*
 * Hosts a Xamarin.Forms DPrediction element on UWP as a RichEditBox. The editor is styled from the
 * element's view model and refilled with the text and caret last stored in the player service.
 * OnElementChanged wires everything in a fixed order: CreateCurrentEditor, HookEvents,
 * SubscribeToMessaging, then a focus request; teardown mirrors it. Editor selection and text
 * changes feed the prediction engine, the shift-key state and the text helper. MessagingCenter
 * messages from plugins drive editing keys, predicted-word insertion, reading aloud with word or
 * phrase highlighting, verb re-conjugation and text colour. The HighlightWord and HighlightPhrase
 * flags are shared between the speech callbacks and CurrentEditor_SelectionChanged, which ignores
 * selection changes while either flag is set.
 */
using Autofac;
using Matrix;
using Matrix.Shared;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Text;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.PredictionCell;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Input.Preview.Injection;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Xam.Plugin.SimpleColorPicker;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.DPrediction.DPrediction), typeof(Matrix.UWP.Renderers.DPredictionRenderer))]
namespace Matrix.UWP.Renderers
{
    public partial class DPredictionRenderer : VisualElementRenderer<DPrediction, Windows.UI.Xaml.Controls.Panel>
    {
        /// <summary>
        /// Set in the constructor by casting the IPredictionEngine registration, so the cast throws
        /// InvalidCastException if that registration is not a PredictionEngine_UWP;
        /// SelectionChanged drives it.
        /// </summary>
        private PredictionEngine_UWP _predictionEngine;
        /// <summary>
        /// Element handed to CreateCurrentEditor; GetCurrentTextAndSetCurrentControlText writes the
        /// editor text into it, so that method needs CreateCurrentEditor to have run first.
        /// </summary>
        private DPrediction _currentPrediction;
        private InjectedInputKeyboardInfo Info { get; set; } = new InjectedInputKeyboardInfo();

        #region Properties
        private DPrediction predictionControl => Element;

        public Language SelectedLanguage { get; set; }
        public RichEditBox CurrentEditor { get; set; }
        /// <summary>
        /// Resolved from the Autofac container on every access, so it always reflects the current
        /// state service's settings object.
        /// </summary>
        public UserSettings UserSettings => Matrix.App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
        public string DocumentText { get; set; }
        /// <summary>
        /// Phrase list walked by OnCurrentPhraseEndReached and ReadAndHighlightPhrase(int), with
        /// CurrentSplittedTextIndex as the position in it.
        /// </summary>
        private string[] CurrentSplittedText { get; set; }
        private int CurrentSplittedTextIndex { get; set; }
        /// <summary>
        /// Counts words highlighted since ReadAllText reset it to 0; compared with the word count
        /// of CurrentTextToRead to detect the last word.
        /// </summary>
        private int CurrentReadWordIndex { get; set; }
        /// <summary>
        /// Word-unit index of the selection start minus one, set in CurrentEditor_SelectionChanged.
        /// </summary>
        public int WordIndex { get; private set; }
        public string FocusedWord { get; private set; }
        /// <summary>
        /// Set by the ReadAndHighlightWord message; while true, spoken-word callbacks move the
        /// selection and CurrentEditor_SelectionChanged returns early, so these programmatic
        /// selections do not trigger prediction.
        /// </summary>
        public bool HighlightWord { get; private set; }

        /// <summary>
        /// Set by the ReadAndHighlightPhrase message and cleared when the phrase finishes; while
        /// true, CurrentEditor_SelectionChanged and ReadAllText return early.
        /// </summary>
        public bool HighlightPhrase { get; private set; }

        public ItextInjector TextInjectorInstance { get; private set; }
        public ITextToSpeech TextToSpeechInstance { get; private set; }
        /// <summary>
        /// Full text captured by ReadAllText; its word count tells OnCurrentReadWordChanged when
        /// the last spoken word has been highlighted.
        /// </summary>
        public string CurrentTextToRead { get; private set; }

        /// <summary>
        /// Receives the character offset and length of the word being spoken and, on the UI
        /// dispatcher, selects that span. Example: for "Hello big world" there are three words, so
        /// the third callback makes CurrentReadWordIndex 3, equal to the count, and word
        /// highlighting stops.
        /// </summary>
        private async void OnCurrentReadWordChanged(int offset, int length)
        {
            try
            {
                await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    if (HighlightWord)
                    {
                        CurrentEditor.Focus(FocusState.Programmatic);

                        Debug.WriteLine(DateTime.Now.Second + "." + DateTime.Now.Millisecond + " offset " + offset + "  length " + length);

                        this.CurrentEditor.Document.Selection.SetRange(offset, offset + length);
                        ++CurrentReadWordIndex;

                        // Splits on single spaces and drops empty entries, so "a  b" counts 2; if
                        // CurrentTextToRead is null the count is null and the comparison is false.
                        int? textToReadWordsCount = CurrentTextToRead?.Split(' ', StringSplitOptions.None)?.Where(w => !string.IsNullOrEmpty(w))?.Count();
                        if (CurrentReadWordIndex == textToReadWordsCount)
                        {
                            // Asks the text injector for a CursorRight with the EditText target,
                            // then leaves word mode so selection changes reach the prediction path
                            // again.
                            await TextInjectorInstance.Inject("CursorRight", "EditText");
                            HighlightWord = false;
                        }
                    }
                });
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Steps through CurrentSplittedText only in phrase mode. With three phrases the index goes
        /// 0→1→2, reading each; at 2 it is no longer below Length-1, so it resets to 0 and reading
        /// stops. A null list also compares false and resets to 0.
        /// </summary>
        private void OnCurrentPhraseEndReached()
        {
            if (!HighlightPhrase)
                return;

            if (CurrentSplittedTextIndex < CurrentSplittedText?.Length - 1)
            {
                CurrentSplittedTextIndex++;

                ReadAndHighlightPhrase(CurrentSplittedTextIndex);
            }
            else
            {
                CurrentSplittedTextIndex = 0;
            }
        }

        /// <summary>
        /// The argument is not read. Both message handlers that call this clear HighlightPhrase
        /// first. The word counter is reset and the whole visible text captured; empty text clears
        /// HighlightWord and speaks nothing. Otherwise a fresh ITextToSpeech from DependencyService
        /// speaks it, not TextToSpeechInstance.
        /// </summary>
        private void ReadAllText(object arg1)
        {
            if (HighlightPhrase)
                return;

            CurrentReadWordIndex = 0;
            CurrentEditor.Document.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out var documentText);

            CurrentTextToRead = documentText;

            if (string.IsNullOrEmpty(documentText))
            {
                HighlightWord = false;
                return;
            }

            DependencyService.Get<ITextToSpeech>().Speak(CurrentTextToRead);
            documentText = string.Empty;
        }

        /// <summary>
        /// Asks the text helper for the phrase around the caret, selects it in the editor, speaks
        /// it and records it so TextToSpeec_CurrentPhraseEndReached can move on from it. It does
        /// nothing without a DPredictionViewModel carrying a CurrentIControlHelper, or when the
        /// phrase is blank.
        /// </summary>
        private async void ReadAndHighlightPhrase()
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                var predictionViewModel = Element?.BindingContext as DPredictionViewModel;
                if (predictionViewModel != null && predictionViewModel.CurrentIControlHelper != null)
                {
                    this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Line);
                    // ITextRange.GetIndex is 1-based, so a caret before the first character gives
                    // 1.
                    int cursorIndex = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);

                    TextPortion phraseToRead = predictionViewModel.CurrentIControlHelper.GetTextPortionByCursorPosition(cursorIndex);
                    if (phraseToRead != null && !string.IsNullOrWhiteSpace(phraseToRead.TrimmedText))
                    {
                        this.CurrentEditor.Focus(FocusState.Programmatic);
                        // Selects the story up to character 100000, then FindText moves the
                        // selection to a match of the phrase inside that range.
                        this.CurrentEditor.Document.Selection.SetRange(0, 100000);
                        this.CurrentEditor.Document.Selection.FindText(phraseToRead.TrimmedText, 100000, Windows.UI.Text.FindOptions.None);

                        if (TextToSpeechInstance == null)
                        {
                            TextToSpeechInstance = DependencyService.Get<ITextToSpeech>();
                        }

                        // Removing before adding keeps exactly one handler attached however often
                        // phrase reading is triggered, so the end handler runs once per phrase.
                        TextToSpeechInstance.CurrentPhraseEndReached -= TextToSpeec_CurrentPhraseEndReached;
                        TextToSpeechInstance.CurrentPhraseEndReached += TextToSpeec_CurrentPhraseEndReached;
                        TextToSpeechInstance.Speak(phraseToRead.TrimmedText);

                        // Must run after Speak is started with the same TextPortion, since the end
                        // handler reads it back through GetLastReadPhrase.
                        predictionViewModel.CurrentIControlHelper.StoreLastReadPhrase(phraseToRead);
                    }
                }
            });
        }

        /// <summary>
        /// Runs when a phrase finishes speaking. It collapses the selection to the start of the
        /// next phrase, or to the end of the last one when there is no next phrase. It then
        /// detaches itself, so it fires once per ReadAndHighlightPhrase() call. On error it still
        /// detaches, then shows the message in an alert.
        /// </summary>
        private void TextToSpeec_CurrentPhraseEndReached()
        {
            try
            {
                // Phrase mode ends with the phrase read, so the editor's selection changes count again.
                HighlightPhrase = false;
                var predictionViewModel = base.Element?.BindingContext as View.Controls.IControls.DPrediction.DPredictionViewModel;
                if (predictionViewModel?.CurrentIControlHelper != null)
                {
                    TextPortion lastWord = predictionViewModel.CurrentIControlHelper.GetLastReadPhrase();
                    TextPortion nextWord = predictionViewModel.CurrentIControlHelper.GetNextPhrase(lastWord);

                    if (nextWord != null)
                    {
                        // SetIndex with extend false collapses the selection to a caret, which
                        // removes the phrase highlight.
                        this.CurrentEditor?.Document?.Selection?.SetIndex(TextRangeUnit.Character, nextWord.FirstPossibleCursorIndex, false);
                    }
                    else
                    {
                        this.CurrentEditor?.Document?.Selection?.SetIndex(TextRangeUnit.Character, lastWord.LastPossibleCursorIndex, false);
                    }
                }

                TextToSpeechInstance.CurrentPhraseEndReached -= TextToSpeec_CurrentPhraseEndReached;
            }
            catch (Exception e)
            {
                TextToSpeechInstance.CurrentPhraseEndReached -= TextToSpeec_CurrentPhraseEndReached;

                string errorMessage = $"Exception catched in DPredictionRenderer.TextToSpeec_CurrentPhraseEndReached(): {e.Message}";

                Matrix.MainPage.DisplayAlert("Speek phrase exception:", errorMessage, "Ok");
            }
        }

        /// <summary>
        /// Reads the phrase from CurrentSplittedText at CurrentSplittedTextIndex; the shown caller
        /// passes that same index. It selects and speaks the phrase with a fresh ITextToSpeech, so
        /// no end-of-phrase handler is attached here.
        /// </summary>
        private async void ReadAndHighlightPhrase(int index)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, new DispatchedHandler(() =>
             {

                 string trimmedText = CurrentSplittedText[CurrentSplittedTextIndex];

                 this.CurrentEditor.Focus(FocusState.Programmatic);

                 this.CurrentEditor.Document.Selection.SetRange(0, 100000);
                 this.CurrentEditor.Document.Selection.FindText(trimmedText, 100000, Windows.UI.Text.FindOptions.None);

                 Xamarin.Forms.DependencyService.Get<ITextToSpeech>().Speak(trimmedText);
             })
             );
        }

        /// <summary>
        /// Same select-then-speak sequence as the int overload, but for a caller-supplied phrase.
        /// </summary>
        private async void ReadAndHighlightPhrase(string phrase)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                string trimmedText = phrase;

                this.CurrentEditor.Focus(FocusState.Programmatic);

                this.CurrentEditor.Document.Selection.SetRange(0, 100000);
                this.CurrentEditor.Document.Selection.FindText(trimmedText, 100000, Windows.UI.Text.FindOptions.None);

                Xamarin.Forms.DependencyService.Get<ITextToSpeech>().Speak(trimmedText);
            }
            );
        }

        /// <summary>
        /// Main prediction path: each caret or selection move stores cursor indices in the text
        /// helper, cuts the text at the caret and updates the shift state and prediction cells.
        /// Selection changes are ignored while word or phrase highlighting owns the selection.
        /// </summary>
        private void CurrentEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not RichEditBox)
                return;

            if (HighlightWord)
                return;

            if (HighlightPhrase)
                return;

            SetFocusOnEditor();

            string currentText = GetCurrentTextAndSetCurrentControlText();

            // All four indices are 1-based and measured at the selection start; selectionEndPos
            // holds the word index, unitCount the line index and sentenceUnitCount the paragraph
            // index.
            int selectionStartPos = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);
            int selectionEndPos = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Word);
            int unitCount = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Line);
            int sentenceUnitCount = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Paragraph);

            this.WordIndex = selectionEndPos - 1;
            // Converts the 1-based character index into the count of characters before the caret.
            // Example: caret after "Hi " gives index 4, position 3, and Substring keeps "Hi ".
            var position = selectionStartPos - 1;

            var predictionViewModel = base.Element?.BindingContext as View.Controls.IControls.DPrediction.DPredictionViewModel;
            if (predictionViewModel?.CurrentIControlHelper != null)
            {
                predictionViewModel.CurrentIControlHelper.StoreTextAreaCursorPosition(selectionStartPos, selectionEndPos, unitCount, sentenceUnitCount);
            }

            currentText = currentText.Substring(0, position);

            var words = _predictionEngine.GetWordsList(currentText);

            // helps to guess when to use shift key, cannot determine that when using the DET / DELW buttons
            if (Shared.ViewModels.AppViewModel.App.PlayerService.CurrentShiftKeyState != PluginExecutionState.Executed)
            {
                // Shift is activated for empty text, text ending in sentence punctuation plus a
                // space, or text ending in . ? or !. Example: "Done. " activates, "Done"
                // deactivates. While the state is Executed it is left unchanged.
                if (string.IsNullOrEmpty(currentText) || Regex.IsMatch(currentText, "[.!?] $") || ".?!".Contains(currentText.LastOrDefault()))
                {
                    Shared.ViewModels.AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Activated);
                }
                else
                {
                    Shared.ViewModels.AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Deactivated);
                }
            }

            if (currentText.LastOrDefault() == ' ')
            {
                // new word started, but typing not finished yet
                _predictionEngine.AutoCompleteOnValueChangedAsync(words, true);
            }
            else if (words.Count == 0 || currentText.LastOrDefault() == '.')
            {
                // no words for sentence, since it's after the point, we can set most used words dictionary 
                _predictionEngine.MostUsedPredictionSuggestion();
            }
            else
            {
                // finished typing a word
                var wordArray = currentText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (wordArray.Length > 0)
                {
                    FocusedWord = wordArray[wordArray.Length - 1];
                }
                else
                {
                    FocusedWord = string.Empty;
                }

                _predictionEngine.AutoCompleteOnValueChangedAsync(words, false);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Loaded, LostFocus and LosingFocus all request editor focus, keeping keyboard and switch
        /// input in the editor whenever the page is not busy.
        /// </summary>
        private void DPredictionRenderer_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocusOnEditor();
        }

        private void DPredictionRenderer_LostFocus(object sender, RoutedEventArgs e)
        {
            SetFocusOnEditor();
        }

        private void DPredictionRenderer_LosingFocus(UIElement sender, Windows.UI.Xaml.Input.LosingFocusEventArgs args)
        {
            SetFocusOnEditor();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Services are resolved once per renderer instance; the text injector is used when word
        /// highlighting ends.
        /// </summary>
        public DPredictionRenderer()
        {
            TextInjectorInstance = DependencyService.Get<ItextInjector>();
            _predictionEngine = (PredictionEngine_UWP)DependencyService.Get<IPredictionEngine>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// For an old element with a text helper, CurrentEditor_TextChanged runs once to push the
        /// final text into the helper and player service before handlers and subscriptions are
        /// removed. The method then returns, so a call carrying both an old and a new element only
        /// tears down.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<DPrediction> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                var predictionViewModel = e.OldElement.BindingContext as DPredictionViewModel;
                if (predictionViewModel != null && predictionViewModel.CurrentIControlHelper != null)
                {
                    CurrentEditor_TextChanged(this, null);
                }

                UnhookEvents();
                UnsubscribeFromMessaging();
                return;
            }

            DPrediction newElement = e.NewElement;

            if (newElement != null)
            {
                CreateCurrentEditor(newElement);
                HookEvents();
                SubscribeToMessaging();
                SetFocusOnEditor();
            }
        }

        /// <summary>
        /// Reuses an existing editor or creates one. Fonts and colours come from the view model's
        /// CurrentValue when present; colours are hex strings converted through
        /// Xamarin.Forms.Color. It restores the text and caret stored in the player service, then
        /// adds the editor to the element's children.
        /// </summary>
        private void CreateCurrentEditor(DPrediction prediction)
        {
            _currentPrediction = prediction;
            CurrentEditor = CurrentEditor ?? new RichEditBox();

            if (CurrentEditor != null)
            {
                // Focus is requested programmatically in many places; this keeps those calls from
                // raising the touch keyboard.
                CurrentEditor.PreventKeyboardDisplayOnProgrammaticFocus = true;

                // take display settings from Config if not null and set up editor properties
                var xamarinSettings = (prediction.BindingContext as DPredictionViewModel);
                if (xamarinSettings != null)
                {
                    var theConfigObj = xamarinSettings.CurrentValue;

                    if (theConfigObj != null)
                    {
                        var fontFamily = theConfigObj.FontFamily;
                        if (!string.IsNullOrEmpty(fontFamily))
                        {
                            CurrentEditor.FontFamily = new FontFamily(fontFamily);
                        }

                        // Applied whenever a config object exists, with no check on the value.
                        CurrentEditor.FontSize = theConfigObj.TextSize;

                        CurrentEditor.Document.Selection.CharacterFormat.ForegroundColor = Xamarin.Forms.Color.FromHex(theConfigObj.TextColor).ToWindowsColor();

                        CurrentEditor.Background = new Windows.UI.Xaml.Media.SolidColorBrush(Xamarin.Forms.Color.FromHex(theConfigObj.BackgroundColor).ToWindowsColor());
                    }
                }

                if (AppViewModel.App.PlayerService.CurrentDpredictionText == null)
                {
                    // on opening Dprediction, no cell was tapped previously, so the text is null and the editor is empty
                    CurrentEditor.Document.SetText(TextSetOptions.None, string.Empty);
                }
                else
                {
                    // when opening Dprediction, just use the current text that was stored last time when a cell was tapped
                    CurrentEditor.Document.SetText(TextSetOptions.None, AppViewModel.App.PlayerService.CurrentDpredictionText);
                    var cursorPositionObj = AppViewModel.App.PlayerService.CurrentTextHelper.GetLastTextAreaCursorPositionStored();

                    if (cursorPositionObj != null)
                    {
                        // The stored CharacterIndex is 1-based while StartPosition is 0-based,
                        // hence the minus one.
                        CurrentEditor.TextDocument.Selection.StartPosition = (cursorPositionObj.CharacterIndex - 1);
                    }
                }
            }

            prediction.Children.Add(CurrentEditor.ToView());
        }

        /// <summary>
        /// Registers this renderer for twelve plugin, helper and cell messages; each one has a
        /// matching Unsubscribe with the same sender type and name in UnsubscribeFromMessaging. The
        /// read messages set the two highlight flags before starting speech, so the callbacks see
        /// the right mode.
        /// </summary>
        public void SubscribeToMessaging()
        {
            MessagingCenter.Subscribe<PluginBase, string>(this, "EditText",
                (s, args) =>
                {
                    EditTextEntry(s, args);
                });
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus",
                (n) =>
                {
                    SetFocusOnEditor();
                });
            MessagingCenter.Subscribe<PredictionCellViewModel>(this, "PushText",
                   (s) =>
                   {
                       PushPredictedText("PushText", s.WordToDisplay);
                   });

            MessagingCenter.Subscribe<PluginBase>(this, "Read",
                (s) =>
                {
                    HighlightWord = false;
                    HighlightPhrase = false;

                    ReadAllText(s);
                });

            MessagingCenter.Subscribe<PluginBase>(this, "ReadAndHighlightWord",
                (s) =>
                {
                    HighlightWord = true;
                    HighlightPhrase = false;
                    ReadAllText(s);
                });

            MessagingCenter.Subscribe<PluginBase>(this, "ReadAndHighlightPhrase",
                (s) =>
                {
                    HighlightWord = false;
                    HighlightPhrase = true;

                    ReadAndHighlightPhrase();
                });

            MessagingCenter.Subscribe<TextHelper, string>(this, "WritePhrase",
                (sender, phrase) =>
                {
                    // WritePhrase replaces the text and leaves the caret where SetText puts it;
                    // ChangeTextTo below also moves the caret to the end.
                    CurrentEditor?.Document?.SetText(TextSetOptions.None, phrase);
                });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ChangeTextTo",
                (sender, phrase) =>
                {
                    CurrentEditor?.Document?.SetText(TextSetOptions.None, phrase);
                    SetCursorToEndOfText();
                });

            MessagingCenter.Subscribe<TextPlugin, Xamarin.Forms.Color>(this, "SetCustomTextColor",
                (s, o) =>
                {
                    SetCustomTextColor(o);
                });

            MessagingCenter.Subscribe<PluginBase>(this, "Grammar_ModifyPerson",
                (s) =>
                {
                    FindReConjugateAndInsertVerb();
                });

            MessagingCenter.Subscribe<PluginBase>(this, "Grammar_ModifyTense",
                (s) =>
                {
                    FindReConjugateAndInsertVerb();
                });

            MessagingCenter.Subscribe<PluginBase, TextConfiguration>(this, "Grammar_SetPredictionCellsAAC",
                (s, textPluginConf) =>
                {
                    ShowVerbSuggestions(s, textPluginConf);
                });
        }

        /// <summary>
        /// Adds renderer focus handlers and editor handlers; UnhookEvents removes the same six, so
        /// both must change together.
        /// </summary>
        void HookEvents()
        {
            Loaded += DPredictionRenderer_Loaded;
            LostFocus += DPredictionRenderer_LostFocus;
            LosingFocus += DPredictionRenderer_LosingFocus;
            CurrentEditor.SelectionChanged += CurrentEditor_SelectionChanged;
            CurrentEditor.PreviewKeyDown += CurrentEditor_PreviewKeyDown;
            CurrentEditor.TextChanged += CurrentEditor_TextChanged;
        }

        /// <summary>
        /// Uses CurrentEditor, so it must run while the editor created in CreateCurrentEditor still
        /// exists.
        /// </summary>
        void UnhookEvents()
        {
            Loaded -= DPredictionRenderer_Loaded;
            LostFocus -= DPredictionRenderer_LostFocus;
            LosingFocus -= DPredictionRenderer_LosingFocus;
            CurrentEditor.SelectionChanged -= CurrentEditor_SelectionChanged;
            CurrentEditor.PreviewKeyDown -= CurrentEditor_PreviewKeyDown;
            CurrentEditor.TextChanged -= CurrentEditor_TextChanged;
        }

        public void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "EditText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
            MessagingCenter.Unsubscribe<PredictionCellViewModel>(this, "PushText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Read");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightWord");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightPhrase");
            MessagingCenter.Unsubscribe<TextHelper, string>(this, "WritePhrase");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ChangeTextTo");
            MessagingCenter.Unsubscribe<TextPlugin, Xamarin.Forms.Color>(this, "SetCustomTextColor");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Grammar_ModifyPerson");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Grammar_ModifyTense");
            MessagingCenter.Unsubscribe<PluginBase, TextConfiguration>(this, "Grammar_SetPredictionCellsAAC");
        }

        /// <summary>
        /// In the two auto-scan modes, any key whose VirtualKey name (for example "Space") matches
        /// a configured accessibility button's ButtonKeyValue is marked handled, so the editor does
        /// not type it; all other keys pass through.
        /// </summary>
        private void CurrentEditor_PreviewKeyDown(object sender, Windows.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            e.Handled = false;

            if (UserSettings.GridInteractionType is GridInteractionType.AutoScan or GridInteractionType.AUTO_SCAN_WITH_GZ)
            {
                if (UserSettings.AccessibilityButtonsList?.FirstOrDefault(b => b.ButtonKeyValue == e.Key.ToString()) is not null)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors every text change into the text helper, where it also updates the element's
        /// CurrentText, and into PlayerService.CurrentDpredictionText, which CreateCurrentEditor
        /// restores from next time. The text is then passed to AutoTTS.
        /// </summary>
        private void CurrentEditor_TextChanged(object sender, RoutedEventArgs e)
        {
            CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out var currentText);

            var predictionViewModel = base.Element?.BindingContext as View.Controls.IControls.DPrediction.DPredictionViewModel;
            if (predictionViewModel != null && predictionViewModel.CurrentIControlHelper != null)
            {
                predictionViewModel.CurrentIControlHelper.CurrentTextAreaText = GetCurrentTextAndSetCurrentControlText();
            }

            AppViewModel.App.PlayerService.CurrentDpredictionText = currentText;
            Matrix.Shared.Utility.AutoTTS.AutoSpeak(currentText);
        }

        /// <summary>
        /// async void and fire-and-forget: focus is queued on the dispatcher only when the main
        /// page is not busy, and any exception is swallowed, so callers never see a focus failure.
        /// </summary>
        private async void SetFocusOnEditor()
        {
            try
            {
                if (!Xamarin.Forms.Application.Current.MainPage.IsBusy)
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        this.CurrentEditor.Focus(FocusState.Programmatic);
                    });
                }
            }

            catch
            {
                return;
            }
        }

        /// <summary>
        /// Inserts a tapped prediction at the caret, always followed by a space; the first argument
        /// is not read. An empty word at the caret gets the word typed, capitalised when the
        /// character just before the caret is . ! or ?. At a word's end the whole word is replaced.
        /// Inside a word, a prefix match keeps the typed part: "he|lp" with "hello" replaces "lp"
        /// by "llo ", giving "hello ".
        /// </summary>
        private async void PushPredictedText(string v, string predictedWord)
        {
            try
            {
                SetFocusOnEditor();

                string documentText = string.Empty;
                this.CurrentEditor.Document.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out documentText);

                var cursorPosition = this.CurrentEditor.Document.Selection.StartPosition;

                (int wordStart, int wordEnd) = GetWordPositions();

                if (wordStart == wordEnd)
                {
                    bool isLastWordInSentences = false;
                    if (cursorPosition > 0)
                    {
                        var lastSymbol = documentText[cursorPosition - 1];

                        if (lastSymbol == '.' || lastSymbol == '!' || lastSymbol == '?')
                        {
                            isLastWordInSentences = true;
                        }
                    }

                    string capitalLetterPredictedWord = predictedWord;

                    if (isLastWordInSentences && predictedWord.Length > 0)
                    {
                        char firstCharacter = char.ToUpper(predictedWord[0]);
                        capitalLetterPredictedWord = firstCharacter + predictedWord.Substring(1);
                    }

                    this.CurrentEditor.Document.Selection.TypeText(capitalLetterPredictedWord + " ");
                }
                else
                {
                    // Caret at the word end, for example "hel|" with "hello": the span from
                    // wordStart to wordEnd becomes "hello ".
                    if (cursorPosition == wordEnd)
                    {
                        this.CurrentEditor.Document.Selection.StartPosition = wordStart;
                        this.CurrentEditor.Document.Selection.EndPosition = wordEnd;
                        this.CurrentEditor.Document.Selection.TypeText(predictedWord + " ");
                    }
                    else
                    {
                        // The part of the word left of the caret; for "he|lp" with wordStart 0 and
                        // caret 2 this is "he".
                        var currentTypedWord = documentText.Substring(wordStart, wordEnd - wordStart).Substring(0, cursorPosition - wordStart);

                        if (predictedWord.StartsWith(currentTypedWord, StringComparison.OrdinalIgnoreCase))
                        {
                            this.CurrentEditor.Document.Selection.StartPosition = cursorPosition;
                            this.CurrentEditor.Document.Selection.EndPosition = wordEnd;
                            // Offset cursorPosition-wordStart skips the letters already typed, so
                            // "hello" with 2 typed letters yields "llo".
                            var missingEnding = predictedWord.Substring(cursorPosition - wordStart);
                            this.CurrentEditor.Document.Selection.TypeText(missingEnding + " ");
                        }
                        else
                        {
                            this.CurrentEditor.Document.Selection.StartPosition = wordStart;
                            this.CurrentEditor.Document.Selection.EndPosition = wordEnd;
                            this.CurrentEditor.Document.Selection.TypeText(predictedWord + " ");
                        }
                    }
                }

                // Collapses the selection to its end so the caret sits after the inserted space.
                this.CurrentEditor.Document.Selection.StartPosition = this.CurrentEditor.Document.Selection.EndPosition;

                this.CurrentEditor.Focus(FocusState.Programmatic);

                await Task.Delay(1);

                (int, int) GetWordPositions()
                {
                    if (string.IsNullOrEmpty(documentText))
                    {
                        return (0, 0);
                    }

                    var start = cursorPosition;
                    var end = cursorPosition;

                    // Find the beginning of the word
                    while (start > 0 && !char.IsWhiteSpace(documentText[start - 1]) && !char.IsPunctuation(documentText[start - 1]))
                    {
                        start--;
                    }

                    // Find the end of the word
                    while (end < documentText.Length && !char.IsWhiteSpace(documentText[end]) && !char.IsPunctuation(documentText[end]))
                    {
                        end++;
                    }

                    return (start, end);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error: " + ex.Message + ". \nStack trace: " + ex.StackTrace);
            }

            // Runs after both the normal path and a caught exception, so the editor regains focus
            // either way.
            this.CurrentEditor.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Reads the visible text and mirrors it into the element's CurrentText before returning
        /// it.
        /// </summary>
        public string GetCurrentTextAndSetCurrentControlText()
        {
            CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out var currentText);
            _currentPrediction.CurrentText = currentText;
            return currentText;
        }

        /// <summary>
        /// Collapses the selection at the length of the text read with TextGetOptions.None; with no
        /// editor the length stays 0 and nothing moves.
        /// </summary>
        private void SetCursorToEndOfText()
        {
            string header = "";
            this.CurrentEditor?.Document.GetText(Windows.UI.Text.TextGetOptions.None, out header);
            var length = header.Length;
            this.CurrentEditor?.Document.Selection.SetRange(length, length);
        }

        /// <summary>
        /// Sends the whole text and the 0-based caret to the grammar service, replaces the document
        /// with its result, then tries to put the caret back at the original 1-based index. If
        /// SetIndex throws, the caret goes to the end of the new text.
        /// </summary>
        private void FindReConjugateAndInsertVerb()
        {
            var grammarService = Matrix.App.Container.Resolve<IGrammarServiceAAC>();
            this.CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out var currentText);

            var currentTextPos = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character) - 1;
            var finishedWithModifiedVerbText = grammarService.GetAllTextWithReConjugatedVerb(currentText, currentTextPos);
            this.CurrentEditor.Document.SetText(TextSetOptions.None, finishedWithModifiedVerbText);

            //if cursor lieft at verb it is at verb+1 - we need to set the cursor to the new position or at the end of the text
            try
            {
                this.CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, currentTextPos + 1, false);
            }
            catch (Exception)
            {
                this.CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, finishedWithModifiedVerbText.Length, false);
            }
        }

        /// <summary>
        /// Resolves a fresh IPredictionEngine into a local that hides the field, then passes the
        /// text, the 0-based caret and the persons, tenses and gender from the configuration; the
        /// sender is not read.
        /// </summary>
        private void ShowVerbSuggestions(PluginBase sender, TextConfiguration textPluginConf)
        {
            var _predictionEngine = DependencyService.Get<IPredictionEngine>();

            this.CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out var currentText);

            var currentTextPos = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character) - 1;
            _predictionEngine.ShowVerbSuggestions(currentText, currentTextPos, textPluginConf.SelectedPersonas, textPluginConf.SelectedVerbalTenses, textPluginConf.GrammarGenderToUse);
        }

        /// <summary>
        /// CanDoInjection starts false and is set true only for keys this method does not perform
        /// itself, leaving those to the sending plugin. Keys handled here act on the editor
        /// directly. Any exception is swallowed.
        /// </summary>
        private void EditTextEntry(PluginBase sender, string parameter)
        {
            sender.CanDoInjection = false;
            SetFocusOnEditor();
            string documentText = string.Empty;

            try
            {

                this.CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out documentText);
                var cursorPosition = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);

                switch (parameter)
                {
                    // Functional Keys
                    case "Space":
                        // Inserts at the 0-based caret, then SetIndex with the old 1-based index
                        // plus one puts the caret after the space. Example: "ab|c" has index 3,
                        // giving "ab c" with index 4, just after the space.
                        this.CurrentEditor.Document.SetText(TextSetOptions.None, documentText.Insert(cursorPosition - 1, " "));
                        this.CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, cursorPosition + 1, false);
                        break;

                    // Other Keys
                    case "DeleteAll":
                        this.CurrentEditor.Document.SetText(TextSetOptions.None, string.Empty);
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
                        this.CurrentEditor.Document.Undo();
                        break;
                    case "Redo":
                        this.CurrentEditor.Document.Redo();
                        break;
                    case "SelectAll":
                        // This selects the whole document.
                        this.CurrentEditor.Document.Selection.Expand(TextRangeUnit.Story);
                        break;
                    case "CursorLeft":
                        sender.CanDoInjection = true;
                        break;
                    case "CursorRight":
                        sender.CanDoInjection = true;
                        break;
                    case "CursorUp":
                        sender.CanDoInjection = true;
                        break;
                    case "CursorDown":
                        sender.CanDoInjection = true;
                        break;
                    case "PreviousWord":
                        this.CurrentEditor.Document.Selection.MoveLeft(TextRangeUnit.Word, 1, false);
                        break;
                    case "NextWord":
                        this.CurrentEditor.Document.Selection.MoveRight(TextRangeUnit.Word, 1, false);
                        break;
                    case "Home":
                        // A move count equal to the whole text length is enough to reach the start
                        // from any caret position; End does the same to the right.
                        this.CurrentEditor.Document.Selection.MoveLeft(TextRangeUnit.Character, GetCurrentTextAndSetCurrentControlText().Length, false);
                        break;
                    case "End":
                        this.CurrentEditor.Document.Selection.MoveRight(TextRangeUnit.Character, GetCurrentTextAndSetCurrentControlText().Length, false);
                        break;
                    default:
                        sender.CanDoInjection = true;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inserts text at the caret the same way as Space and puts the caret after it. Example:
        /// "ab" with the caret at index 3 and "c" gives "abc" with index 4. An Activated shift is
        /// then set to Deactivated, so it applies to one insertion only.
        /// </summary>
        private void FillTextEntry(PluginBase sender, string args)
        {
            sender.CanDoInjection = false;
            this.CurrentEditor.Focus(FocusState.Programmatic);
            this.CurrentEditor.Document.GetText(TextGetOptions.NoHidden, out var currentText);
            var cursorPosition = this.CurrentEditor.Document.Selection.GetIndex(TextRangeUnit.Character);
            this.CurrentEditor.Document.SetText(TextSetOptions.None, currentText.Insert(cursorPosition - 1, args));
            this.CurrentEditor.Document.Selection.SetIndex(TextRangeUnit.Character, cursorPosition + args.Length, false);

            if (Matrix.Shared.ViewModels.AppViewModel.App.PlayerService.CurrentShiftKeyState == Matrix.Shared.Enums.PluginExecutionState.Activated)
            {
                Matrix.Shared.ViewModels.AppViewModel.App.PlayerService.SetCurrentShiftKeyState(Matrix.Shared.Enums.PluginExecutionState.Deactivated);

            }
        }

        /// <summary>
        /// Converts each Forms channel to a byte and sets the editor's Foreground brush;
        /// CreateCurrentEditor's colour went to the selection's character format instead.
        /// </summary>
        private void SetCustomTextColor(Xamarin.Forms.Color xamarinColor)
        {
            var winColor = Windows.UI.Color.FromArgb(xamarinColor.A.ToByte(), xamarinColor.R.ToByte(), xamarinColor.G.ToByte(), xamarinColor.B.ToByte());


            this.CurrentEditor.Foreground = new Windows.UI.Xaml.Media.SolidColorBrush(winColor);
        }
        #endregion
    }
}
