using System;
using System.Threading.Tasks;

namespace Matrix.Shared.Utility.VoiceForPurpose
{
    /// <summary>
    /// The personal (VoiceForPurpose) voices: a voice account is needed to speak with them. No
    /// account service is reachable here, so every trial counts as ended and speaking fails, which
    /// makes the speech engine fall back to the system voice.
    /// </summary>
    public class VoiceForPurposeService
    {
        /// <summary>
        /// When the account state was last read; MinValue asks for a new reading.
        /// </summary>
        public DateTime GoogleCachedTime { get; set; }

        public void Init()
        {
        }

        public int AvaiableDaysLeftForVoiceWithID(string id) => 0;

        public bool IsTrialExpired(string id) => true;

        public bool IsWorking() => false;

        public void StopPlayback()
        {
        }

        public Task GenerateAudioAndPlayAsync(string text) =>
            throw new InvalidOperationException("No VoiceForPurpose account is active.");
    }
}
