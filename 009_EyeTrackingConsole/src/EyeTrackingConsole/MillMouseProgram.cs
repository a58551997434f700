// Stand-in for the Mill Mouse program, a host program that is not on this machine: the settings file it keeps, mm.ini in its
// "Mill Mouse" folder of the user's application data, where MillMouse writes the settings sent. The program makes that folder
// when it is installed; here the console makes it as it starts.
using System;
using System.IO;

namespace EyeTrackingConsole
{
    internal static class MillMouseProgram
    {
        public static void KeepSettingsFile() =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mill Mouse"));
    }
}
