/*
 * Holds static default priorities for the process and for threads, visible across this assembly.
 */
using System.Diagnostics;
using System.Threading;

namespace CameraAcquisitionLib
{
    internal static class CameraManagerSettings
    {
        /// <summary>
        /// These fields are not readonly, so any code in the assembly can change them at runtime.
        /// </summary>
        static public ProcessPriorityClass CurrentProcessPriority = ProcessPriorityClass.High;
        static public ThreadPriority ThreadElaborationPriority = ThreadPriority.Highest;
    }
}
