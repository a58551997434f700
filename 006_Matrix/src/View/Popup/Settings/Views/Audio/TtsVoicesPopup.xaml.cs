/*
 * Lets the user pick a text-to-speech voice by swapping the popup's inner content between a list
 * of on-device voices for one brand and a set of VoiceForPurpose account screens. The constructor
 * creates the commands, binds the popup to itself and reads the status of two trial voice IDs from
 * a resolved service. It then preselects a brand from the voice it was given.
 * VoiceBrandsPicker_SelectedIndexChanged reacts to a brand choice by loading local voices or by
 * showing the VoiceForPurpose screen that matches the stored account info. Each sub-view is
 * created on first use and reused after that, and each exit path ends in Dismiss with a command
 * parameter, the current VoiceForPurpose info or a confirmed trial voice.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.View.Popup.Settings.Views.Audio.Components;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autofac;
using Matrix.Shared.Utility.VoiceForPurpose;

namespace Matrix.View.Popup.Settings.Views.Audio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TtsVoicesPopup : Matrix.View.Controls.MatrixPopup
    {
        /// <summary>
        /// Commands are exposed as plain properties so that XAML bindings against this popup can
        /// reach them through the BindingContext set in the constructor.
        /// </summary>
        public Command DisplayVoiceForPurposeStartingViewCommand { get; set; }

        public Command DisplayVoiceForPurposeLoginViewCommand { get; set; }

        public Command DisplayVoiceForPurposeTermsOfUseViewCommand { get; set; }

        public Command CancelCommand { get; set; }

        public Command LocalVoicesDoneCommand { get; set; }

        public Command VoiceForPurposeLoginCommand { get; set; }

        public Command ConfirmTrialVoiceCommand { get; set; }

        // Determines if the "Pino trial voice" button should be enabled
        public bool IsPinoTrialAvailable { get => !IsPinoTrialEnded; }

        // Determines whether the trial voice "Pino" is expired.
        public bool IsPinoTrialEnded { get; private set; }

        // The days left of the trial voice "Pino"
        public int PinoTrialDaysLeft { get; private set; }

        // Determines if the "Desiree trial voice" button should be enabled
        public bool IsDesireeTrialAvailable { get => !IsDesireeTrialEnded; }

        // Determines whether the trial voice "Desiree" is expired.
        public bool IsDesireeTrialEnded { get; private set; }

        // The days left of the trial voice "Desiree"
        public int DesireeTrialDaysLeft { get; private set; }

       
        //Local Voices
        ObservableCollection<TTSVoiceInfo> localVoices;
        /// <summary>
        /// Replaced as a whole by SetVoices rather than edited in place, so a change notification
        /// is raised only when a different collection instance is assigned; assigning the same
        /// instance does nothing.
        /// </summary>
        public ObservableCollection<TTSVoiceInfo> LocalVoices
        {
            get { return localVoices; }
            set
            {
                if (value == localVoices)
                    return;

                localVoices = value;
                OnPropertyChanged(nameof(LocalVoices));
            }
        }
        

        TTSVoiceInfo selectedLocalVoice;
        /// <summary>
        /// Preselected in the constructor when the caller passes a local voice; it raises
        /// PropertyChanged only when a different value is assigned.
        /// </summary>
        public TTSVoiceInfo SelectedLocalVoice
        {
            get { return selectedLocalVoice; }
            set
            {
                if (value == selectedLocalVoice)
                    return;

                selectedLocalVoice = value;
                OnPropertyChanged(nameof(SelectedLocalVoice));
            }
        }
        //Local Voices

        //VoiceForPurpose Voices
        VoiceForPurposeVoiceInfo currentVoiceForPurposeVoiceInfo = new VoiceForPurposeVoiceInfo();

        /// <summary>
        /// Starts as a new empty instance, so brand switching and VoiceForPurposeLogin have an
        /// object to work with even when the popup was opened for a local voice. Its
        /// VoiceAccountType decides which VoiceForPurpose screen is shown.
        /// </summary>
        public VoiceForPurposeVoiceInfo CurrentVoiceForPurposeVoiceInfo
        {
            get { return currentVoiceForPurposeVoiceInfo; }
            set
            {
                if (value == currentVoiceForPurposeVoiceInfo)
                    return;

                currentVoiceForPurposeVoiceInfo = value;
                OnPropertyChanged(nameof(CurrentVoiceForPurposeVoiceInfo));
            }
        }


        //VoiceForPurpose Voices

        public ITextToSpeech CurrentTts
        {
            // Filled from DependencyService in the constructor before any brand is loaded;
            // LoadLocalVoicesByTtsLibrary reads its per-brand voice lists.
            get;
            set;
        }

        /// <summary>
        /// Sub-views are cached after their first creation, so moving between brands or screens
        /// reuses the same instance instead of building a new one.
        /// </summary>
        LocalVoicesCollectionView currentLocalVoicesCollectionView { get; set;  }

        VoiceForPurposeStartingView currentVoiceForPurposeStartingView { get; set; }

        VoiceForPurposeLoginView currentVoiceForPurposeLoginView { get; set; }

        VoiceForPurposeSelectedTrialVoiceView currentVoiceForPurposeSelectedTrialVoiceView { get; set; }

        VoiceForPurposeTermsOfUseView currentVoiceForPurposeTermsOfUseView { get; set; }

        /// <summary>
        /// ttsData is the voice currently in use. A TTSVoiceInfo selects its brand, a
        /// VoiceForPurposeVoiceInfo selects VoiceForPurpose and shows its matching screen, and any
        /// other value, including null, leaves the picker and the content as the XAML defines them.
        /// </summary>
        public TtsVoicesPopup(object ttsData)
        {
            // Register commands
            this.DisplayVoiceForPurposeStartingViewCommand = new Command(DisplayVoiceForPurposeStartingView);
            this.DisplayVoiceForPurposeLoginViewCommand = new Command(DisplayVoiceForPurposeLoginView);
            this.DisplayVoiceForPurposeTermsOfUseViewCommand = new Command(DisplayVoiceForPurposeTermsOfUseView);
            this.CancelCommand = new Command(delegate (object parameter) { this.Cancel(parameter); });
            this.LocalVoicesDoneCommand = new Command(delegate (object parameter) { this.LocalVoicesDone(parameter); });
            this.VoiceForPurposeLoginCommand = new Command(this.VoiceForPurposeLogin);
            this.ConfirmTrialVoiceCommand = new Command(delegate (object parameter) { this.ConfirmTrialVoice(parameter); });

            // The commands are created before InitializeComponent and the BindingContext is set
            // after it, so when bindings resolve against this popup every command property already
            // holds its instance.
            InitializeComponent();

            this.BindingContext = this;

            // Load TrialVoice "Pino" diagnostic
            var VoiceForPurposeService = App.Container.Resolve<VoiceForPurposeService>();

            //Update Voice Expired
            VoiceForPurposeService.GoogleCachedTime = DateTime.MinValue;

            // The days-left and expired values for each trial ID are read once, when the popup is
            // built, and these properties raise no change notification afterwards.
            this.PinoTrialDaysLeft = VoiceForPurposeService.AvaiableDaysLeftForVoiceWithID("TrialPino1");
            this.IsPinoTrialEnded = VoiceForPurposeService.IsTrialExpired("TrialPino1");

            // Load TrialVoice "Desiree" diagnostic
            this.DesireeTrialDaysLeft = VoiceForPurposeService.AvaiableDaysLeftForVoiceWithID("TrialDesiree1");
            this.IsDesireeTrialEnded = VoiceForPurposeService.IsTrialExpired("TrialDesiree1");

            CurrentTts = DependencyService.Get<ITextToSpeech>();

            // For a local voice, the brand comes from the voice itself, and the picker change
            // handler is the place that loads that brand's voice list.
            if (ttsData is TTSVoiceInfo localTts)
            {
                this.SelectedLocalVoice = localTts;
                this.VoiceBrandsPicker.SelectedItem = localTts.Brand;
            }
            else if (ttsData is VoiceForPurposeVoiceInfo voiceForPurposeTts)
            {
                //default is VoiceForPurpose
                this.VoiceBrandsPicker.SelectedItem = TTSBrandsEnum.VoiceForPurpose;

                // Stored before any screen is shown, so that switching away from VoiceForPurpose
                // and back, and VoiceForPurposeLogin, both work with this same voice info.
                this.CurrentVoiceForPurposeVoiceInfo = voiceForPurposeTts;

                // The screen depends on the account type; for example, a Trial voice opens the
                // selected-trial view instead of the starting view.
                DisplayVoiceForPurposeViewByVoiceInfo(voiceForPurposeTts);                
            }                        
        }

        /// <summary>
        /// Returns early for anything that is not a Picker holding a TTSBrandsEnum, such as a
        /// cleared selection that is null. Every brand other than VoiceForPurpose rebuilds
        /// LocalVoices from CurrentTts and shows the shared list view.
        /// </summary>
        void VoiceBrandsPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = sender as Picker;

            TTSBrandsEnum brand = TTSBrandsEnum.System;
            if (picker is null || !(picker.SelectedItem is TTSBrandsEnum))
                return;

            brand = (TTSBrandsEnum)picker.SelectedItem;

            if (brand != TTSBrandsEnum.VoiceForPurpose)
            {
                LoadLocalVoicesByTtsLibrary(brand);
                DisplayLocalVoicesCollectionView();
            }
            else if (brand == TTSBrandsEnum.VoiceForPurpose)
            {
                DisplayVoiceForPurposeViewByVoiceInfo(this.CurrentVoiceForPurposeVoiceInfo);
            }           
        }

        /// <summary>
        /// Cancel and LocalVoicesDone differ only in which command calls them; each one hands its
        /// command parameter straight to Dismiss as the result.
        /// </summary>
        void Cancel(object parameter)
        {
            this.Dismiss(parameter);
        }

        void LocalVoicesDone(object parameter)
        {
            this.Dismiss(parameter);
        }


        /// <summary>
        /// Ignores its parameter and dismisses with the VoiceForPurpose info held by this popup.
        /// </summary>
        void VoiceForPurposeLogin(object parameter)
        {
            this.Dismiss(this.CurrentVoiceForPurposeVoiceInfo);
        }

        /// <summary>
        /// Declared async void because it runs as a command handler. A parameter that is not a
        /// VoiceForPurposeVoiceInfo makes it return silently, and the popup stays open if the user
        /// declines the alert.
        /// </summary>
        async void ConfirmTrialVoice(object parameter)
        {
            VoiceForPurposeVoiceInfo trialVoice = parameter as VoiceForPurposeVoiceInfo;

            if (trialVoice is null)
            {
                return;
            }

            // Each alert string is looked up through the app-wide TranslateConverter resource, and
            // only the text key is passed to it.
            TranslateConverter translator = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            string title = translator.Convert("VoiceForPurpose", null, null, null).ToString();
            string message = translator.Convert("ConfirmVoiceForPurposeTrialActivation", null, null, null).ToString();
            string accept = translator.Convert("Activate", null, null, null).ToString();
            string cancel = translator.Convert("Cancel", null, null, null).ToString();
            // DisplayAlert returns true only for the accept button, so only the Activate choice
            // reaches Dismiss.
            var confirm = await MainPage.DisplayAlert(title, message, accept, cancel);

            if (confirm == false)
            {
                return;
            }

            this.Dismiss(trialVoice);
        }

        /// <summary>
        /// Maps each local brand to its voice list on CurrentTts. VoiceForPurpose and unlisted
        /// values leave LocalVoices untouched, so the list keeps whatever voices were loaded
        /// before.
        /// </summary>
        void LoadLocalVoicesByTtsLibrary(TTSBrandsEnum ttsBrand)
        {
            switch (ttsBrand)
            {
                case TTSBrandsEnum.System:
                    {
                        this.SetVoices(CurrentTts.SystemVoices);
                        break;
                    }
                case TTSBrandsEnum.Acapela:
                    {
                        this.SetVoices(CurrentTts.AcapelaVoices);
                        break;
                    }
                case TTSBrandsEnum.CereProc:
                    {
                        this.SetVoices(CurrentTts.CereprocVoices);
                        break;
                    }
                case TTSBrandsEnum.Piper:
                    {
                        this.SetVoices(CurrentTts.PiperVoices);
                        break;
                    }
                case TTSBrandsEnum.VoiceForPurpose:
                    {
                        break;
                    }
                default:
                    break;
            }
        }

        void SetVoices(IEnumerable<TTSVoiceInfo> voices)
        {
            // Copies the sequence into a new collection, which is always a different reference
            // from the old one, so the setter raises PropertyChanged even when the voices are the
            // same.
            this.LocalVoices = new ObservableCollection<TTSVoiceInfo>(voices);
        }

        /// <summary>
        /// Assigns the content only when the view differs, so showing the view that is already
        /// displayed does not assign it again.
        /// </summary>
        private void DisplayContent(Xamarin.Forms.View view)
        {
            if (DynamicContentView.Content != view)
            {
                DynamicContentView.Content = view;
            }            
        }

        /// <summary>
        /// Creates the list view on first use and shows the cached instance after that; the
        /// displayed voices come from LocalVoices.
        /// </summary>
        private void DisplayLocalVoicesCollectionView()
        {
            if (currentLocalVoicesCollectionView is null)
            {
                currentLocalVoicesCollectionView = new LocalVoicesCollectionView();
            }

            this.DisplayContent(currentLocalVoicesCollectionView);
        }

        private void DisplayVoiceForPurposeStartingView()
        {
            if (currentVoiceForPurposeStartingView is null)
            {
                currentVoiceForPurposeStartingView = new VoiceForPurposeStartingView();
            }
                        
            this.DisplayContent(currentVoiceForPurposeStartingView);
        }

        private void DisplayVoiceForPurposeLoginView()
        {
            if (currentVoiceForPurposeLoginView is null)
            {
                currentVoiceForPurposeLoginView = new VoiceForPurposeLoginView();
            }

            this.DisplayContent(currentVoiceForPurposeLoginView);
        }

        private void DisplayVoiceForPurposeSelectedTrialVoiceView()
        {
            if (currentVoiceForPurposeSelectedTrialVoiceView is null)
            {
                currentVoiceForPurposeSelectedTrialVoiceView = new VoiceForPurposeSelectedTrialVoiceView();
            }

            this.DisplayContent(currentVoiceForPurposeSelectedTrialVoiceView);
        }

        private void DisplayVoiceForPurposeTermsOfUseView()
        {
            if (currentVoiceForPurposeTermsOfUseView is null)
            {
                currentVoiceForPurposeTermsOfUseView = new VoiceForPurposeTermsOfUseView();
            }

            this.DisplayContent(currentVoiceForPurposeTermsOfUseView);
        }

        /// <summary>
        /// A null info returns early and keeps the current content. None leads to the starting
        /// view, Trial to the selected-trial view, and Personal and Donated share the login view.
        /// Any other account type leaves the content unchanged.
        /// </summary>
        private void DisplayVoiceForPurposeViewByVoiceInfo(VoiceForPurposeVoiceInfo voiceForPurposeVoiceInfo)
        {
            if (voiceForPurposeVoiceInfo is null)
            {
                return;
            }

            switch (voiceForPurposeVoiceInfo.VoiceAccountType)
            {
                case VoiceForPurposeVoiceAccountTypes.None :
                    {
                        this.DisplayVoiceForPurposeStartingView();
                        break;
                    }
                case VoiceForPurposeVoiceAccountTypes.Trial :
                    {
                        this.DisplayVoiceForPurposeSelectedTrialVoiceView();
                        break;
                    }
                case VoiceForPurposeVoiceAccountTypes.Personal :
                case VoiceForPurposeVoiceAccountTypes.Donated :
                    {
                        this.DisplayVoiceForPurposeLoginView();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }
}
