/*
 * Runs the console side of an app-service pair. Main builds DGif, DLens, AutoClick and the
 * external tracker handler, opens an AppServiceConnection to the package's EyeTrackingConsole
 * service, and runs a message loop until the service closes. Connection_RequestReceived reads each
 * request's action, calls the tracker, MillMouse, AutoClick, window, sound, brightness, infrared,
 * phone or file helpers, and answers every request with a ValueSet. Static fields hold the state
 * other classes read, such as the connection, the player flag and the app's window handle.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using EyeTrackingConsole.EyeTracking;
using EyeTrackingConsole.Phone;
using EyeTrackingConsole.UUIRT.Enums;
using UsbUirt;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

/// <summary>
/// A 3×3 float matrix laid out in declaration order. The constructor builds a scale matrix: the
/// factor on m00 and m11, 1 on m22 and zero elsewhere, so a factor of 2 gives the diagonal 2, 2, 1.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Transformation
{
    public float m00, m10, m20;
    public float m01, m11, m21;
    public float m02, m12, m22;
    public Transformation(float magnificationFactor)
    {
        m00 = magnificationFactor;
        m01 = 0f;
        m02 = 0f;
        m10 = 0f;
        m11 = magnificationFactor;
        m12 = 0f;
        m20 = 0f;
        m21 = 0f;
        m22 = 1f;
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct POINT
{
    public int x, y;
    public POINT(int x, int y) { this.x = x; this.y = y; }
}

/// <summary>
/// Four ints in left, top, right, bottom order; Equals and == both compare all four edges.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal  struct RECT
{
    public int left, top, right, bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        this.left = left; this.right = right; this.top = top; this.bottom = bottom;
    }
    
    /// <summary>
    /// A rectangle at the origin: RECT(800, 600) is left 0, top 0, right 800, bottom 600.
    /// </summary>
    public RECT(int width, int height)
    {
        left = 0; top = 0;
        right = width; bottom = height;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is RECT)) return false;
        RECT r = (RECT)obj;
        return r.left == left && r.right == right && r.top == top && r.bottom == bottom;
    }

    public override int GetHashCode()
    {
        // The XOR of the four edges gives equal rectangles equal hashes; for example, RECT(0, 0,
        // 5, 5) hashes to 0.
        return left ^ top ^ right ^ bottom;
    }

    public static bool operator == (RECT r1, RECT r2)
    {
        return r1.left == r2.left && r1.right == r2.right && r1.top == r2.top && r1.bottom == r2.bottom;
    }
    public static bool operator != (RECT r1, RECT r2)
    {
        return !(r1 == r2);
    }
}

namespace EyeTrackingConsole
{
    /// <summary>
    /// The console's start: creates its parts, opens the App Service connection to the app and
    /// turns the app's "action" messages into calls on those parts; ends when the app closes it.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Given to UUIRTDrv.LearnIR by the acquireUirt action; the name gives the unit as
        /// milliseconds.
        /// </summary>
        const int LearnTimeoutMs = 10000;
        /// <summary>
        /// The Win32 show command used by MaximizeForegroundApp and, by value, by MillMouse after
        /// calibration.
        /// </summary>
        const int SW_MAXIMIZE = 3;

        /// <summary>
        /// Null until Main sets it. MillMouse reads it to report its status, and the ?. calls cover
        /// the time before Main sets it.
        /// </summary>
        public static AppServiceConnection connection;
        /// <summary>
        /// Set by SetIsPlayerInConsoleApp; MillMouse's ruling condition reads it.
        /// </summary>
        public static bool IsMatrixPlayer;
        public static bool IsComputerControlGrid;
        /// <summary>
        /// Main window of the process whose ID came with SetMatrixWindowSizeAndPosition. It is zero
        /// until then, and MillMouse falls back to finding the window by its title.
        /// </summary>
        public static IntPtr MatrixUWPHandle;
        /// <summary>
        /// Created when Program is first used, so it exists before StartTracking sets its Dpi,
        /// which AppSizeChecker reads.
        /// </summary>
        public static EyeTrackerHelper eyeTrackerHelper = new EyeTrackerHelper();
        public static AutoClick autoClick;
        public static DGif dgif;
        public static DLens dlens;
        static ExternalTrackerHandler externalTrackerHandler;
        /// <summary>
        /// Set only for trackers other than LorvitixV3 and null otherwise, hence the ?. calls on
        /// it.
        /// </summary>
        static FrameAcquirer frameAcquirer;
        static DPhoneLink phoneLink;

        [STAThread]
        public static void Main()
        {
            // The helpers and the handler are built before the connection opens, because requests
            // can arrive as soon as it does and they use them.
            MillMouseProgram.KeepSettingsFile();
            dgif = new DGif();
            dlens = new DLens();
            autoClick = new AutoClick();
            // The interval is in milliseconds, so a PcControlAutoclickDurationSeconds of 2 gives
            // 2000; ApplySettings recomputes it whenever settings change.
            autoClick.OcularTimerSelection.Interval = autoClick.PcControlAutoclickDurationSeconds * 1000;
            externalTrackerHandler = new ExternalTrackerHandler(autoClick, true);

            connection = new AppServiceConnection { AppServiceName = "EyeTrackingConsole", PackageFamilyName = Package.Current.Id.FamilyName };
            connection.RequestReceived += Connection_RequestReceived;
            // When the app closes the service, ExitThread is posted through dgif's BeginInvoke, so
            // that Application.Run below ends and Main stops the tracker parts.
            connection.ServiceClosed += (sender, args) => dgif.BeginInvoke(new Action(Application.ExitThread));
            // Blocks Main until the connection opens. On any status other than Success, Main
            // returns without starting the tracker handler or a message loop.
            var status = connection.OpenAsync().AsTask().Result;
            Console.WriteLine("App Service connection: " + status);
            if (status != AppServiceConnectionStatus.Success) return;

            externalTrackerHandler.Start();
            Application.Run();
            externalTrackerHandler.Stop();
            frameAcquirer?.Stop();
        }

        /// <summary>
        /// Clicks at the pointer, shows the click feedback there and tells the app the simulated
        /// click has ended.
        /// </summary>
        public static void PerformClick(string command, string source)
        {
            // The pointer is read once, so the click, the delayed release and the feedback all use
            // this point even if the pointer moves.
            var point = Cursor.Position;
            Console.WriteLine(source + ": " + command + " at " + point);
            switch (command)
            {
                // A down flag and an up flag in one mouse_event call make a single click;
                // doubleClick sends two such calls back to back.
                case "leftClick":
                    NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTDOWN | NativeMethods.MOUSEEVENTF_LEFTUP, point.X, point.Y, 0, IntPtr.Zero);
                    break;
                case "doubleClick":
                    NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTDOWN | NativeMethods.MOUSEEVENTF_LEFTUP, point.X, point.Y, 0, IntPtr.Zero);
                    NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTDOWN | NativeMethods.MOUSEEVENTF_LEFTUP, point.X, point.Y, 0, IntPtr.Zero);
                    break;
                case "rightClick":
                    NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_RIGHTDOWN | NativeMethods.MOUSEEVENTF_RIGHTUP, point.X, point.Y, 0, IntPtr.Zero);
                    break;
                // The button is held for 1000 ms; the release runs as a thread-pool continuation
                // while this method returns at once.
                case "leftLongClick":
                    NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTDOWN, point.X, point.Y, 0, IntPtr.Zero);
                    Task.Delay(1000).ContinueWith(t => NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTUP, point.X, point.Y, 0, IntPtr.Zero));
                    break;
            }
            // An unknown command sends no mouse event but still shows the feedback and reports a
            // click. The feedback form is created through dgif's BeginInvoke.
            dgif.BeginInvoke(new Action(() => new VisualClickFeedback(point).Show()));
            connection?.SendMessageAsync(new ValueSet { { "data", "simulatedClick" } });
        }

        /// <summary>
        /// Every request gets a response, sent at the end. A missing key, including a missing
        /// action, or a value of the wrong type throws; the error is logged and the response
        /// carries whatever fields were set before. An action that matches no case gets an empty
        /// response.
        /// </summary>
        private static void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var message = args.Request.Message;
            var response = new ValueSet();
            try
            {
                switch (message["action"] as string)
                {
                    case "SetIsPlayerInConsoleApp":
                        IsMatrixPlayer = (bool)message["isPlayer"];
                        // MillMouse is reconciled only when the app uses an interaction eye
                        // tracker; otherwise only the player flag changes.
                        if ((bool)message["isInteractionEyetracker"]) MillMouse.UpdateRulingCondition();
                        break;
                    case "SetIsComputerControlGrid":
                        IsComputerControlGrid = (bool)message["value"];
                        break;
                    case "SetEyetrackerSetCursorPos":
                        externalTrackerHandler.IsSetCursorPos = (bool)message["value"];
                        break;
                    case "SetEyeTrackerPluginCellSelectedCommand":
                        autoClick.EyeTrackerPluginCellSelectedCommand = (string)message["key"];
                        autoClick.IsETCommandLooping = (bool)message["executeInLoop"];
                        // The cell's command starts a new dwell at the pointer: the last click's dwell, kept until the
                        // pointer leaves it, ends here.
                        autoClick.AbortAutoClick(Cursor.Position.X, Cursor.Position.Y);
                        break;
                    case "AbortAutoClickCommand":
                        autoClick.IsETCommandLooping = false;
                        autoClick.ResetEyeTrackerPluginCommand();
                        // Unlike the cell command above, this ends the dwell at AutoClick's own
                        // tracked point rather than at the system cursor.
                        autoClick.AbortAutoClick(autoClick.CurrentCursorPoint.X, autoClick.CurrentCursorPoint.Y);
                        break;
                    case "UpdateMillMouseRulingCondition":
                        // The flag is set before UpdateRulingCondition, which reads it.
                        MillMouse.SettingsOpenedFromPlayer = (bool)message["IsSettingsOpenedFromPlayer"];
                        MillMouse.UpdateRulingCondition();
                        break;
                    case "UpdateSettings":
                        ApplySettings(message);
                        break;
                    case "SetMatrixWindowSizeAndPosition":
                        AppSizeChecker.UWPSize = new Size((int)message["MatrixWidth"], (int)message["MatrixHeight"]);
                        AppSizeChecker.UWPOffset = new Point((int)message["MatrixOffsetX"], (int)message["MatrixOffsetY"]);
                        // resizeDone is set before the handle lookup, so it is still sent as true
                        // if GetProcessById throws for a process that has ended.
                        response["resizeDone"] = true;
                        MatrixUWPHandle = Process.GetProcessById((int)message["processID"]).MainWindowHandle;
                        break;
                    case "StartTracking":
                        // The app starts tracking again whenever the tracker or its settings change.
                        StopTracking();
                        // Dpi sizes AppSizeChecker's title-bar strip.
                        eyeTrackerHelper.Dpi = (int)message["dpi"];
                        if ((string)message["selectedEyeTracker"] == "LorvitixV3")
                            LorvitixTracker.Start(message["eyeTrackerCode"] as string, message["userCalibrationPath"] as string);
                        else
                        {
                            // The first (and here only) tracker device.
                            frameAcquirer = new FrameAcquirer(0);
                            // The event only tells the app that pupil data is ready; no values are
                            // sent.
                            frameAcquirer.PupilsDataReady += (s, e) => connection.SendMessageAsync(new ValueSet { { "data", "pupils" } });
                            frameAcquirer.Start();
                        }
                        // The whole StartTracking message goes through ApplySettings, so any of
                        // its keys that name no AutoClick property also reach
                        // LorvitixTracker.ApplySetting.
                        ApplySettings(message);
                        // The mouse-movement thread starts last, after the tracker and the
                        // settings are in place; StopTracking stops it.
                        autoClick.StartThreadTrackMouseMovements();
                        break;
                    case "stop":
                        StopTracking();
                        break;
                    case "StartCalibration":
                        LorvitixTracker.StartCalibration((int)message["tn"], (int)message["td"]);
                        break;
                    case "stopCalib":
                        EvriRex.LorvitixSDKv3.StopCalibration();
                        break;
                    case "SendEyeTrackerImgData":
                        LorvitixTracker.SendImages = (bool)message["value"];
                        break;
                    case "AskImgWithSize":
                        LorvitixTracker.SetImageSize((int)message["width"], (int)message["height"]);
                        break;
                    case "checkUirt":
                        response["presence"] = UUIRTDrv.IsPresent;
                        break;
                    case "acquireUirt":
                        // A null result from LearnIR is sent as an empty string.
                        response["code"] = UUIRTDrv.LearnIR(LearnTimeoutMs) ?? "";
                        break;
                    case "transmitUirt":
                        UUIRTDrv.TransmitIR((string)message["code"], Emitter.All.GetZoneForEmitter());
                        break;
                    case "CreateDPhoneLink":
                        phoneLink = new DPhoneLink();
                        break;
                    case "DPhoneLink":
                        // Each key present runs its step, in this order; until CreateDPhoneLink
                        // has run, none of them does anything.
                        if (message.ContainsKey("AcceptCall")) phoneLink?.CallCenterApp.Phone.AcceptCall();
                        if (message.ContainsKey("EndCall")) phoneLink?.CallCenterApp.Phone.EndCall();
                        if (message.ContainsKey("Call")) phoneLink?.Call((string)message["Call"]);
                        break;
                    case "IsCurrentlyInCall":
                        // False while no phone link exists.
                        response["isInCall"] = phoneLink != null && phoneLink.IsCallInProgress();
                        break;
                    case "UnminimizeMatrix":
                        NativeMethods.UnMinimizeApp("Matrix");
                        response["UnminimizeMatrixDone"] = true;
                        break;
                    case "InjectShortcutUsingSendKeys":
                        response["status"] = SendKeysTo((string)message["keys"]);
                        break;
                    case "RunFile":
                        Process.Start((string)message["filePath"], (string)message["param"]);
                        break;
                    case "RunBrowser":
                        // The shell opens an address in the default browser.
                        Process.Start("explorer.exe", (string)message["website"]);
                        break;
                    case "copy":
                        // An existing destination file is overwritten.
                        File.Copy((string)message["file"], (string)message["dest"], true);
                        break;
                    case "UnzipAndRunExecutable":
                        try
                        {
                            UnzipAndRun((string)message["zipFilePath"], (string)message["exeFilePath"], (string)message["arasaacDirectoryPath"]);
                        }
                        catch (Exception e)
                        {
                            // An archive that cannot be read or a program that cannot run ends as a program that failed:
                            // the app is told the error's code.
                            Console.WriteLine(e.Message);
                            SendExitCode(e.HResult);
                        }
                        break;
                    case "FocusOnMainWindow":
                        NativeMethods.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
                        break;
                    case "SetMatrixInForegroundUsingClick":
                        // A click at the pointer, over the app, brings the app to the front.
                        if ((bool)message["forcedPerformClick"] || NativeMethods.GetForegroundWindow() != MatrixUWPHandle)
                            NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_LEFTDOWN | NativeMethods.MOUSEEVENTF_LEFTUP, Cursor.Position.X, Cursor.Position.Y, 0, IntPtr.Zero);
                        response["SetMatrixInForegroundDone"] = true;
                        break;
                    case "MaximizeForegroundApp":
                        NativeMethods.ShowWindow(NativeMethods.GetForegroundWindow(), SW_MAXIMIZE);
                        break;
                    case "AdaptSize":
                        NativeMethods.MoveWindow(NativeMethods.GetForegroundWindow(), (int)message["appOffsetX"], (int)message["appOffsetY"], (int)message["appWidth"], (int)message["appHeight"], true);
                        break;
                    case "volumeControl":
                        if (message.ContainsKey("muteValue")) NativeMethods.Muted = !NativeMethods.Muted;
                        else NativeMethods.MasterVolume = Step(NativeMethods.MasterVolume, message);
                        // The reported level is 0 while muted, whatever MasterVolume holds.
                        response["CurrentVolume"] = NativeMethods.Muted ? 0 : NativeMethods.MasterVolume;
                        break;
                    case "getSoundVolumePercentage":
                        response["percentage"] = NativeMethods.Muted ? 0 : NativeMethods.MasterVolume;
                        break;
                    case "brightnessControl":
                        NativeMethods.Brightness = Step(NativeMethods.Brightness, message);
                        response["CurrentBrightness"] = NativeMethods.Brightness;
                        break;
                    case "getBrightnessPercentage":
                        response["percentage"] = NativeMethods.Brightness;
                        break;
                    case "devicePowerControl":
                        // The presence of the restart key chooses restart; any other call shuts
                        // down.
                        NativeMethods.ExitWindows(message.ContainsKey("restart") ? "restart" : "shutdown");
                        break;
                    case "StartOllamaServer":
                    case "StopOllamaServer":
                    case "StopModel":
                    case "AddLoopbackExemption":
                        // The Ollama server and Windows' network isolation tool are not on this machine.
                        response[(string)message["action"] + "Done"] = false;
                        break;
                    case "InstallExe":
                    case "installEcoFix":
                    case "OpenWindowsKeyboard":
                    case "routeTTS":
                    case "WhatsAppAddSelectedAttachment":
                    case "CalibrateWithIntelligaze":
                    case "ShowIntelligazeStatusWindow":
                    case "HideIntelligazeStatusWindow":
                    case "ShowIntelligazeMainMenu":
                        // Windows programs (installers, the on-screen keyboard, the virtual audio
                        // cable, WhatsApp, the IntelliGaze software) are not on this machine.
                        response["status"] = false;
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // The response is sent without awaiting; the handler returns as soon as the send has
            // started.
            args.Request.SendResponseAsync(response);
        }

        /// <summary>Stops the tracker and the mouse-movement thread that StartTracking started.</summary>
        private static void StopTracking()
        {
            // frameAcquirer is cleared so that Main's final Stop call does not stop it a second
            // time.
            frameAcquirer?.Stop();
            frameAcquirer = null;
            // The SDK is stopped only if it reports running, so a second StopTracking, or one
            // before any start, skips this step.
            if (EvriRex.LorvitixSDKv3.Running) EvriRex.LorvitixSDKv3.StopEyeTracker();
            autoClick.StopThreadTrackMouseMovements();
        }

        /// <summary>
        /// Settings that name an AutoClick property set it; the mouse program takes the smoothness
        /// and the eyes to track, the tracker its settings. StartTracking names the tracker's
        /// settings in lower case ("smoothness", "selectedTrackingEyes"), UpdateSettings as the
        /// app's properties ("Smoothness", "SelectedTrackingEyes").
        /// </summary>
        private static void ApplySettings(ValueSet settings)
        {
            foreach (var setting in settings)
            {
                var property = typeof(AutoClick).GetProperty(setting.Key);
                // Convert.ChangeType turns the message's value into the property's type, for
                // example an int 3 into 3.0 for a double property. A value it cannot convert
                // throws and ends the loop, leaving later settings unapplied.
                if (property != null) property.SetValue(autoClick, Convert.ChangeType(setting.Value, property.PropertyType));
                else if (setting.Key.Equals("Smoothness", StringComparison.OrdinalIgnoreCase)) MillMouse.SetSmoothness((int)setting.Value);
                else if (setting.Key.Equals("SelectedTrackingEyes", StringComparison.OrdinalIgnoreCase)) MillMouse.SetEyesToTrack((int)setting.Value);
                // Every key that names no AutoClick property reaches the tracker here too,
                // including Smoothness and SelectedTrackingEyes after MillMouse has taken them.
                if (property == null) LorvitixTracker.ApplySetting(setting.Key, setting.Value);
            }
            // Recomputed after the loop because PcControlAutoclickDurationSeconds may have just
            // changed; the value is converted from seconds to milliseconds.
            autoClick.OcularTimerSelection.Interval = autoClick.PcControlAutoclickDurationSeconds * 1000;
        }

        /// <summary>
        /// The app's keys in SendKeys' form: its modifier names ({CTRL}, {SHIFT}, {ALT}) become
        /// SendKeys' signs; true once they are sent.
        /// </summary>
        private static bool SendKeysTo(string keys)
        {
            try
            {
                // "{CTRL}c" becomes "^c". Exceptions other than ArgumentException pass to the
                // request handler, which logs them and leaves the status unset.
                SendKeys.SendWait(keys.Replace("{CTRL}", "^").Replace("{SHIFT}", "+").Replace("{ALT}", "%"));
                return true;
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>A level in percent moved by the step the message names (increaseValue, decreaseValue).</summary>
        private static int Step(int level, ValueSet message)
        {
            if (message.ContainsKey("increaseValue")) level += (int)message["increaseValue"];
            if (message.ContainsKey("decreaseValue")) level -= (int)message["decreaseValue"];
            // Clamped to 0–100: 95 with increaseValue 10 gives 105, which is returned as 100. When
            // both keys are present, both steps apply before clamping.
            return Math.Max(0, Math.Min(100, level));
        }

        /// <summary>
        /// Unpacks the archive into the folder and runs the program it holds there; the app is told
        /// the program's exit code when it ends.
        /// </summary>
        private static void UnzipAndRun(string zipFilePath, string exeFilePath, string directory)
        {
            // Entries with an empty Name are folder entries and are skipped. Each file's folders
            // are created, and existing files are overwritten.
            using (var archive = ZipFile.OpenRead(zipFilePath))
                foreach (var entry in archive.Entries.Where(entry => entry.Name != ""))
                {
                    var path = Path.Combine(directory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            // Runs with the unpack folder as its working directory. This method returns right
            // after starting; the Exited handler reports the exit code later.
            var program = Process.Start(new ProcessStartInfo(exeFilePath) { WorkingDirectory = directory });
            program.EnableRaisingEvents = true;
            program.Exited += (sender, e) => SendExitCode(program.ExitCode);
        }

        /// <summary>
        /// Reports AppExited with the code; it carries both a program's exit code and an
        /// exception's HResult.
        /// </summary>
        private static void SendExitCode(int exitCode) => connection.SendMessageAsync(new ValueSet { { "data", "AppExited" }, { "exitCode", exitCode } });
    }
}
