// Stand-in for the UWP host API (Windows.System.Diagnostics): the running process.
namespace Windows.System.Diagnostics
{
    public class ProcessDiagnosticInfo
    {
        public static ProcessDiagnosticInfo GetForCurrentProcess() => new ProcessDiagnosticInfo { ProcessId = (uint)global::System.Diagnostics.Process.GetCurrentProcess().Id };

        public uint ProcessId { get; private set; }
    }
}
