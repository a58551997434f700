/*
 * Backs the editor for a speak configuration and the matching content view model. SpeakViewModel
 * keeps most settings on CurrentValue, a SpeakConfiguration, and uses its own fields only to
 * detect changes. Init must run before the other members: it creates a configuration if none
 * exists, takes fallback text from the current content, resolves the text-to-speech service and
 * fills the voice list for the selected brand. Changing the brand clears and refills that list.
 * The command built in Init copies the user's voice settings into the configuration before sending
 * it.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Matrix.Shared.Utility;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins;
using System.Linq.Expressions;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Models;
using Matrix.Shared.Interfaces;
using Autofac;
using Command = Matrix.Shared.ViewModels.Command;

namespace Matrix.Shared.Plugins.Speak
{
    public class SpeakViewModel : VMPluginConfiguration<SpeakConfiguration>
    {
        private ObservableCollection<TTSVoiceInfo> _voicesList;
        private TTSVoiceInfo _currentTtsVoice;
        private string _currentTtsBrand;
        private int _voiceSpeed;
        private int _voiceBoost;
        private string _currentTextToSpeech;

        private TTSVoiceInfo DefaultVoice { get; set; }



        public ICommand SetReadSpecificTextConfCommand { get; protected set; }
        public ITextToSpeech CurrentTTS { get; set; }

        public ObservableCollection<TTSVoiceInfo> VoicesList
        {
            get => _voicesList;
            set => _voicesList = value;
        }
        public TTSVoiceInfo CurrentTtsVoice
        {
            // The getter does not read _currentTtsVoice. It looks up the configuration's saved
            // voice by VoiceName in VoicesList, which gives null if that name is not listed, and
            // falls back to DefaultVoice only when no voice is saved.
            get
            {
                TTSVoiceInfo fltd = null;

                if (CurrentValue?.SelectedCurrentUserTtsVoice != null)
                {
                    fltd = VoicesList.FirstOrDefault(l => l.VoiceName == CurrentValue?.SelectedCurrentUserTtsVoice.VoiceName);

                }
                else
                {
                    fltd = DefaultVoice;
                }

                return fltd;

            }
            set
            {
                // The setter compares with the backing field, not with what the getter returns,
                // and writes the new voice into the configuration, so CurrentValue must be set.
                var oldValue = _currentTtsVoice;
                if (oldValue != value)
                {
                    CurrentValue.SelectedCurrentUserTtsVoice = value;
                    _currentTtsVoice = value;
                    OnPropertyChanged(oldValue, nameof(CurrentTtsVoice));
                }
            }
        }

        public bool SlidersEnabled { get; set; }

        public string CurrentTtsBrand
        {
            get => CurrentValue?.SelectedTTSBrand;
            set
            {
                var oldValue = _currentTtsBrand;
                if (oldValue != value)
                {
                    CurrentValue.SelectedTTSBrand = value;
                    _currentTtsBrand = value;

                    // The list is cleared before reloading because the named brands only append
                    // missing voices; VoicesList must already exist, which Init ensures.
                    this._voicesList.Clear();

                    LoadVoicesList(value);
                    OnPropertyChanged(oldValue, nameof(CurrentTtsBrand));
                }

            }
        }

        public int VoiceSpeed
        {
            // Reads and writes go straight to CurrentValue, so Init must have created it first;
            // the same holds for VoiceBoost.
            get => CurrentValue.VoiceSpeed;
            set
            {
                var oldValue = CurrentValue.VoiceSpeed;
                if (oldValue != value)
                {
                    CurrentValue.VoiceSpeed = value;
                    _voiceSpeed = value;
                    OnPropertyChanged(oldValue, nameof(VoiceSpeed));
                }
            }
        }

        public int VoiceBoost
        {
            get => CurrentValue.VoiceBoost;
            set
            {
                var oldValue = CurrentValue.VoiceBoost;
                if (oldValue != value)
                {
                    CurrentValue.VoiceBoost = value;
                    _voiceBoost = value;
                    OnPropertyChanged(oldValue, nameof(VoiceBoost));
                }
            }
        }

        public string CurrentContentText { get; private set; }

        public SpeakViewModel(INavigationService navigationService, Matrix.Shared.Interfaces.Services.Core.IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }

        public string CurrentTextToSpeech
        {
            get
            {
                // Null and empty both fall back to the current content's text, e.g. an empty
                // DefaultTextToSpeech with cell text "Hello" yields "Hello".
                if (CurrentValue.DefaultTextToSpeech == "" || CurrentValue.DefaultTextToSpeech == string.Empty || CurrentValue.DefaultTextToSpeech == null)
                    return CurrentContentText;
                else return CurrentValue.DefaultTextToSpeech;

            }
            set
            {
                // The change test uses the backing field, while the value is also written to the
                // configuration, which is what the getter reads.
                var oldValue = _currentTextToSpeech;
                if (oldValue != value)
                {
                    this._currentTextToSpeech = value;
                    CurrentValue.DefaultTextToSpeech = value;
                    OnPropertyChanged(oldValue, nameof(CurrentTextToSpeech));
                }
            }
        }

        public override void Init()
        {

            if (CurrentValue == null)
            {
                CurrentValue = new SpeakConfiguration();
            }

            // Any step of this chain may be null. When it yields raw content, that content is
            // parsed as TextImageConf JSON and its text becomes the fallback for
            // CurrentTextToSpeech.
            var CurrentContentRawValue = Matrix.Shared.ViewModels.AppViewModel.App?.StructureViewModel?.VMGrids?.VMCellContainers?.VMCells?.VMContents?.Current?.Value;

            if (CurrentContentRawValue != null)
            {
                var CurrentTextImageConf = JsonConvert.DeserializeObject<TextImageConf>(CurrentContentRawValue);
                CurrentContentText = CurrentTextImageConf?.ContentText;
            }

            this.CurrentTTS = DependencyService.Get<ITextToSpeech>();
            // This service default is used while the list loads and is then replaced by the list's
            // first voice.
            this.DefaultVoice = CurrentTTS.DefaultVoice;

            if (VoicesList == null)
            {
                VoicesList = new ObservableCollection<TTSVoiceInfo>();
            }

            LoadVoicesList(CurrentTtsBrand);
            // For example, with system voices A and B and no brand, the list becomes A, B and
            // DefaultVoice becomes A.
            this.DefaultVoice = this.VoicesList.FirstOrDefault();

            // A non-string argument becomes null here, and SetReadSpecificText then uses
            // CurrentTextToSpeech instead.
            SetReadSpecificTextConfCommand = new Command((textToPush) =>
            {
                SetReadSpecificText(textToPush as string);
            });
            base.Init();
        }

        void LoadVoicesList(string brand)
        {
            switch (brand)
            {
                // System and Acapela add only voices that Contains does not find in the list. If
                // the service offers none, the default voice is added and selected, which writes
                // it into the configuration.
                case "System":

                    if (CurrentTTS.SystemVoices.Any())
                    {
                        CurrentTTS.SystemVoices.ForEach(voice =>
                        {
                            if (!VoicesList.Contains(voice))
                                this.VoicesList.Add(voice);
                        });
                    }
                    else
                    {
                        VoicesList.Add(this.DefaultVoice);
                        this.CurrentTtsVoice = this.DefaultVoice;
                    }
                    break;
                case "Acapela":
                    if (CurrentTTS.AcapelaVoices.Any())
                    {
                        CurrentTTS.AcapelaVoices.ForEach(voice =>
                        {
                            if (!VoicesList.Contains(voice))
                                VoicesList.Add(voice);
                        });
                    }
                    else
                    {
                        VoicesList.Add(this.DefaultVoice);
                        this.CurrentTtsVoice = this.DefaultVoice;
                    }
                    break;
                // Any other brand, including null, clears the list and adds every system voice
                // without a duplicate check, and it selects no voice.
                default:
                    this.VoicesList.Clear();
                    if (CurrentTTS.SystemVoices.Any())
                    {
                        CurrentTTS.SystemVoices.ForEach(vl =>
                        {
                            this.VoicesList.Add(vl);
                        });

                    }
                    else
                    {
                        VoicesList.Add(this.DefaultVoice);
                    }

                    break;
            }
        }

        void UpdateAdvancedSettings(object obj)
        {
            if (CurrentValue != null)
            {
                // Stores the voice the getter resolves, so a saved name that is missing from the
                // list becomes null here.
                CurrentValue.SelectedCurrentUserTtsVoice = this.CurrentTtsVoice;
            }


        }

        void SetTargetTextContentId(object obj)
        {

        }

        void SetReadSpecificText(object parameter)
        {
            string speakText = "";
            if (parameter is string text)
                speakText = text;
            else
                speakText = CurrentTextToSpeech;

            // Blank or whitespace-only text, e.g. "  ", ends the call before anything changes.
            if (string.IsNullOrWhiteSpace(speakText)) return;

            UserSettings userAcc = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

            // Only when the user has a voice chosen are brand, voice, speed, boost and text copied
            // from the user settings into the configuration and sent; otherwise the text is
            // dropped.
            if (userAcc?.CurrentUserTtsVoice != null)
            {
                CurrentValue.SelectedTTSBrand = userAcc.SelectedTtsBrand;
                CurrentValue.SelectedCurrentUserTtsVoice = userAcc.CurrentUserTtsVoice;
                CurrentValue.VoiceSpeed = userAcc.VoiceSpeed;
                CurrentValue.VoiceBoost = userAcc.VoiceBoost;
                CurrentValue.DefaultTextToSpeech = speakText;
                this.SendConfiguration();
            }



        }



    }

    public class SpeakPluginContentViewModel : VMPluginContent<SpeakConfiguration>
    {
        public SpeakPluginContentViewModel()
        {

        }
        public SpeakPluginContentViewModel(Expression<Func<Content, bool>> query = null,
               Includes<Content> Includes = null, bool NoSetCurrent = false)
        : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Builds a new content view model from the query, includes and NoSetCurrent flag of
        /// another one.
        /// </summary>
        public SpeakPluginContentViewModel(ViewModelBase<Content> ViewModel)
        : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        { }

    }




}
