/*
 * Speaks text through one of several engines chosen by the user's SelectedTtsBrand setting: the
 * Windows synthesizer, Acapela, CereProc, a VoiceForPurpose service or Piper, and reports word
 * positions and phrase ends through two events. Construction starts a folder task that creates the
 * Voices subfolders in local app data and then fills the four voice lists from embedded JSON and
 * disk checks. LoadBrand and LoadSingleModel await that task before touching any folder. The
 * expected order is LoadBrand for engine-wide setup, then LoadSingleModel to download and load one
 * voice, then Speak and StopSpeech. CereProc audio arrives through a native callback that writes
 * 16-bit samples into an in-memory stream, which a MediaStreamSource feeds to a MediaPlayer; Piper
 * audio goes through an NAudio wave provider and output device.
 */
using Matrix;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Services.Utility;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.VoiceForPurpose;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Matrix.UWP;
using AcapelaTTSComponent;
using Autofac;
using Newtonsoft.Json;
using PiperSharp;
using PiperSharp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;
using Windows.Storage;
using Windows.Storage.Streams;
using MediaSource = Windows.Media.Core.MediaSource;

using NAudio.Wave;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

[assembly: Dependency(typeof(Speak_UWP))]
namespace Matrix.UWP
{
    public partial class Speak_UWP : ITextToSpeech
    {
        /// <summary>
        /// Root "Voices" folder in local app data. It and the four brand folders below stay null
        /// until the folder task started by the constructor has run.
        /// </summary>
        private StorageFolder _voicesFolderPath = null;
        private StorageFolder _defaultVoicesFolder = null;
        private StorageFolder _acapelaVoicesFolder = null;
        private StorageFolder _piperVoicesFolder = null;
        private StorageFolder _cereProcVoicesFolder = null;
        /// <summary>
        /// Created once by AcapelaInit; it enumerates voices in the Acapela folder and later
        /// creates the Acapela engine in LoadSingleModel.
        /// </summary>
        private TTSEnumerator _acapelaTtsEnumerator = null;
        /// <summary>
        /// Acapela engine built from the enumerator in LoadSingleModel; a new one is created on
        /// each Acapela load.
        /// </summary>
        private TTS _acapelaTtsEngine = null;
        private string _currentEngine = null;
        private AcapelaUwpLicense AcapelaLicense { get; set; }

        /// <summary>
        /// Set to the first Windows voice by SetSystemVoices, or null when the system reports no
        /// voices.
        /// </summary>
        public TTSVoiceInfo DefaultVoice { get; set; }
        public List<TTSVoiceInfo> SystemVoices { get; set; }
        /// <summary>
        /// Replaced by SetAcapelaVoices, and replaced again with a filtered, sorted list when
        /// Acapela enumeration finishes.
        /// </summary>
        public List<TTSVoiceInfo> AcapelaVoices { get; set; }
        public List<TTSVoiceInfo> CereprocVoices { get; set; }
        public List<TTSVoiceInfo> PiperVoices { get; set; }

        /// <summary>
        /// Raised with an offset and a length into the spoken text, from Acapela word positions and
        /// Windows speech cues.
        /// </summary>
        public event WordChangedHandler CurrentReadWordChanged;
        /// <summary>
        /// Raised when Acapela reports text end or when a MediaPlayer finishes the Windows or
        /// CereProc audio.
        /// </summary>
        public event PhraseChangedHandler CurrentPhraseEndReached;

        /// <summary>
        /// Holds a lower-cased copy of the last text passed to Speak.
        /// </summary>
        private string _CurrentSpeechText { get; set; }
        /// <summary>
        /// Recreated on every Windows speech request; StopSpeech and CancelSpeech cancel it only
        /// when it exists and is not already cancelled.
        /// </summary>
        public CancellationTokenSource Cts { get; private set; }

        // CereProc Pointer, CStrings:
        public static SWIGTYPE_p_CPRC_sc_player player;
        /// <summary>
        /// The four certificate and license paths are rebuilt from the voice ID each time a
        /// CereProc voice is loaded for the first time.
        /// </summary>
        private string license_file;
        private string root_certificate_file;
        private string certificate_file;
        private string certificate_key;
        private int channel;
        /// <summary>
        /// Maps each CereProc voice ID to the engine channel opened for it, so every voice is
        /// loaded and given a channel only once per instance.
        /// </summary>
        private Dictionary<string, int> cereProcVoiceIDChannelDict = new Dictionary<string, int>();
        /// <summary>
        /// Result of the native voice load; zero means the load failed and no channel is opened.
        /// </summary>
        private int voiceLoaded;
        private bool isCancelled;

        /// <summary>
        /// Native CereProc engine handle, created once by CereProcInit and needed by every CereProc
        /// call.
        /// </summary>
        private SWIGTYPE_p_CPRCEN_engine CereProcEngine { get; set; }
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced and is not
        /// collected while the engine can still call it.
        /// </summary>
        public cerevoice_eng.ChannelCallback Channelcallback { get; private set; }

        /// <summary>
        /// Replaced by each InitializeMediaStreamSource call and created on first use by
        /// RequestSystemTTSPlayAsync.
        /// </summary>
        private MediaPlayer mediaPlayer { get; set; }

        /// <summary>
        /// Task started by the constructor; awaiting it guarantees the folders and voice lists
        /// exist, and rethrows any failure from that setup.
        /// </summary>
        private Task createFolders;

        public Speak_UWP()
        {
            // The task is not awaited here because a constructor cannot await; the load methods
            // await it instead.
            createFolders = CreateFolders();
        }

        /// <summary>
        /// Opens or creates Voices and its System, Acapela, CereProc and Piper subfolders, then
        /// fills the voice lists, which need those folder paths.
        /// </summary>
        private async Task CreateFolders()
        {
            _voicesFolderPath = await ApplicationData.Current.LocalFolder.CreateFolderAsync("Voices", CreationCollisionOption.OpenIfExists);
            _defaultVoicesFolder = await _voicesFolderPath.CreateFolderAsync("System", CreationCollisionOption.OpenIfExists);
            _acapelaVoicesFolder = await _voicesFolderPath.CreateFolderAsync("Acapela", CreationCollisionOption.OpenIfExists);
            _cereProcVoicesFolder = await _voicesFolderPath.CreateFolderAsync("CereProc", CreationCollisionOption.OpenIfExists);
            _piperVoicesFolder = await _voicesFolderPath.CreateFolderAsync("Piper", CreationCollisionOption.OpenIfExists);

            await SetVoices();
        }

        /// <summary>
        /// Refreshes the four voice lists in a fixed order; the result of SetSystemVoices is
        /// ignored, so a failure there does not stop the other brands.
        /// </summary>
        public async Task SetVoices()
        {
            await SetSystemVoices();

            await SetAcapelaVoices();

            await SetCereprocVoices();

            await SetPiperVoices();

        }

        /// <summary>
        /// Reads an embedded JSON resource by its manifest name and deserializes it into voice
        /// entries. A missing resource, a JSON null or malformed JSON each yield an empty list
        /// rather than an exception.
        /// </summary>
        public List<TTSVoiceInfo> LoadJsonVoices(string jsonName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (var stream = assembly.GetManifestResourceStream(jsonName))
            {
                if (stream is null)
                {
                    // Handle the case where the embedded resource is not found
                    return new List<TTSVoiceInfo>();
                }

                using (var reader = new StreamReader(stream))
                {
                    var jsonText = reader.ReadToEnd();

                    try
                    {
                        // Deserialize the JSON into the voice list
                        return JsonConvert.DeserializeObject<List<TTSVoiceInfo>>(jsonText) ?? new();
                    }
                    catch (JsonException)
                    {
                        // Handle JSON parsing errors and return an empty list
                        return new List<TTSVoiceInfo>();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds SystemVoices from the installed Windows voices, reusing the existing list
        /// instance when there is one. Returns false instead of throwing when anything fails.
        /// </summary>
        private async Task<bool> SetSystemVoices()
        {
            try
            {
                if (SystemVoices == null)
                {
                    SystemVoices = new List<TTSVoiceInfo>();
                }
                else
                {
                    SystemVoices.Clear();
                }

                foreach (var voice in SpeechSynthesizer.AllVoices)
                {
                    SystemVoices!.Add(new TTSVoiceInfo()
                    {
                        Brand = TTSBrandsEnum.System,
                        VoiceLanguage = voice.Language,
                        VoiceName = voice.DisplayName,
                        VoiceGender = Enum.GetName(typeof(VoiceGender), voice.Gender),
                        Downloaded = true // System voices are always downloaded
                    });
                }

                // FirstOrDefault gives null when no voice is installed, so DefaultVoice may be
                // null.
                DefaultVoice = SystemVoices!.FirstOrDefault();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the Acapela catalogue and marks an entry downloaded when a folder named by its
        /// VoiceID exists under the Acapela folder.
        /// </summary>
        private async Task SetAcapelaVoices()
        {

            AcapelaVoices = new();
            AcapelaVoices = LoadJsonVoices("Matrix.UWP.Resources.Voices.AcapelaVoices.json");
            foreach (var voice in AcapelaVoices)
            {
                // Needs _acapelaVoicesFolder, which CreateFolders sets before calling SetVoices.
                bool isDownloaded = Directory.Exists(Path.Combine(_acapelaVoicesFolder.Path, voice.VoiceID));
                voice.Downloaded = isDownloaded;
            }

        }

        /// <summary>
        /// Loads the CereProc catalogue; an entry counts as downloaded only when
        /// VoiceID/VoiceID.json exists, the same marker LoadSingleModel checks, and the brand is
        /// forced to CereProc whatever the JSON says.
        /// </summary>
        private async Task SetCereprocVoices()
        {

            CereprocVoices = new();
            CereprocVoices = LoadJsonVoices("Matrix.UWP.Resources.Voices.CereprocVoices.json");
            foreach (var voice in CereprocVoices)
            {
                bool isDownloaded = File.Exists(Path.Combine(_cereProcVoicesFolder.Path, voice.VoiceID, $"{voice.VoiceID}.json"));
                voice.Downloaded = isDownloaded;
                voice.Brand = TTSBrandsEnum.CereProc;
            }

        }

        /// <summary>
        /// Points the Piper downloader at the Piper folder, then loads the catalogue and marks a
        /// voice downloaded when models/VoiceID exists there.
        /// </summary>
        private async Task SetPiperVoices()
        {
            PiperVoices = new();
            // Setting the default location here makes later Piper downloads, model loads and the
            // executable check in PiperInit use the app's Piper folder.
            PiperSharp.PiperDownloader.DefaultLocation = _piperVoicesFolder.Path;
            try
            {
                var _ = await PiperSharp.PiperDownloader.GetHuggingFaceModelList();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Without network access the list cannot be fetched. It is not used here, and the
                // failure must not fault the folder task that every voice load awaits.
            }
            PiperVoices = LoadJsonVoices("Matrix.UWP.Resources.Voices.PiperVoices.json");
            foreach (var voice in PiperVoices)
            {
                // Same path LoadSingleModel checks before loading a Piper model by key.
                bool isDownloaded = Directory.Exists(Path.Combine(_piperVoicesFolder.Path, "models", voice.VoiceID));
                voice.Downloaded = isDownloaded;
            }

        }

        /// <summary>
        /// Runs the one-time setup for a brand after the folder task completes; the Windows voice
        /// needs none, and unknown values do nothing.
        /// </summary>
        public async Task LoadBrand(Matrix.Shared.Enums.TTSBrandsEnum brand)
        {
            await createFolders;
            switch (brand)
            {
                case TTSBrandsEnum.System:
                    break;
                case TTSBrandsEnum.Acapela:
                    await AcapelaInit();
                    break;
                case TTSBrandsEnum.CereProc:
                    await CereProcInit();
                    break;
                case TTSBrandsEnum.Piper:
                    await PiperInit();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Creates the Acapela voice enumerator once, pointed at the Acapela folder, and subscribes
        /// to its events. A thrown error is shown to the user.
        /// </summary>
        private async Task AcapelaInit()
        {
            // Returning early keeps the event handlers from being attached a second time.
            if (_acapelaTtsEnumerator is not null)
                return;
            try
            {
                this.AcapelaLicense ??= new AcapelaUwpLicense();
                // The field is assigned only after the constructor succeeds, so if it throws, a
                // later call tries again.
                _acapelaTtsEnumerator = new TTSEnumerator(
                    this.AcapelaLicense.id,
                    this.AcapelaLicense.password,
                    this.AcapelaLicense.licenseString);

                if (_acapelaVoicesFolder != null)
                {
                    _acapelaTtsEnumerator.AddVoiceFolder(_acapelaVoicesFolder);
                }
                _acapelaTtsEnumerator.EnumerationDone += Ttsenum_EnumerationDone;
                _acapelaTtsEnumerator.VoiceEnumerated += Acapela_VoiceEnumerated;
            }
            catch (Exception ex)
            {
                await Matrix.MainPage.DisplayAlert("Error Acapela, voice loading problem", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Marks the catalogue entry whose VoiceName equals the enumerated voice as downloaded.
        /// Being async void, it shows its own errors because nothing can await it.
        /// </summary>
        private async void Acapela_VoiceEnumerated(object sender, int quality, string voice)
        {

            try
            {
                if (!string.IsNullOrEmpty(voice))
                {
                    if (this._acapelaTtsEnumerator is not null)
                    {
                        var lang = this._acapelaTtsEnumerator.GetLang(voice);
                        var gender = this._acapelaTtsEnumerator.GetGender(voice);
                        var age = this._acapelaTtsEnumerator.GetAge(voice);

                        // Matches by display name, not by VoiceID; voices missing from the
                        // catalogue are ignored.
                        var ttsVoiceInfo = AcapelaVoices.FirstOrDefault(e => e.VoiceName == voice);
                        if (ttsVoiceInfo != null)
                        {
                            // Set the "Downloaded" property to true for the matching voice
                            ttsVoiceInfo.Downloaded = true;
                        }
                    }
                }
            }
            catch (AccessViolationException exError)
            {
                await Matrix.MainPage.DisplayAlert("Error Acapela", exError.Message, "Ok");
            }
            catch (Exception ex)
            {
                await Matrix.MainPage.DisplayAlert("Error Acapela", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// After enumeration, drops null entries and sorts the voices by language. Both steps build
        /// new lists, so code still holding the old list reference keeps the old order.
        /// </summary>
        private void Ttsenum_EnumerationDone(object sender, int nbvoices)
        {
            this.AcapelaVoices = this.AcapelaVoices?.Where(v => v != null)?.ToList();
            this.AcapelaVoices = this.AcapelaVoices is not null ? this.AcapelaVoices.OrderBy(l => l.VoiceLanguage)?.ToList() : this.AcapelaVoices;

        }

        /// <summary>
        /// Creates the native CereProc engine once; a failure is swallowed and leaves
        /// CereProcEngine null.
        /// </summary>
        private async Task CereProcInit()
        {
            if (this.CereProcEngine is null)
            {
                try
                {
                    this.CereProcEngine = cerevoice_eng.CPRCEN_engine_new();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Installs the Piper executable when it is not yet in the default location, showing a
        /// waiting popup while it downloads and extracts.
        /// </summary>
        public async Task PiperInit()
        {
            var mainPageService = Matrix.App.Container.Resolve<INavigationService>();

            if (!File.Exists(PiperDownloader.DefaultPiperExecutableLocation))
            {
                try
                {
                    await mainPageService.ShowRGPopupAsync(new Matrix.View.Popup.WaitingPopups.LoadingPopup("Installando Piper...", "", ""));
                    // The download and extraction run on a worker thread so the UI stays
                    // responsive while the popup is shown.
                    await Task.Run(async () =>
                    {
                        PiperDownloader.ExtractPiper(await PiperDownloader.DownloadPiper("latest", "https://github.com/rhasspy/piper"), PiperDownloader.DefaultLocation);
                    });
                    await mainPageService.PopRGPopupAsync();

                }
                catch (Exception)
                {
                    // The popup is closed on failure too, before the connection message is shown.
                    await mainPageService.PopRGPopupAsync();
                    await Matrix.MainPage.DisplayAlert("Error", "Check internet connection", "ok");

                }

            }

        }




        /// <summary>
        /// Resolved from the container on every read, so it always reflects the settings current at
        /// that moment.
        /// </summary>
        private Matrix.Shared.ViewModels.UserSettings currentUserSettings
        {
            get
            {
                return Matrix.App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
            }
        }

        /// <summary>
        /// Downloads a voice archive with a progress popup and unzips it beside the download path.
        /// Returns false at once when there is no internet connection. Otherwise it returns
        /// whatever DownloadBlobFile reported, so true means the transfer succeeded and the archive
        /// was unzipped.
        /// </summary>
        public async Task<bool> DownloadVoice(string voiceID, string serverFilePath, string downloadedFilePath)
        {
            bool error = false;
            if (!FileDownloader.CheckForInternetConnection()) return false;
            // Used only to translate the progress popup's task name.
            var translateConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
            try
            {

                ProgressBarPopupViewModel progressBarPopupViewModel = new(isAbortVisible: true)
                {
                    CurrentItemName = voiceID,
                    CurrentTaskName = translateConverter!.Convert("Downloading", null, null, null)!.ToString(),
                };

                error = await FileDownloader.DownloadBlobFile(serverFilePath, downloadedFilePath, progressBarPopupViewModel);


                // The FTP connection is released on both the success and the exception path.
                FileDownloader.DisposeFtp();
                if (error)
                {
                    // The archive name is built from the voice ID, e.g. "abc" unpacks abc.zip into
                    // the folder of the downloaded file.
                    await Matrix.App.Container.Resolve<IFileService>().UnZipFileInItsFolder($"{voiceID}.zip", downloadedFilePath);
                }

            }
            catch (Exception ex)
            {
                FileDownloader.DisposeFtp();
                System.Diagnostics.Debug.WriteLine(ex.Message + " " + ex.StackTrace);
                return error;

            }
            return error;
        }

        /// <summary>
        /// Prepares one voice for speaking according to its brand, downloading it first when it is
        /// missing. Null arguments return at once. Any exception is swallowed and the method just
        /// returns, so a failed load leaves the previous engine state in place.
        /// </summary>
        public async Task LoadSingleModel(TTSVoiceInfo ttsVoiceInfo, UserSettings userSettings)
        {
            if (ttsVoiceInfo is null || userSettings is null)
                return;
            await createFolders;
            string voiceID = ttsVoiceInfo.VoiceID;
            try
            {
                switch (ttsVoiceInfo.Brand)
                {
                    case TTSBrandsEnum.System:
                        // A new synthesizer replaces the field's default one so the chosen voice
                        // applies to later Windows speech.
                        this.windowsSpeechSynthesizer = new SpeechSynthesizer();
                        this.windowsSpeechSynthesizer.Options.IncludeWordBoundaryMetadata = true;
                        this.windowsSpeechSynthesizer.Options.IncludeSentenceBoundaryMetadata = true;
                        // Matches by DisplayName against the voice in the passed settings; when
                        // none matches, the system default voice is used.
                        var currentVoiceInfo = (from voice in SpeechSynthesizer.AllVoices where voice.DisplayName == userSettings.CurrentUserTtsVoice.VoiceName select voice).FirstOrDefault() ?? SpeechSynthesizer.DefaultVoice;
                        this.windowsSpeechSynthesizer.Voice = currentVoiceInfo;
                        break;
                    case TTSBrandsEnum.Acapela:
                        string voiceFolder = Path.Combine(_acapelaVoicesFolder.Path, voiceID);// Get the data folder path


                        // A missing voice folder triggers a download of VoiceID.zip; a false
                        // result shows a no-connection alert and stops the load.
                        if (!Directory.Exists(voiceFolder))
                        {
                            string serverFilePath = $"Resources/Voices/Acapela/{voiceID}.zip";
                            string downloadFilePath = Path.Combine(_acapelaVoicesFolder.Path, $"{voiceID}.zip");
                            if (!await DownloadVoice(voiceID, serverFilePath, downloadFilePath))
                            {
                                await Matrix.MainPage.DisplayAlert("Errore", "Nessuna connessione internet", "Ok");
                                return;
                            }

                        }

                        // Checked again because a successful download does not guarantee that the
                        // archive produced the expected folder.
                        if (Directory.Exists(voiceFolder))
                        {
                            ttsVoiceInfo.Downloaded = true;
                        }
                        else
                        {
                            return;
                        }

                        // Needs the enumerator created by LoadBrand(Acapela); without it this call
                        // throws and the outer catch ends the load silently.
                        await _acapelaTtsEnumerator.EnumerateAsync();



                        if (_acapelaTtsEnumerator.GetNbVoices() > 0)
                        {
                            // Each load creates a fresh engine, and the handlers below are
                            // attached to that new instance.
                            this._acapelaTtsEngine = _acapelaTtsEnumerator.CreateEngine();

                            if (this._acapelaTtsEngine is not null)
                            {
                                //attachments for the events occured while doing Tts actions of Acapela.
                                this._acapelaTtsEngine.AudioError += Tts_AudioError;
                                this._acapelaTtsEngine.Bookmark += Tts_Bookmark;
                                this._acapelaTtsEngine.TextEnd += Tts_TextEnd;
                                this._acapelaTtsEngine.TextStart += Tts_TextStart;
                                this._acapelaTtsEngine.TTSError += Tts_TTSError;
                                this._acapelaTtsEngine.Viseme += Tts_Viseme;
                                this._acapelaTtsEngine.VoiceChanged += Tts_VoiceChanged;
                                this._acapelaTtsEngine.WordPosition += Tts_WordPosition;
                            }

                            // The voice name is taken from the settings service, not from the
                            // userSettings argument.
                            var loadedVoices = this._acapelaTtsEngine.GetLoadedVoices();

                            var voice = this.currentUserSettings.CurrentUserTtsVoice.VoiceName;

                            // The setting name "Barbara" is mapped to the different name the
                            // engine uses for that voice.
                            if (voice == "Barbara")
                            {
                                voice = "Barbarabtob";
                            }



                            // Loading only voices the engine does not hold yet avoids loading the
                            // same voice twice.
                            if (!loadedVoices.Contains(voice))
                            {
                                this._acapelaTtsEngine.Load(voice);
                            }


                            this._acapelaTtsEngine.ActiveVoice = voice;
                        }
                        break;
                    case TTSBrandsEnum.CereProc:

                        // Get the data folder path
                        string folderPath = Path.Combine(_cereProcVoicesFolder.Path, ttsVoiceInfo.VoiceID, $"{ttsVoiceInfo.VoiceID}.json");

                        // The VoiceID/VoiceID.json file is the marker that a CereProc voice is
                        // fully unpacked; it is checked before and after any download.
                        if (!File.Exists(folderPath))
                        {
                            string serverFilePath = $"Resources/Voices/Cereproc/{voiceID}.zip";
                            string downloadFilePath = Path.Combine(_cereProcVoicesFolder.Path, $"{voiceID}.zip");
                            if (!await DownloadVoice(voiceID, serverFilePath, downloadFilePath))
                            {
                                await Matrix.MainPage.DisplayAlert("Errore", "Nessuna connessione internet", "Ok");
                                return;
                            }
                        }

                        if (File.Exists(folderPath))
                        {
                            ttsVoiceInfo.Downloaded = true;
                        }
                        else
                        {
                            return;
                        }

                        var voiceInfo = ttsVoiceInfo;
                        // The voice files, license and certificates are loaded only the first time
                        // a voice ID is seen; later loads reuse the stored channel.
                        if (!cereProcVoiceIDChannelDict.ContainsKey(voiceInfo.VoiceID))
                        {
                            string dLocation = _cereProcVoicesFolder.Path + "\\" + voiceInfo.VoiceID + "\\";
                            string voiceLocation = Path.Combine(dLocation, voiceInfo.VoiceID + ".voice");
                            license_file = dLocation + voiceInfo.VoiceID + ".lic";
                            root_certificate_file = dLocation + voiceInfo.VoiceID + ".pem";
                            certificate_file = dLocation + voiceInfo.VoiceID + ".crt";
                            certificate_key = dLocation + voiceInfo.VoiceID + ".key";

                            // The voice, license, root certificate, certificate and key files all
                            // live in the voice's folder and are named after the voice ID.
                            voiceLoaded = cerevoice_eng.CPRCEN_engine_load_voice(CereProcEngine, voiceLocation, null, CPRC_VOICE_LOAD_TYPE.CPRC_VOICE_LOAD_EMB_AUDIO, license_file,
                                                               root_certificate_file, certificate_file, certificate_key);
                            // On a zero result no channel is stored, so the dictionary lookup
                            // below throws and the outer catch ends the load.
                            if (voiceLoaded == 0)
                            {
                                await Matrix.MainPage.DisplayAlert("Errore", "Non è stato possibile caricare la voce", "Ok");
                            }
                            else
                            {
                                channel = cerevoice_eng.CPRCEN_engine_open_channel(CereProcEngine, "", "", voiceInfo.VoiceID ?? "", "");
                                cereProcVoiceIDChannelDict.Add(voiceInfo.VoiceID, channel);
                            }
                        }
                        channel = cereProcVoiceIDChannelDict[voiceInfo.VoiceID];

                        // The engine reports the sample rate as text; parsing it sizes both the
                        // native player and the PCM stream.
                        this.SampleRate = int.Parse(cerevoice_eng.CPRCEN_channel_get_voice_info(CereProcEngine, channel, "SAMPLE_RATE"));

                        if (Channelcallback == null)
                        {
                            Channelcallback = new cerevoice_eng.ChannelCallback(CallbackHandler);
                        }
                        // Routes the channel's generated audio to CallbackHandler, which writes it
                        // into the stream created below.
                        cerevoice_eng.SetChannelCallback(CereProcEngine, channel, Channelcallback);
                        if (output_wav == "")
                        {
                            player = cerevoice_aud.CPRC_sc_player_new(SampleRate);
                        }

                        // Builds a new stream and MediaPlayer at the voice's sample rate,
                        // replacing any earlier one.
                        this.InitializeMediaStreamSource(this.SampleRate);

                        break;
                    case TTSBrandsEnum.Piper:

                        string modelPath = Path.Combine(this._piperVoicesFolder.Path, "models", voiceID);

                        VoiceModel? model = null;

                        // An existing models/VoiceID folder means the model can be loaded locally;
                        // otherwise it is downloaded when there is a connection.
                        if (Directory.Exists(modelPath))
                        {
                            model = await PiperSharp.Models.VoiceModel.LoadModelByKey(voiceID);
                        }
                        else
                        {
                            if (FileDownloader.CheckForInternetConnection())
                            {
                                var mainPageService = Matrix.App.Container.Resolve<INavigationService>();


                                await mainPageService.ShowRGPopupAsync(new Matrix.View.Popup.WaitingPopups.LoadingPopup("Scaricando...", "", ""));


                                model = await PiperSharp.PiperDownloader.DownloadModelByKey(voiceID);

                                await mainPageService.PopRGPopupAsync();
                            }
                            else
                            {
                                await Matrix.MainPage.DisplayAlert("Errore", "Nessuna connessione internet", "Ok");
                                return;
                            }
                        }

                        // Runs Piper on the CPU only.
                        var config = new PiperSharp.Models.PiperConfiguration()
                        {
                            Model = model,
                            UseCuda = false
                        };

                        // The provider produces the audio, and the output device plays it from
                        // SpeakWithPiperAsync.
                        this.piperProvider = new PiperSharp.PiperWaveProvider(config);
                        this.outputDevice = new WaveOutEvent();
                        this.outputDevice.Init(this.piperProvider);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return;
            }
        }



        /// <summary>
        /// Forwards Acapela word positions unchanged to CurrentReadWordChanged.
        /// </summary>
        private void Tts_WordPosition(object sender, int offset, int length)
        {
            this.CurrentReadWordChanged?.Invoke(offset, length);
        }

        private void Tts_VoiceChanged(object sender, string voice)
        {
        }

        private void Tts_Viseme(object sender, int viseme, int length)
        {
        }

        private void Tts_TTSError(object sender, int textid)
        {
        }

        private void Tts_TextStart(object sender, int textid)
        {
        }

        /// <summary>
        /// Acapela's end of text is reported as the end of the current phrase.
        /// </summary>
        private void Tts_TextEnd(object sender, int textid)
        {
            this.CurrentPhraseEndReached?.Invoke();
        }

        private void Tts_Bookmark(object sender, string bookmark)
        {
        }

        private void Tts_AudioError(object sender, int textid)
        {
        }

        /// <summary>
        /// Shared by the MediaEnded handler so Windows and CereProc playback report the phrase end
        /// the same way as Acapela.
        /// </summary>
        private void InvokeCurrentPhraseEndReached()
        {
            this.CurrentPhraseEndReached?.Invoke();
        }

        private void mediaPlayer_MediaEnded(MediaPlayer sender, object args) => InvokeCurrentPhraseEndReached();

        #region Windows TTS

        /// <summary>
        /// Walks every timed metadata track of the synthesized item so word-boundary tracks can be
        /// hooked.
        /// </summary>
        private void ConfigPlaybackEvents(MediaPlaybackItem playbackItem)
        {
            var timedMetadataTracks = playbackItem.TimedMetadataTracks;
            for (var idx = 0; idx < timedMetadataTracks.Count; idx++)
            {
                this.RegisterAction(playbackItem, idx);
            }
        }

        /// <summary>
        /// Hooks only the track whose Id or Label is "SpeechWord"; other tracks such as sentence
        /// boundaries are left alone.
        /// </summary>
        private void RegisterAction(MediaPlaybackItem item, int idx)
        {
            var timedTrack = item.TimedMetadataTracks[idx];

            if (!timedTrack.Id.Equals("SpeechWord", StringComparison.Ordinal) &&
                !timedTrack.Label.Equals("SpeechWord", StringComparison.Ordinal))
            {
                return;
            }

            timedTrack.CueEntered += this.Track_CueEntered;

            // Hidden mode makes the track raise cue events without rendering anything, which is
            // all word tracking needs.
            item.TimedMetadataTracks.SetPresentationMode((uint)idx, TimedMetadataTrackPresentationMode.Hidden);
        }

        /// <summary>
        /// Converts a word cue into an offset and a length in the input text. With
        /// StartPositionInInput 4 and EndPositionInInput 8 the length is 8 - 4 + 1 = 5, because the
        /// end position is inclusive.
        /// </summary>
        private void Track_CueEntered(TimedMetadataTrack track, MediaCueEventArgs args)
        {
            if (args.Cue is SpeechCue cue)
            {
                var offset = cue.StartPositionInInput.GetValueOrDefault();
                // When the end is missing, the -1 default gives a length of -offset.
                var end = cue.EndPositionInInput.GetValueOrDefault(-1) - offset + 1;
                this.CurrentReadWordChanged?.Invoke(offset, end);
            }
        }

        #endregion

        #region CereProc

        #region Output Buffer Callback

        /// <summary>
        /// Called by the native engine during synthesis with a buffer of new audio and
        /// transcriptions. It logs each transcription and appends the new samples to the shared
        /// stream that Mss_SampleRequested reads from.
        /// </summary>
        private void CallbackHandler(IntPtr abufp, IntPtr userdatap)
        {
            SWIGTYPE_p_CPRC_abuf_trans transcription_ptr;

            // The false argument wraps the native buffer without taking ownership, so this wrapper
            // never frees it.
            SWIGTYPE_p_CPRC_abuf abufm = new SWIGTYPE_p_CPRC_abuf(abufp, false);

            // get the current audio range:
            int wav_index_begin = cerevoice_eng.CPRC_abuf_wav_mk(abufm);
            int wav_index_end = cerevoice_eng.CPRC_abuf_wav_done(abufm);
            int wav_size = cerevoice_eng.CPRC_abuf_added_wav_sz(abufm);

            // get the current transcriptions:
            int trans_index_begin = cerevoice_eng.CPRC_abuf_trans_mk(abufm);
            int trans_index_end = cerevoice_eng.CPRC_abuf_trans_done(abufm);
            System.Diagnostics.Debug.WriteLine("INFO: firing callback, transcription from {0} to {1} and audio from {2} to {3}", trans_index_begin, trans_index_end, wav_index_begin, wav_index_end);

            // extract transcriptions:
            foreach (int i in Enumerable.Range(trans_index_begin, (trans_index_end - trans_index_begin + 1)))
            {
                transcription_ptr = cerevoice_eng.CPRC_abuf_get_trans(abufm, i);
                string transcription_name = cerevoice_eng.CPRC_abuf_trans_name(transcription_ptr);
                float transcription_start = cerevoice_eng.CPRC_abuf_trans_start(transcription_ptr);
                float transcription_end = cerevoice_eng.CPRC_abuf_trans_end(transcription_ptr);


                // Only the transcription type is checked; phonemes, words and markers are written
                // to the debug output and not passed to any event.
                if ((int)cerevoice_eng.CPRC_abuf_trans_type(transcription_ptr) == (int)CPRC_ABUF_TRANS_TYPE.CPRC_ABUF_TRANS_PHONE)
                {
                    System.Diagnostics.Debug.WriteLine("INFO: phoneme '{0}', start '{1}', end '{2}'", transcription_name, transcription_start, transcription_end);
                }
                else if (cerevoice_eng.CPRC_abuf_trans_type(transcription_ptr) == CPRC_ABUF_TRANS_TYPE.CPRC_ABUF_TRANS_WORD)
                {
                    System.Diagnostics.Debug.WriteLine("INFO: word '{0}', start '{1}', end '{2}'", transcription_name, transcription_start, transcription_end);
                }
                else if (cerevoice_eng.CPRC_abuf_trans_type(transcription_ptr) == CPRC_ABUF_TRANS_TYPE.CPRC_ABUF_TRANS_MARK)
                {
                    System.Diagnostics.Debug.WriteLine("INFO: marker '{0}', start '{1}', end '{2}'", transcription_name, transcription_start, transcription_end);
                }
                else
                { // should never happen but if it does ...
                    System.Diagnostics.Debug.WriteLine("WARNING: transcription type '{0}' not known at index {1}", cerevoice_eng.CPRC_abuf_trans_type(transcription_ptr), i);
                }
            }
            // extract audio:
            for (int i = wav_index_begin; i <= wav_index_end; i++)
            {
                // Each sample is written as a 16-bit value, matching the mono 16-bit PCM format
                // declared in InitializeMediaStreamSource; e.g. indexes 10 to 13 add 4 samples, or
                // 8 bytes.
                dataWriter.WriteInt16(cerevoice_eng.CPRC_abuf_wav(abufm, i));
            }
            // Storing and flushing synchronously puts the bytes into the stream before the
            // callback returns, so the next sample request can see them.
            dataWriter.StoreAsync().GetResults();
            dataWriter.FlushAsync().GetResults();
        }

        #endregion

        #endregion
        /// <summary>
        /// Stops whatever engine the current SelectedTtsBrand names; unknown values do nothing.
        /// </summary>
        public void StopSpeech()
        {
            switch (this.currentUserSettings.SelectedTtsBrand)
            {
                case "System":
                case "Default":
                    // Returns when there is no token source or it is already cancelled; otherwise
                    // only the token is cancelled.
                    if (Cts?.IsCancellationRequested ?? true)
                    {
                        return;
                    }
                    Cts.Cancel();
                    break;
                case "Acapela":
                    this._acapelaTtsEngine?.Stop();
                    break;
                case "CereProc":
                    // Stops the native player, then pauses the MediaPlayer and clears its source
                    // so the buffered stream stops too.
                    cerevoice_aud.CPRC_sc_audio_stop(player);
                    mediaPlayer.Pause();
                    mediaPlayer.Source = null;
                    break;
                case "VoiceForPurpose":
                    vfpService?.StopPlayback();
                    break;
                case "Piper":
                    // Returns when Piper has never spoken or was already stopped, so Stop and
                    // Cancel run at most once per utterance.
                    if (piperCts?.IsCancellationRequested ?? true)
                    {
                        return;
                    }
                    outputDevice!.Stop();
                    piperCts!.Cancel();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels the Windows-speech token source when it exists and is not already cancelled,
        /// whatever brand is selected.
        /// </summary>
        public void CancelSpeech()
        {
            if (this.Cts?.IsCancellationRequested ?? true)
            {
                return;
            }
            this.Cts.Cancel();
        }

        /// <summary>
        /// Static and shared; the CereProc paths create the native player and wait on it only while
        /// this is empty.
        /// </summary>
        public static string output_wav = "";

        #region CereProc Audio Stream

        /// <summary>
        /// Runs synchronously despite its name. Creates the target directory when missing, then
        /// overwrites the file with the given text.
        /// </summary>
        public static void SaveJsonToFileAsync(string filePath, string data)
        {
            var directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                // Create the directory if it doesn't exist
                Directory.CreateDirectory(directoryPath);
            }
            File.WriteAllText(filePath, data);
        }
        /// <summary>
        /// Written by the CereProc paths from the voice's reported rate and used to size the PCM
        /// stream.
        /// </summary>
        public int SampleRate
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new in-memory stream, makes it the target of the shared writer and resets the
        /// read offset, then describes the stream as mono 16-bit PCM at the given rate and attaches
        /// it to a new auto-playing MediaPlayer.
        /// </summary>
        public void InitializeMediaStreamSource(int sampleRate)
        {
            var mssStream = new InMemoryRandomAccessStream();
            var dataWriter = new DataWriter(mssStream);
            // Little-endian order matches the PCM byte layout the media pipeline expects for
            // 16-bit samples.
            dataWriter.ByteOrder = ByteOrder.LittleEndian;

            // The writer is static because CallbackHandler writes through it; each call redirects
            // it to the new stream.
            Speak_UWP.dataWriter = dataWriter;
            this.byteOffset = 0;
            this.mssStream = mssStream;


            var streamDescriptor = new AudioStreamDescriptor(AudioEncodingProperties.CreatePcm((uint)sampleRate, 1, 16));

            var mediaStreamSource = new MediaStreamSource(streamDescriptor);

            // Audio is pulled on demand: every request is served from what the callback has
            // already written.
            mediaStreamSource.SampleRequested += this.Mss_SampleRequested;

            this.mediaPlayer = new MediaPlayer { AutoPlay = true };

            this.mediaPlayer.SetMediaSource(mediaStreamSource);
        }

        /// <summary>
        /// Bytes of the stream already handed to the player; reset to zero for every new stream.
        /// </summary>
        private ulong byteOffset;
        private InMemoryRandomAccessStream mssStream;
        private static DataWriter dataWriter;


        /// <summary>
        /// Serves one fixed-size chunk at the current offset when the stream holds enough bytes.
        /// When it does not, the request is left without a sample, which the media pipeline takes
        /// as the end of the stream.
        /// </summary>
        private async void Mss_SampleRequested(MediaStreamSource sender, MediaStreamSourceSampleRequestedEventArgs args)
        {
            System.TimeSpan timestamp = new System.TimeSpan(0);
            // 1152 bytes are 576 16-bit mono samples; at a rate of 48000 that is 12 ms of audio.
            uint requestSize = 1152;

            var request = args.Request;

            if (this.byteOffset + requestSize <= this.mssStream.Size)
            {
                // The deferral keeps the request open across the awaited sample creation.
                var deferral = request.GetDeferral();
                var sample = await MediaStreamSample.CreateFromStreamAsync(this.mssStream.GetInputStreamAt(this.byteOffset), requestSize, timestamp);

                sample.KeyFrame = true;

                // Advancing by the chunk size makes the next request read the following bytes;
                // e.g. after three requests the offset is 3456.
                this.byteOffset += requestSize;

                request.Sample = sample;
                deferral.Complete();
            }
        }

        #endregion

        #region Acapela

        /// <summary>
        /// Synthesizes the text with the Windows synthesizer and plays it, with word cues wired to
        /// CurrentReadWordChanged and MediaEnded to the phrase-end event.
        /// </summary>
        public async Task RequestSystemTTSPlayAsync(string text)
        {
            // A fresh token source per request gives StopSpeech and CancelSpeech something to
            // cancel for this utterance.
            this.Cts = new CancellationTokenSource();
            SpeechSynthesisStream speechSynthesisStream = await windowsSpeechSynthesizer.SynthesizeTextToStreamAsync(text);
            MediaPlaybackItem item = new MediaPlaybackItem(MediaSource.CreateFromStream(speechSynthesisStream, speechSynthesisStream.ContentType));
            // Must run before playback starts so the word-cue handlers are in place for the first
            // word.
            this.ConfigPlaybackEvents(item);

            // Reuses the current player, which may be the one created for CereProc, or creates one
            // when none exists yet.
            this.mediaPlayer ??= new MediaPlayer();
            // The handler is added once, so each phrase ends once.
            this.mediaPlayer.MediaEnded -= this.mediaPlayer_MediaEnded;
            this.mediaPlayer.MediaEnded += this.mediaPlayer_MediaEnded;
            this.mediaPlayer.Source = item;
            this.mediaPlayer.Play();
        }

        #endregion

        #region VoiceForPurpose

        /// <summary>
        /// Resolved from the container when the object is constructed, so the container must be
        /// built before this class is created.
        /// </summary>
        private VoiceForPurposeService vfpService = Matrix.App.Container.Resolve<VoiceForPurposeService>();

        #endregion

        #region Piper

        /// <summary>
        /// Set by the Piper branch of LoadSingleModel; SpeakWithPiperAsync needs it loaded.
        /// </summary>
        private PiperSharp.PiperWaveProvider? piperProvider;

        /// <summary>
        /// Default synthesizer with word and sentence metadata; LoadSingleModel replaces it when a
        /// Windows voice is loaded.
        /// </summary>
        private SpeechSynthesizer windowsSpeechSynthesizer = new SpeechSynthesizer()
        {
            Options = { IncludeWordBoundaryMetadata = true, IncludeSentenceBoundaryMetadata = true }
        };
        private WaveOutEvent? outputDevice;


        /// <summary>
        /// Blocks the calling thread, polling once a second until the Piper output device stops
        /// playing; any exception, including a missing device, just ends the wait.
        /// </summary>
        public void WaitForStop(object obj)
        {
            try
            {
                while (this.outputDevice.PlaybackState == NAudio.Wave.PlaybackState.Playing)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Routes text to the engine named by SelectedTtsBrand; null, empty or whitespace-only text
        /// is ignored. Any brand not listed, including "System", uses the Windows synthesizer, and
        /// any error is shown in an alert.
        /// </summary>
        public async Task Speak(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            this._CurrentSpeechText = text.ToLowerInvariant();

            try
            {
                switch (this.currentUserSettings.SelectedTtsBrand)
                {
                    case "Acapela":
                        await this.SpeakWithAcapelaAsync(text);
                        break;
                    case "CereProc":
                        await this.SpeakWithCereProcAsync(text);
                        break;
                    case "VoiceForPurpose":
                        await this.SpeakWithVfpAsync(text);
                        break;
                    case "Piper":
                        await this.SpeakWithPiperAsync(text);
                        break;
                    default:
                        await this.RequestSystemTTSPlayAsync(text);
                        break;
                }
            }
            catch (Exception ex)
            {
                await Matrix.MainPage.DisplayAlert("Error Speak", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Runs the Acapela engine's speak call on a worker thread; nothing happens when no engine
        /// is loaded, and errors are swallowed.
        /// </summary>
        private async Task SpeakWithAcapelaAsync(string text)
        {
            try
            {
                await Task.Run(() => this._acapelaTtsEngine?.Speak(text));
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Speaks through the CereProc channel stored in the first entry of the channel dictionary.
        /// It rebuilds the stream, synthesizes the whole text (which fills the stream through
        /// CallbackHandler), then starts the MediaPlayer. Errors are rethrown so Speak shows them.
        /// </summary>
        private async Task SpeakWithCereProcAsync(string text)
        {
            try
            {
                if (cereProcVoiceIDChannelDict.Count > 0)
                {
                    // The value is the channel number opened for a voice, not a voice ID.
                    var _voiceID = cereProcVoiceIDChannelDict.FirstOrDefault().Value;

                    this.SampleRate = int.Parse(cerevoice_eng.CPRCEN_channel_get_voice_info(CereProcEngine, _voiceID, "SAMPLE_RATE"));
                    if (Channelcallback == null)
                    {
                        Channelcallback = new global::cerevoice_eng.ChannelCallback(CallbackHandler);
                    }
                    cerevoice_eng.SetChannelCallback(CereProcEngine, _voiceID, Channelcallback);
                    if (output_wav == "")
                    {
                        player = cerevoice_aud.CPRC_sc_player_new(SampleRate);
                    }
                    this.InitializeMediaStreamSource(this.SampleRate);

                    // Wraps the text in a prosody element so the user's speed applies; with a
                    // VoiceSpeed of 90 the rate is '90%'.
                    string template = $"<prosody rate='{this.currentUserSettings.VoiceSpeed}%'>{text}</prosody>";
                    int num_samples = cerevoice_eng.CPRCEN_engine_channel_speak(CereProcEngine, _voiceID, template, template.Length, 1);

                    // InitializeMediaStreamSource has just created a new player, so the handler is
                    // attached once per player.
                    mediaPlayer.MediaEnded += mediaPlayer_MediaEnded;

                    mediaPlayer.Play();

                    if (output_wav == "")
                    {
                        // Polls the native player every 50 ms until it is idle before deleting it.
                        while (cerevoice_aud.CPRC_sc_audio_busy(player) != 0)
                        {
                            cerevoice_aud.CPRC_sc_sleep_msecs(50);
                        }
                        cerevoice_aud.CPRC_sc_player_delete(player);
                    }
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("CereProc! Voice not loaded!");
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Stops any running VoiceForPurpose playback first, then generates and plays the new text.
        /// Any failure falls back to the Windows synthesizer for the same text.
        /// </summary>
        private async Task SpeakWithVfpAsync(string text)
        {
            try
            {
                if(vfpService.IsWorking())
                    vfpService.StopPlayback();

                await vfpService.GenerateAudioAndPlayAsync(text);
            }
            catch
            {
                await RequestSystemTTSPlayAsync(text);
            }
        }

        /// <summary>
        /// Token source for the current Piper utterance; null until Piper first speaks.
        /// </summary>
        private CancellationTokenSource? piperCts;

        /// <summary>
        /// Cancels and disposes any previous Piper utterance, starts the provider with a new token
        /// and plays it. It then polls every 50 ms, so the task completes only when playback ends;
        /// cancellation from StopSpeech ends it quietly.
        /// </summary>
        private async Task SpeakWithPiperAsync(string text)
        {
            try
            {
                this.piperCts?.Cancel();
                this.piperCts?.Dispose();
                this.piperCts = new();
                await this.piperProvider!.StartAsync(text, this.piperCts.Token);
                this.outputDevice!.Play();
                while (this.outputDevice.PlaybackState == PlaybackState.Playing)
                {
                    await Task.Delay(50);
                }
            }
            catch (OperationCanceledException) { }
        }

        #endregion
    }
}
