/*
 * Tracks a process-wide status for routing text-to-speech into a phone call, and switches that
 * routing through ConsoleLinker. SwitchToMicBypass marks the status Connecting while the routing
 * change runs and Ready once it completes. The status is static, so all callers share and see the
 * same value.
 */
using Matrix.Shared.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Matrix.Shared.Utility
{
    internal class MicBypass
    {
        public enum TTSWhileCallingStatus
        {
            Ready,
            Connecting,
            Ending,
            Playing
        }

        private static TTSWhileCallingStatus _ttsWhileCallingStatus;

        public static TTSWhileCallingStatus TtsWhileCallingStatus
        {
            set
            {
                // The comparison only skips a redundant write; no event is raised either way.
                if (_ttsWhileCallingStatus != value)
                {
                    _ttsWhileCallingStatus = value;
                }
            }
            get
            {
                return _ttsWhileCallingStatus;
            }
        }

        /// <summary>
        /// Blocks the calling thread with Thread.Sleep despite being async. It waits at least 1.5
        /// seconds, plus 200 ms steps while the phone state reads exactly Disconnected or
        /// WaitingForConnection.
        /// </summary>
        private static async Task WaitForDeviceReconnectionAsync()
        {
            // Give Bluetooth stack time to detect the connection
            Thread.Sleep(1000);

            // Wait for device reconnection
            while (AppViewModel.App.PlayerService.CurrentPhoneCallsHelper.CurrentPhoneState == "Disconnected" || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper.CurrentPhoneState == "WaitingForConnection")
            {
                Thread.Sleep(200);
            }

            Thread.Sleep(500); // Additional delay to ensure proper reconnection
        }

        /// <summary>
        /// This is async void, so callers cannot await it. If ConfigureTTSRouting throws, the
        /// status stays Connecting.
        /// </summary>
        public static async void SwitchToMicBypass(bool mode)
        {
            TtsWhileCallingStatus = TTSWhileCallingStatus.Connecting;
            await ConsoleLinker.Instance.ConfigureTTSRouting(mode);
            TtsWhileCallingStatus = TTSWhileCallingStatus.Ready;
        }
    }
}
