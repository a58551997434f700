using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System.Collections.Generic;

namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Speech front end for system, Acapela, Cereproc and Piper voices.
    /// </summary>
    public interface ITextToSpeech
    {
        /// <summary>
        /// Used when a request names no voice; if this voice is lost, another installed one
        /// replaces it.
        /// </summary>
        TTSVoiceInfo DefaultVoice { get; set; }
        List<TTSVoiceInfo> SystemVoices { get; set; }
        List<TTSVoiceInfo> AcapelaVoices { get; set; }
        List<TTSVoiceInfo> CereprocVoices { get; set; }
        List<TTSVoiceInfo> PiperVoices { get; set; }

        /// <summary>
        /// Notification for Flashing the word being read.
        /// </summary>
        event WordChangedHandler CurrentReadWordChanged;

        /// <summary>
        /// Notification for Flashing the sentence being read.
        /// </summary>
        event PhraseChangedHandler CurrentPhraseEndReached;

        /// <summary>
        /// Private functions of TTS optimized for making this a single function that takes care of the rest.
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task SetVoices();

        /// <summary>
        /// Public function to interact with the UI of the player without worrying about what underlying TTS to use.
        /// </summary>
        /// <param name="text">Text to be spoken aloud.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task Speak(string text);

        /// <summary>
        /// Used to load a complete set of voices from a brand into the lists, as a background task
        /// </summary>
        /// <param name="brand">Model of the voice to be loaded into the spesific list (Acapela, Cereproc, Onnx)</param>
        /// <returns></returns>
        System.Threading.Tasks.Task LoadBrand(TTSBrandsEnum brand);

        /// <summary>
        /// Specific function to try to load a voice from a brand into the CurrentAcapelaVoice or CurrentCereprocVoice by model
        /// </summary>
        /// <param name="model">Model of the voice to be loaded </param>
        /// <param name="userSettings">Contains the CPU priority and the quality preference</param>
        /// <returns></returns>
        System.Threading.Tasks.Task LoadSingleModel(TTSVoiceInfo model, UserSettings userSettings);

        /// <summary>
        /// This method gets the speech to speak as a text, and will find the correct brand and solution through (LoadBrand)
        /// If Default voice has nothing or the voice has lost, It will call SelectDefaultVoice to solve this with the existing voice
        /// </summary>
        /// <param name="text">Speech to Speak</param>
        /// <returns></returns>
        System.Threading.Tasks.Task RequestSystemTTSPlayAsync(string text);

        /// <summary>
        /// Used by all callers a simple call referring to the current TTS interface to stop speaking.
        /// </summary>
        void StopSpeech();

        /// <summary>
        /// Called from Controller
        /// Also called by LoadVoices to parse the descriptor files into lists.
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        List<TTSVoiceInfo> LoadJsonVoices(string jsonPath);
    }
}
