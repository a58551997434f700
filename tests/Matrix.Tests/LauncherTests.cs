/*
 * Runs the Launcher program's non-public static Main by reflection while PATH points at an empty
 * folder and the console output is captured, then expects the printed launch failure.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>Runs the Launcher's Main with PATH changed, so it shares no run with other tests.</summary>
    [Collection("Process environment")]
    public class LauncherTests
    {
        /// <summary>
        /// PATH and Console.Out are restored in the finally, even when the invoked Main throws.
        /// </summary>
        internal static string RunLauncher(string path)
        {
            var main = Assembly.Load("Launcher").GetType("Launcher.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var oldPath = Environment.GetEnvironmentVariable("PATH");
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Console.SetOut(output);
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(oldOut);
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }
            return output.ToString();
        }

        [Fact]
        public void Launcher_WithoutShell_PrintsTheFailure()
        {
            // An empty temporary folder as the whole PATH, so no program can be found on it.
            var empty = Directory.CreateTempSubdirectory().FullName;
            Assert.StartsWith("Failed to launch the UWP app: ", RunLauncher(empty));
        }
    }
}
