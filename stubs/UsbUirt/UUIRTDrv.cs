// Stand-in for the USB-UIRT infrared driver: one transceiver on this machine; while it learns, its receiver hears what its emitters send, so a code can be learned and sent.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UsbUirt
{
    public static class UUIRTDrv
    {
        static TaskCompletionSource<string> listening = new TaskCompletionSource<string>();

        /// <summary>Every code sent, with the zone of its emitter.</summary>
        public static List<(string Code, string Zone)> Transmitted { get; } = new List<(string Code, string Zone)>();

        public static bool IsPresent => true;

        /// <summary>Waits for a signal on the receiver; null when none comes within the timeout.</summary>
        public static string LearnIR(int timeoutMs)
        {
            var learning = listening = new TaskCompletionSource<string>();
            return learning.Task.Wait(timeoutMs) ? learning.Task.Result : null;
        }

        public static void TransmitIR(string code, string zone)
        {
            lock (Transmitted) Transmitted.Add((code, zone));
            listening.TrySetResult(code);
        }
    }
}
