// Stand-in for Acapela's UWP TTS component: the enumerator checks the licence first and refuses every key (no licence here),
// so no engine is ever created; the engine's members are those the head calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace AcapelaTTSComponent
{
    public delegate void EnumerationDoneHandler(object sender, int nbvoices);
    public delegate void VoiceEnumeratedHandler(object sender, int quality, string voice);
    public delegate void TextIdHandler(object sender, int textid);
    public delegate void StringHandler(object sender, string value);
    public delegate void PositionHandler(object sender, int offset, int length);

    public sealed class TTSEnumerator
    {
        public TTSEnumerator(uint id, uint password, string license) =>
            throw new UnauthorizedAccessException("Acapela licence refused: id " + id + " is not licensed on this machine");

        public event EnumerationDoneHandler EnumerationDone;
        public event VoiceEnumeratedHandler VoiceEnumerated;

        public void AddVoiceFolder(StorageFolder folder) { }
        public IAsyncAction EnumerateAsync() => Task.CompletedTask.AsAsyncAction();
        public int GetNbVoices() => 0;
        public string GetLang(string voice) => null;
        public string GetGender(string voice) => null;
        public string GetAge(string voice) => null;
        public TTS CreateEngine() => null;
    }

    public sealed class TTS
    {
        TTS() { }

        public string ActiveVoice { get; set; }

        public event TextIdHandler AudioError;
        public event StringHandler Bookmark;
        public event TextIdHandler TextEnd;
        public event TextIdHandler TextStart;
        public event TextIdHandler TTSError;
        public event PositionHandler Viseme;
        public event StringHandler VoiceChanged;
        public event PositionHandler WordPosition;

        public IList<string> GetLoadedVoices() => new List<string>();
        public void Load(string voice) { }
        public void Speak(string text) { }
        public void Stop() { }
    }
}
