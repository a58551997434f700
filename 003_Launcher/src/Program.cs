/*
 * Launches a packaged app by giving Explorer a shell:AppsFolder path built from the app's
 * AppUserModelID.
 */
using System;
using System.Diagnostics;

namespace Launcher
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // UWP应用的AppUserModelID
                string aumid = @"Dialog.MatrixApplication_0f9hmvtfv2hnw!App";

                // 使用Explorer启动UWP应用
                System.Diagnostics.Process.Start("explorer.exe", @"shell:AppsFolder\" + aumid);
            }
            catch (Exception ex)
            {
                // Only a failure to start explorer.exe reaches this handler, because Process.Start
                // does not report whether the app itself then opened.
                Console.WriteLine($"Failed to launch the UWP app: {ex.Message}");
            }
        }
    }
}
