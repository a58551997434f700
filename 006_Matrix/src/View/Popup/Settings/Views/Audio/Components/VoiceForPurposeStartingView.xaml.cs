/*
 * Handles taps in the starting view for VoiceForPurpose voices: it opens a web page, plays or
 * stops sample recordings through the shared app sound player, and activates one of two trial
 * voices. Activation works only when the view's BindingContext is a TtsVoicesPopup. It then builds
 * a fixed trial voice description and passes it to that popup's ConfirmTrialVoiceCommand;
 * otherwise the tap does nothing.
 */
using Matrix.Shared.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceForPurposeStartingView : ContentView
    {
        #region Constructors

        public VoiceForPurposeStartingView()
        {
            InitializeComponent();
        }

        #endregion



        #region Other events

        private void GetVoiceForPurposeVoice_Tapped(object sender, EventArgs e)
        {
            // Hands the page to the device's browser through the Xamarin.Forms Device helper and
            // returns at once.
            Device.OpenUri(new Uri("https://www.feelmyvoice.it/negozio/no-iva-agevolata/sintesi-vocale-voice-for-purpose/"));
        }

        private void StopSampleVoice_Tapped(object sender, EventArgs e)
        {
            // Stops whatever the shared player is playing, such as a sample started by the
            // handlers below.
            AppViewModel.App.SoundPlayer.StopSound();
        }

        private void PlayPinoSampleVoice_Tapped(object sender, EventArgs e)
        {
            // The sample is chosen by a sound key that the player must be able to resolve.
            AppViewModel.App.SoundPlayer.PlaySound("vfp-donors-pino");
        }

        private void PlayDesireeSampleVoice_Tapped(object sender, EventArgs e)
        {
            AppViewModel.App.SoundPlayer.PlaySound("vfp-donors-desiree-v2");
        }

        private void ActivatePinoTrialVoiceButton_Tapped(object sender, EventArgs e)
        {
            // Without a TtsVoicesPopup context there is no command to run, so the tap is ignored
            // silently.
            if (BindingContext is not TtsVoicesPopup popup)
                return;

            // The Id distinguishes this voice from the other trial voice, and the Trial account
            // type marks it as a trial.
            var trialVoiceInfo = new Shared.Utility.VoiceForPurpose.VoiceForPurposeVoiceInfo()
            {
                Id = "TrialPino1",
                Name = "Pino",
                ImageSource = "Images\\MaleBigN.png",
                Age = "Adult",
                Language = Shared.Enums.Language.Italiano,
                VoiceAccountType = Shared.Utility.VoiceForPurpose.VoiceForPurposeVoiceAccountTypes.Trial,
            };

            // Execute is called directly, without first checking CanExecute.
            popup.ConfirmTrialVoiceCommand.Execute(trialVoiceInfo);
        }

        private void ActivateDesireeTrialVoiceButton_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is not TtsVoicesPopup popup)
                return;

            // Differs from the other trial handler only in Id, Name and ImageSource.
            var trialVoiceInfo = new Shared.Utility.VoiceForPurpose.VoiceForPurposeVoiceInfo()
            {
                Id = "TrialDesiree1",
                Name = "Desiree",
                ImageSource = "Images\\FemaleBigN.png",
                Age = "Adult",
                Language = Shared.Enums.Language.Italiano,
                VoiceAccountType = Shared.Utility.VoiceForPurpose.VoiceForPurposeVoiceAccountTypes.Trial,
            };

            popup.ConfirmTrialVoiceCommand.Execute(trialVoiceInfo);
        }

        #endregion
    }
}
