using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace GameScriptHost
{
    /// <summary>
    /// Does the game's part for the script: from the game folder (first argument) it creates the script, which
    /// loads scripts\G&amp;P\G&amp;P.ini, then raises a tick, and for each further argument presses that key over a tick.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(args.Length > 0 ? args[0] : ".");
            // The script names its files the Windows way (scripts\G&P\...): on Unix, those names link to the files.
            if (Path.DirectorySeparatorChar == '/')
                foreach (var file in Directory.GetFiles(Path.Combine("scripts", "G&P")))
                    Process.Start("ln", "-sfn \"" + file + "\" \"" + file.Replace('/', '\\') + "\"").WaitForExit();
            var script = new Matrix.Matrix();
            script.RaiseTick();
            for (int i = 1; i < args.Length; i++)
            {
                var key = (Keys)Enum.Parse(typeof(Keys), args[i], true);
                script.RaiseKey(key, true);
                script.RaiseTick();
                script.RaiseKey(key, false);
                script.RaiseTick();
            }
            Console.WriteLine(File.ReadAllText(Path.Combine("scripts", "G&P", "G&P.ini")));
        }
    }
}
