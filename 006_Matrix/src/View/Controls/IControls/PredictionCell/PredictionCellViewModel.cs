/*
 * View model for a prediction cell. It shows one word from a list of predicted words and can also
 * show a matching symbol image. A word is picked by SetCurrentWordFromIndex or cycled by
 * "ShowMoreWords" messages, and each change of WordToDisplay starts an image search that
 * "ShowMoreSymbols" messages then cycle through. The word is cased from a local copy of the shift
 * key state. PushText sends the word on and updates the engine's usage tables. In player mode the
 * instance joins the engine's PredictionCellsVMInPlayer list, sorted by grid position, and Dispose
 * takes it out again.
 */
using Autofac;
using Matrix.Services;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.VerbConjugation;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Matrix.View.Controls.IControls.PredictionCell
{
    public class PredictionCellViewModel : VMPluginContent<PredictionCellConf>, IControlPlayerViewModel
    {
        #region PredictionCell members
        #region public

        /// <summary>
        /// Its CellContainer Row and Column set this cell's place in the engine's ordered list.
        /// </summary>
        public ContentManager ContentManager { get; set; }
        /// <summary>
        /// The Command to call when the user wants to push the text of the label
        /// </summary>
        public Command PushTextCommand { get; private set; }
        #endregion

        #region private

        /// <summary>
        /// A local copy of the shift state. It can differ from the player service's, because a
        /// OneTime shift is kept here until it is used.
        /// </summary>
        private PluginExecutionState predictionShiftState;
        /// <summary>
        /// File names from the last image search. currentAvailableImagesIndex points at the one
        /// being shown.
        /// </summary>
        private List<string> currentAvailableImages = new List<string>();
        private IPredictionEngine _predictionEngine { get; set; }

        /// <summary>
        /// The word as the engine gave it, before casing. The engine gets this value back on push;
        /// WordToDisplay holds the cased form.
        /// </summary>
        private string predictedWordFromEngine { get; set; }
        private string wordToDisplay;
        private int currentAvailableImagesIndex = 0;
        private string imageToDisplay;
        private List<string> _currentWordsList = new List<string>();
        private int _currentWordIndex;

        #endregion

        #region properties

        /// <summary>
        /// String to display in the label
        /// </summary>
        public string WordToDisplay
        {
            get
            {
                return wordToDisplay;
            }
            // Each different value starts an async image search for the new word. An equal value
            // skips both the search and the notification.
            set
            {
                if (wordToDisplay == value)
                    return;
                string old = wordToDisplay;
                wordToDisplay = value;
                SetImageToDisplay(value);
                OnPropertyChanged(old, nameof(WordToDisplay));
            }
        }

        public string ImageToDisplay
        {
            get
            {
                return imageToDisplay;
            }
            set
            {
                if (imageToDisplay == value)
                    return;
                string old = imageToDisplay;
                imageToDisplay = value;
                OnPropertyChanged(old, nameof(ImageToDisplay));
            }
        }

        /// <summary>
        /// The words list to display
        /// </summary>
        public List<string> CurrentWordsList
        {
            get
            {
                return _currentWordsList;
            }
            // The comparison is by reference, so the same list with changed contents returns
            // early. A new list resets the index to 0 but leaves WordToDisplay as it was until a
            // word is picked.
            set
            {
                if (_currentWordsList == value)
                    return;
                _currentWordsList = value;
                _currentWordIndex = 0;
                OnPropertyChanged(_currentWordsList);
            }
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Init needs ContentManager set first, because OnCurrentChange sorts registered cells by
        /// its CellContainer.
        /// </summary>
        public PredictionCellViewModel(ContentManager contentManager)
        {
            this.ContentManager = contentManager;
            Init();
        }

        /// <summary>
        /// The query is false for every Content, and NoSetCurrent is true.
        /// </summary>
        public PredictionCellViewModel() : base(x => false, null, true)
        {

        }

        public PredictionCellViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
           
        }

        /// <summary>
        /// Uses another view model's query, includes and NoSetCurrent flag.
        /// </summary>
        public PredictionCellViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        #endregion

        #region Functions

        /// <summary>
        /// Initializes the ViewModel and Messaging.
        /// </summary>
        public override void Init()
        {
            predictionShiftState = AppViewModel.App.PlayerService.CurrentShiftKeyState;
            PushTextCommand = new Command(n => PushText());
            _predictionEngine = DependencyService.Get<IPredictionEngine>();

            // The handler is attached only in player mode with a player service. Dispose detaches
            // it whenever the service exists, and removing a handler that was never added has no
            // effect.
            if (AppViewModel.App.IsPlayer)
            {
                if (AppViewModel.App.PlayerService != null)
                    AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged += PlayerService_CurrentShiftKeyStateChanged;
            }
            SubscribeMessaging();

            base.Init();
        }
        /// <summary>
        /// Subscribe to triggered events
        /// </summary>
        public void SubscribeMessaging()
        {
            // The sender must be a PluginBase. The string payload is ignored.
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowMoreWords", (s, t) =>
            {
                ShowMoreWords();
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowMoreSymbols", (s, t) =>
            {
                ShowNextImageToDisplay();
            });
        }

        /// <summary>
        /// Unsubscrive to triggered events
        /// </summary>
        public void UnsubscribeMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowMoreWords");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowMoreSymbols");
        }

        /// <summary>
        /// In player mode a cell registers only once. After each add the engine's list is replaced
        /// by a copy sorted by row, then column, so cells at (1,0), (0,2) and (0,1) end up as
        /// (0,1), (0,2), (1,0). Every registered cell needs ContentManager and CellContainer set.
        /// </summary>
        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            base.OnCurrentChange(oldValue, newValue);
            if (CurrentValue != null)
            {
                if (AppViewModel.App.IsPlayer)
                {
                    if (_predictionEngine.PredictionCellsVMInPlayer == null)
                        _predictionEngine.PredictionCellsVMInPlayer = new List<PredictionCellViewModel>();

                    if (!_predictionEngine.PredictionCellsVMInPlayer.Contains(this))
                    {
                        _predictionEngine.PredictionCellsVMInPlayer.Add(this);
                        _predictionEngine.PredictionCellsVMInPlayer = _predictionEngine.PredictionCellsVMInPlayer.OrderBy(x => x.ContentManager.CellContainer.Row).ThenBy(x => x.ContentManager.CellContainer.Column).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Execute the push text command
        /// </summary>
        private async void PushText()
        {
            try
            {
                // Nothing is pushed unless both the displayed word and the engine word are
                // non-empty.
                if (!string.IsNullOrEmpty(WordToDisplay) && !string.IsNullOrEmpty(predictedWordFromEngine))
                {
                    // When both are wrapped in double quotes, one quote is cut from each end,
                    // turning "\"ciao\"" into "ciao". Setting WordToDisplay here also starts a new
                    // image search.
                    if (WordToDisplay.StartsWith("\"") && WordToDisplay.EndsWith("\"") && predictedWordFromEngine.StartsWith("\"") && predictedWordFromEngine.EndsWith("\""))
                    {
                        WordToDisplay = WordToDisplay.Substring(1, WordToDisplay.Length - 2);
                        predictedWordFromEngine = predictedWordFromEngine.Substring(1, predictedWordFromEngine.Length - 2);
                    }

                    // Gets the displayed, cased word, not the raw engine word.
                    var userSettings = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
                    userSettings.ReadCellIfReadCellContentTrue(WordToDisplay);

                    // Sent with this view model as sender and no payload.
                    MessagingCenter.Send(this, "PushText");

                    // A OneTime shift is used up by this push, here and in the player service.
                    ManageCurrentShiftKeyState();

                    // The engine gets the uncased word, after any quotes have been removed.
                    _predictionEngine.UpdateTablesWithMostUsedWord(predictedWordFromEngine);
                }
            }
            catch (Exception ex)
            {
                // The method is async void, so any failure is shown as an alert with the exception
                // message and never reaches the command.
                await MainPage.DisplayAlert("Error predictionCell", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Execute the push text command
        /// </summary>
        /// <param name="id"></param>
        void PushText(int id)
        {
            if (CurrentValue != null && CurrentValue.PredictionCellId != 0 && CurrentValue.PredictionCellId == id)
            {
                PushText();
            }
        }

        /// <summary>
        /// The index is stored even when it is out of range; the word then stays unchanged. With 3
        /// words, index 5 changes nothing, and the next ShowMoreWords moves to 6, which wraps to 0.
        /// </summary>
        public void SetCurrentWordFromIndex(int index, bool isNextWordPrediction)
        {
            _currentWordIndex = index;
            if (CurrentWordsList.Count > _currentWordIndex && _currentWordIndex >= 0)
            {
                predictedWordFromEngine = CurrentWordsList[_currentWordIndex];

                // For a next-word prediction, if the service has already dropped a OneTime shift
                // to Disabled, the local copy drops too, so the new word is not capitalised.
                if (isNextWordPrediction && predictionShiftState == PluginExecutionState.OneTime && AppViewModel.App.PlayerService.CurrentShiftKeyState == PluginExecutionState.Disabled)
                    predictionShiftState = PluginExecutionState.Disabled;

                WordToDisplay = GetCaseSensitiveWord(predictedWordFromEngine);
            }
        }

        /// <summary>
        /// Sets image to display from a word passed in param.
        /// </summary>
        /// <param name="wordToSearch">Word from which the image will be found.</param>
        private async void SetImageToDisplay(string wordToSearch)
        {
            // Asks for up to 10 images whose name matches the word exactly.
            var images = await App.Container.Resolve<ISymbolsService>().SearchImagesByExactNameAsync(wordToSearch, 10);

            // With no match, the search is retried with the verb's infinitive. It is skipped when
            // the grammar service returns null or the conjugator's not-conjugatable marker.
            if (images.Count == 0)
            {
                var infinitive = App.Container.Resolve<IGrammarServiceAAC>().ConjugateToInfinitive(wordToSearch);

                if (infinitive != null && infinitive != VerbConjugatorBase.ToDisplayWhenNotConjugatable)
                    images = await App.Container.Resolve<ISymbolsService>().SearchImagesByExactNameAsync(infinitive, 10);

            }

            // Each result's Item1 is a file name, joined to AppViewModel.Folder to make the path.
            if (CurrentValue.IsImageRequested)
            {
                if (images.Count == 0)
                {
                    ImageToDisplay = null;
                    currentAvailableImages.Clear();
                }
                else
                {
                    // Starts at the first image, so the next ShowMoreSymbols shows the second.
                    currentAvailableImagesIndex = 0;
                    currentAvailableImages = images.Select(couple => couple.Item1).ToList();
                    ImageToDisplay = Path.Combine(AppViewModel.Folder, images.FirstOrDefault().Item1);
                }
            }
        }

        private void ShowNextImageToDisplay()
        {
            if (currentAvailableImages == null || currentAvailableImages.Count == 0)
                return;

            // Wraps around: with 3 images, index 2 becomes 3, then 0.
            currentAvailableImagesIndex++;
            if (currentAvailableImagesIndex >= currentAvailableImages.Count)
                currentAvailableImagesIndex = 0;

            string imageName = currentAvailableImages[currentAvailableImagesIndex].ToString();
            // An empty name keeps the current image while the index still moves on.
            if (string.IsNullOrEmpty(imageName))
                return;

            var imageUrl = Path.Combine(AppViewModel.Folder, imageName);
            ImageToDisplay = imageUrl;
        }

        /// <summary>
        /// Only acts in player mode with a service. A OneTime shift reverts to Disabled, and other
        /// states are left as they are.
        /// </summary>
        private void ManageCurrentShiftKeyState()
        {
            if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null)
            {
                if (predictionShiftState == PluginExecutionState.OneTime)
                {
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Disabled);
                    predictionShiftState = PluginExecutionState.Disabled;
                }
            }
        }

        /// <summary>
        /// Cycles through the words and wraps: with 3 words, index 2 becomes 3, which falls back to
        /// 0. An empty or null list does nothing.
        /// </summary>
        private void ShowMoreWords()
        {
            if (_currentWordsList == null || _currentWordsList.Count == 0)
                return;
            _currentWordIndex++;
            if (_currentWordIndex < _currentWordsList.Count && _currentWordIndex >= 0)
            {
                predictedWordFromEngine = _currentWordsList[_currentWordIndex];
                WordToDisplay = GetCaseSensitiveWord(predictedWordFromEngine);
            }
            else
            {
                _currentWordIndex = 0;
                predictedWordFromEngine = _currentWordsList[_currentWordIndex];
                WordToDisplay = GetCaseSensitiveWord(predictedWordFromEngine);
            }
        }

        /// <summary>
        /// Outside player mode, or with no player service, the word is returned as given. Otherwise
        /// it is cased by the local shift state, not the service's.
        /// </summary>
        private string GetCaseSensitiveWord(string word)
        {
            string finalWord = word;

            if (!AppViewModel.App.IsPlayer || AppViewModel.App.PlayerService == null)
                return finalWord;

            finalWord = GetCaseSensitiveWord(word, predictionShiftState);

            return finalWord;
        }

        /// <summary>
        /// Null or whitespace words, and states not listed here, come back unchanged.
        /// </summary>
        private string GetCaseSensitiveWord(string word, PluginExecutionState currentShiftKeyState)
        {
            string finalWord = word;

            if (!string.IsNullOrWhiteSpace(word))
            {
                switch (currentShiftKeyState)
                {
                    case PluginExecutionState.Disabled:
                        // Returns the engine's word rather than the argument, so moving back to
                        // Disabled restores the engine's casing.
                        finalWord = predictedWordFromEngine;
                        break;

                    case PluginExecutionState.OneTime:
                        // Lowercases and then capitalises the first letter: "hELLO" becomes
                        // "Hello".
                        string wordLowered = word.ToLower();
                        finalWord = $"{char.ToUpper(wordLowered[0])}{wordLowered.Substring(1)}";
                        break;

                    case PluginExecutionState.Blocked:
                        finalWord = word.ToUpper();
                        break;
                }
            }

            return finalWord;
        }

        /// <summary>
        /// A move from OneTime to Disabled is ignored, so the local one-time shift lasts until
        /// PushText or SetCurrentWordFromIndex uses it.
        /// </summary>
        private void PlayerService_CurrentShiftKeyStateChanged(object sender, PropertyValueChangedEventArgs<PluginExecutionState> e)
        {
            if (e.OldValue == PluginExecutionState.OneTime && e.NewValue == PluginExecutionState.Disabled)
                return;

            predictionShiftState = e.NewValue;

            // Recases the word on display. If the text changes, the setter also starts a new image
            // search.
            WordToDisplay = GetCaseSensitiveWord(WordToDisplay, e.NewValue);
        }

        /// <summary>
        /// Stops the messages and the shift event handler, clears the word list and removes this
        /// cell from the engine's player list if it is there.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeMessaging();            
            PushTextCommand = null;
            if (AppViewModel.App.PlayerService != null)
                AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
            _currentWordsList.Clear();
            _currentWordIndex = 0;
            if (_predictionEngine.PredictionCellsVMInPlayer != null && _predictionEngine.PredictionCellsVMInPlayer.Count > 0)
            {
                if (_predictionEngine.PredictionCellsVMInPlayer.Contains(this))
                    _predictionEngine.PredictionCellsVMInPlayer.Remove(this);
            }
        }

        #endregion
    }
}
