/*
 * Controls an external mouse program that runs as the process named mm. It keeps a dictionary of
 * wanted settings, writes them into the program's INI file under the user's application data
 * folder, and starts or stops the process. Each setter stores a value and calls
 * ApplyMillMouseSettings, which stops a running process, rewrites the file and starts it again.
 * EvalRulingCondition, built from Program.IsMatrixPlayer and SettingsOpenedFromPlayer, gates all
 * of this. While it holds, the process is kept stopped, settings stay in memory and a start
 * request waits in millMouseNeedsToStart until UpdateRulingCondition runs with the condition
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Windows.Foundation.Collections;

namespace EyeTrackingConsole
{
    class MillMouse
    {
        /// <summary>
        /// Set from the app's UpdateMillMouseRulingCondition message; true makes
        /// EvalRulingCondition hold, so the process is kept stopped.
        /// </summary>
        public static bool SettingsOpenedFromPlayer = false;

        /// <summary>
        /// Brings the process in line with the ruling condition: when it holds, a running process
        /// is killed. When it is clear, the stored settings are written first, restarting the
        /// process if it was running, and then the process is started if it is absent.
        /// </summary>
        public static void UpdateRulingCondition()
        {
            var ruling = EvalRulingCondition();
            if (ruling)
            {
                //kill if running
                if (IsMillMouseRunning()) StopMillMouse();
            }
            else
            {
                //if not running start and vice versa. 
                ApplyMillMouseSettings(currentMillMouseSettings);

                if (!IsMillMouseRunning())
                {
                    StartMillMouse();
                }

                // A start deferred while the condition held is run here. If the process is already
                // running, StartMillMouse only waits for focus loss, calls UnMinimizeApp for
                // Matrix and clears the flag.
                if (millMouseNeedsToStart)
                {
                    StartMillMouse();
                }


            }
        }

        /// <summary>
        /// Writes settings only while the ruling condition is clear; otherwise nothing happens and
        /// the values wait in currentMillMouseSettings for a later call. The running state is read
        /// before writing, so a running process is stopped around the rewrite and restarted after
        /// it, and a stopped one stays stopped.
        /// </summary>
        private static void ApplyMillMouseSettings(Dictionary<MillMouseSetting, string> settings)
        {
            var ruling = EvalRulingCondition();

            if (ruling)
            {
            }
            else
            {
                //kill mill mouse if running
                var wasRunning = IsMillMouseRunning();
                if (wasRunning) StopMillMouse();

                SetMillMouseSettings(settings);

                //start mill mouse if was running before
                if (wasRunning) StartMillMouse();

            }

        }


        /// <summary>
        /// Merges into the existing file instead of replacing it. The file is read, each setting's
        /// section and key come from its enum attribute, missing sections are created, and the
        /// whole map is written back. Lines the reader skips, such as comments, blank lines and
        /// keys before any section, are not written back.
        /// </summary>
        private static void SetMillMouseSettings(Dictionary<MillMouseSetting, string> settings)
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filePath = Path.Combine(appDataPath, "Mill Mouse", "mm.ini");

            Dictionary<string, Dictionary<string, string>> iniData = readIniFile(filePath);

            foreach (KeyValuePair<MillMouseSetting, string> setting in settings)
            {
                (string Section, string Key) = getSettingInfo(setting.Key);

                // Sections compare ignoring case, as in the reader, so a "settings" header in the
                // file and SETTINGS here are one section.
                if (!iniData.ContainsKey(Section))
                {
                    iniData[Section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }

                // Both branches store the value. A key already in the file in another letter case
                // keeps its stored spelling, because the indexer replaces only the value.
                if (!iniData[Section].ContainsKey(Key))
                {
                    iniData[Section].Add(Key, setting.Value);
                }
                else
                {
                    iniData[Section][Key] = setting.Value;
                }
            }

            WriteIniFile(filePath, iniData);
        }

        /// <summary>
        /// Each member names one INI entry, a section and a key, through its SettingInfo attribute.
        /// The same key can appear in several sections, as INPUT_TYPE does in SETTINGS, EYE_CLOSE
        /// and SP_RECO, and the section tells them apart. getSettingInfo reads the first attribute,
        /// so every member needs one to be written.
        /// </summary>
        public enum MillMouseSetting
        {
            [SettingInfo("SETTINGS", "INPUT_TYPE")]
            InputType,
            [SettingInfo("SETTINGS", "INPUT_LIST")]
            InputList,
            [SettingInfo("SETTINGS", "INPUT_LIST2")]
            InputList2,
            [SettingInfo("SETTINGS", "INPUT_LIST3")]
            InputList3,
            [SettingInfo("SETTINGS", "INPUT_LIST4")]
            InputList4,
            [SettingInfo("SETTINGS", "SUB_TYPE")]
            SubType,
            [SettingInfo("SETTINGS", "MAGNIFIER")]
            Magnifier,
            [SettingInfo("SETTINGS", "GAZE_TRACE")]
            GazeTrace,
            [SettingInfo("SETTINGS", "COLLAPSE")]
            Collapse,
            [SettingInfo("SETTINGS", "VK_DRAG")]
            VkDrag,
            [SettingInfo("SETTINGS", "INPUT_SPEED")]
            InputSpeed,
            [SettingInfo("SETTINGS", "MOVE_SPEED")]
            MoveSpeed,
            [SettingInfo("SETTINGS", "SCROLL")]
            Scroll,
            [SettingInfo("SETTINGS", "INPUT_METHOD")]
            InputMethod,
            [SettingInfo("SETTINGS", "MOVE_METHOD")]
            MoveMethod,
            [SettingInfo("SETTINGS", "EYE_TO_USE")]
            EyeToUse,
            [SettingInfo("SETTINGS", "TRACK_TARGET")]
            TrackTarget,
            [SettingInfo("SETTINGS", "VMC_PORT")]
            VmcPort,
            [SettingInfo("SETTINGS", "JOY_INPUT_TYPE")]
            JoyInputType,
            [SettingInfo("SETTINGS", "PAUSE_WHEN")]
            PauseWhen,
            [SettingInfo("SETTINGS", "CLICK_SOUND")]
            ClickSound,
            [SettingInfo("SETTINGS", "CLICK_SOUND_PATH")]
            ClickSoundPath,
            [SettingInfo("SETTINGS", "VOICE")]
            Voice,
            [SettingInfo("SETTINGS", "CLICK_VOICE")]
            ClickVoice,
            [SettingInfo("SETTINGS", "KEYBOARD_TYPE")]
            KeyboardType,
            [SettingInfo("SETTINGS", "ZOOM_INCREMENT")]
            ZoomIncrement,
            [SettingInfo("SETTINGS", "ALWAYS_ON_TOP")]
            AlwaysOnTop,
            [SettingInfo("SETTINGS", "VERTICAL")]
            Vertical,
            [SettingInfo("SETTINGS", "WINDOW_POS")]
            WindowPos,
            [SettingInfo("SETTINGS", "AUTO_HIDE")]
            AutoHide,
            [SettingInfo("SETTINGS", "WINDOW_MAX_WIDTH")]
            WindowMaxWidth,
            [SettingInfo("SETTINGS", "WINDOW_MAX_HEIGHT")]
            WindowMaxHeight,
            [SettingInfo("SETTINGS", "MOVE_POINTER")]
            MovePointer,
            [SettingInfo("SETTINGS", "CALIBRATION_TYPE")]
            CalibrationType,
            [SettingInfo("SETTINGS", "TRANSPARENT")]
            Transparent,
            [SettingInfo("SETTINGS", "COLOR_TYPE")]
            ColorType,
            [SettingInfo("SETTINGS", "QUIT_TOBII_APP")]
            QuitTobiiApp,
            [SettingInfo("SETTINGS", "STARTUP_MODE")]
            StartupMode,
            [SettingInfo("EYE_CLOSE", "INPUT_TYPE")]
            EyeClose_InputType,
            [SettingInfo("EYE_CLOSE", "INPUT_SPEED")]
            EyeClose_InputSpeed,
            [SettingInfo("SHORTCUTS", "HOTKEY1.KEY")]
            Hotkey1_Key,
            [SettingInfo("SHORTCUTS", "KEY3")]
            Key3,
            [SettingInfo("SHORTCUTS", "KEY4")]
            Key4,
            [SettingInfo("SHORTCUTS", "KEY6")]
            Key6,
            [SettingInfo("SHORTCUTS", "KEY11")]
            Key11,
            [SettingInfo("SHORTCUTS", "KEY12")]
            Key12,
            [SettingInfo("SHORTCUTS", "KEY7")]
            Key7,
            [SettingInfo("SHORTCUTS", "KEY5")]
            Key5,
            [SettingInfo("SHORTCUTS", "KEY10")]
            Key10,
            [SettingInfo("SHORTCUTS", "KEY9")]
            Key9,
            [SettingInfo("SHORTCUTS", "KEY15")]
            Key15,
            [SettingInfo("SHORTCUTS", "KEY16")]
            Key16,
            [SettingInfo("SHORTCUTS", "KEY14")]
            Key14,
            [SettingInfo("SHORTCUTS", "KEY13")]
            Key13,
            [SettingInfo("SHORTCUTS", "KEY8")]
            Key8,
            [SettingInfo("SHORTCUTS", "KEY18")]
            Key18,
            [SettingInfo("SHORTCUTS", "KEY17")]
            Key17,
            [SettingInfo("SHORTCUTS", "KEY19")]
            Key19,
            [SettingInfo("SHORTCUTS", "KEY20")]
            Key20,
            [SettingInfo("SHORTCUTS", "KEY1")]
            Key1,
            [SettingInfo("SHORTCUTS", "KEY2")]
            Key2,
            [SettingInfo("SHORTCUTS_SIMPLE", "SEPARATE1.KEY")]
            Separate1_Key,
            [SettingInfo("SHORTCUTS_SIMPLE", "SEPARATE1.X")]
            Separate1_X,
            [SettingInfo("SHORTCUTS_SIMPLE", "SEPARATE1.Y")]
            Separate1_Y,
            [SettingInfo("SHORTCUTS_SIMPLE", "SEPARATE1.WIDTH")]
            Separate1_Width,
            [SettingInfo("SHORTCUTS_SIMPLE", "SEPARATE1.HEIGHT")]
            Separate1_Height,
            [SettingInfo("SP_RECO", "SP_RECO")]
            SpReco,
            [SettingInfo("SP_RECO", "INPUT_TYPE")]
            SpReco_InputType,
        }

        /// <summary>
        /// Limited to fields because enum members are fields, which is where getSettingInfo looks
        /// for it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class SettingInfoAttribute : Attribute
        {
            public string Section { get; }
            public string Key { get; }

            public SettingInfoAttribute(string section, string key)
            {
                Section = section;
                Key = key;
            }
        }

        /// <summary>
        /// String values for INPUT_METHOD, passed through SetInputMethod; HandledByMatrix is the
        /// value DefaultSettings starts with.
        /// </summary>
        public static class MillMouseSettingInputMethod
        {
            public const string HandledByMatrix = "520";
            public const string BlinkEyeToClick = "9";
            public const string ClickOnStareHandledByMillMouse = "10";
        }

        /// <summary>
        /// The wanted settings, kept across calls. Setters add or replace entries, and each apply
        /// writes the whole dictionary. A value set once is therefore written again on every later
        /// apply, until ResetSettingsToDefault replaces the dictionary.
        /// </summary>
        static Dictionary<MillMouseSetting, string> currentMillMouseSettings = DefaultSettings();
        /// <summary>
        /// Set when a start is asked while the ruling condition holds. UpdateRulingCondition then
        /// starts the process once the condition clears, and a start that reaches the end of its
        /// launch steps clears the flag.
        /// </summary>
        private static bool millMouseNeedsToStart = false;

        /// <summary>
        /// Makes the first launch by this process overwrite the stored values with the defaults;
        /// later launches keep whatever the setters stored.
        /// </summary>
        private static bool settingsInitialized = false;
        /// <summary>
        /// Only four entries; any key not listed here keeps the value it already has in the file
        /// when the file is rewritten.
        /// </summary>
        private static Dictionary<MillMouseSetting, string> DefaultSettings()
        {
            return new Dictionary<MillMouseSetting, string>
            {
                { MillMouseSetting.AlwaysOnTop, "0" },
                { MillMouseSetting.StartupMode, "0" },
                { MillMouseSetting.AutoHide, "1" },
                { MillMouseSetting.InputMethod, MillMouseSettingInputMethod.HandledByMatrix },
            };
        }

        /// <summary>
        /// Drops every value set so far, then writes the defaults through the normal apply path.
        /// </summary>
        private static void ResetSettingsToDefault()
        {
            currentMillMouseSettings = DefaultSettings();
            ApplyMillMouseSettings(currentMillMouseSettings);
        }

        public static void SetEyesToTrack(int eyesToUse)
        {
            currentMillMouseSettings[MillMouseSetting.EyeToUse] = eyesToUse.ToString();
            ApplyMillMouseSettings(currentMillMouseSettings);
        }

        /// <summary>
        /// Stored under EYE_CLOSE's INPUT_SPEED as plain integer text.
        /// </summary>
        public static void SetEyesBlinkClickSpeed(int closeOpenEyeIntervall)
        {
            currentMillMouseSettings[MillMouseSetting.EyeClose_InputSpeed] = closeOpenEyeIntervall.ToString();
            ApplyMillMouseSettings(currentMillMouseSettings);
        }

        /// <summary>
        /// Maps the app's smoothness onto the MOVE_SPEED range: 1 gives -5 and 200 gives 5. 100
        /// gives 99 / 199 * 10 - 5 ≈ -0.03, rounded to 0, and 150 gives about 2.49, rounded to 2.
        /// Values outside 1 to 200 give results outside -5 to 5.
        /// </summary>
        public static void SetSmoothness(int smoothness)
        {

            double normalized = (smoothness - 1) / 199.0; // normalize to [0, 1]
            double scaled = normalized * 10 - 5; // scale to [-5, 5]

            int result = (int)Math.Round(scaled, MidpointRounding.AwayFromZero);

            currentMillMouseSettings[MillMouseSetting.MoveSpeed] = result.ToString();
            ApplyMillMouseSettings(currentMillMouseSettings);
        }

        /// <summary>
        /// The value is stored as given, without checking it against MillMouseSettingInputMethod's
        /// constants.
        /// </summary>
        public static void SetInputMethod(string MillMouseSettingInputMethodValue)
        {
            currentMillMouseSettings[MillMouseSetting.InputMethod] = MillMouseSettingInputMethodValue;
            ApplyMillMouseSettings(currentMillMouseSettings);
        }

        /// <summary>
        /// Uses reflection: the member's name finds its field, and the field's first SettingInfo
        /// attribute gives the pair. A value that is not a named member, such as a cast integer,
        /// finds no member, and indexing memInfo[0] throws.
        /// </summary>
        private static (string Section, string Key) getSettingInfo(MillMouseSetting setting)
        {
            Type type = setting.GetType();
            MemberInfo[] memInfo = type.GetMember(setting.ToString());
            object[] attributes = memInfo[0].GetCustomAttributes(typeof(SettingInfoAttribute), false);
            SettingInfoAttribute settingInfoAttribute = (SettingInfoAttribute)attributes[0];
            return (settingInfoAttribute.Section, settingInfoAttribute.Key);
        }

        /// <summary>
        /// Reads the INI file into section → key → value maps, all comparing keys ignoring case. A
        /// missing file gives an empty map. Lines are trimmed, and blank lines and lines starting
        /// with ; or # are skipped.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> readIniFile(string filePath)
        {
            var iniData = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            if (!File.Exists(filePath))
            {
                return iniData;
            }

            string currentSection = null;

            foreach (var line in File.ReadLines(filePath))
            {
                string trimmedLine = line.Trim();

                // Skip empty lines and comments
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith(";") || trimmedLine.StartsWith("#"))
                {
                    continue;
                }

                // Check for section header
                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    // A header written as "[ SETTINGS ]" becomes SETTINGS. A repeated header
                    // reuses the existing section, so its keys merge.
                    currentSection = trimmedLine.Substring(1, trimmedLine.Length - 2).Trim();

                    if (!iniData.ContainsKey(currentSection))
                    {
                        iniData[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                }
                else
                {
                    // Parse key-value pair
                    int separatorIndex = trimmedLine.IndexOf('=');
                    // A line with no '=' (index -1) or with '=' first (index 0, an empty key) is
                    // dropped. For "A = b = c" the key is A and the value is "b = c", since only
                    // the first '=' splits.
                    if (separatorIndex > 0)
                    {
                        string key = trimmedLine.Substring(0, separatorIndex).Trim();
                        string value = trimmedLine.Substring(separatorIndex + 1).Trim();

                        // Pairs before the first section header have nowhere to go and are
                        // dropped; a key repeated within a section keeps its last value.
                        if (currentSection != null)
                        {
                            iniData[currentSection][key] = value;
                        }
                    }
                }
            }

            return iniData;
        }

        /// <summary>
        /// Rewrites the whole file from the map: a header for each section, its key=value lines,
        /// then a blank line. Comments, spacing around '=' and the original layout are not kept.
        /// </summary>
        private static void WriteIniFile(string filePath, Dictionary<string, Dictionary<string, string>> iniData)
        {
            // Clear the file content
            File.WriteAllText(filePath, string.Empty);

            using (StreamWriter writer = new StreamWriter(filePath, append: false))
            {
                foreach (var section in iniData)
                {
                    writer.WriteLine($"[{section.Key}]");
                    foreach (var pair in section.Value)
                    {
                        writer.WriteLine($"{pair.Key}={pair.Value}");
                    }
                    writer.WriteLine(); // Add an empty line after each section
                }
            }
        }


        /// <summary>
        /// Any process named mm counts, whoever started it.
        /// </summary>
        private static bool IsMillMouseRunning()
        {
            string processName = "mm";
            var runningProcesses = Process.GetProcessesByName(processName);
            return runningProcesses.Length > 0;
        }

        /// <summary>
        /// True when the app is not the player (IsMatrixPlayer false) or when settings were opened
        /// from the player; while it is true, this class keeps the process stopped.
        /// </summary>
        private static bool EvalRulingCondition()
        {
            return Program.IsMatrixPlayer == false || SettingsOpenedFromPlayer == true;
        }

        /// <summary>
        /// Launches the program through the shell, then waits for the window titled Matrix to lose
        /// focus and calls UnMinimizeApp for it. While the ruling condition holds, it only records
        /// the request. Errors are logged to the console, not thrown.
        /// </summary>
        public static void StartMillMouse()
        {
            var ruling = EvalRulingCondition();
            if (ruling)
            {
                //mm start will be asked when settings close
                millMouseNeedsToStart = true;
                return;
            }

            try
            {
                // Define process name and executable path
                string processName = "mm";
                string appPackageFamilyName = "Topolo-Z.MillMouse";
                string exePath = "C:\\Program Files\\Mill Mouse\\mm.exe";

                //find Matrix window handle
                var hWnd = Program.MatrixUWPHandle;
                if (hWnd == IntPtr.Zero)
                {
                    hWnd = NativeMethods.FindWindow(null, "Matrix");
                }

                // Check if the process is already running
                Process[] millmouse = Process.GetProcessesByName(processName);

                // The executable at its install path is the test that the program is installed;
                // the launch itself goes through the package's AppsFolder entry, not through this
                // path.
                if (millmouse.Length == 0)
                {
                    // Check if the file exists
                    if (!File.Exists(exePath)) return; //no mill mouse installed

                    // Reset settings to default only if they haven't been initialized
                    if (!settingsInitialized)
                    {
                        // ResetSettingsToDefault writes the defaults through
                        // ApplyMillMouseSettings. No process is running at this point, so that
                        // call does not start one itself.
                        ResetSettingsToDefault();
                        settingsInitialized = true;
                    }

                    // Start the process
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = $"shell:AppsFolder\\{appPackageFamilyName}",
                        UseShellExecute = false,
                        Verb = "runas"

                    };

                    // The returned process is the explorer.exe started to open the AppsFolder
                    // entry, so the status sent reflects that start.
                    Process process = Process.Start(psi);

                    if (process == null)
                    {
                        SendMillMouseRunningStatus(false);
                        Console.WriteLine("Failed to start Mill Mouse.");
                    }
                    else
                    {

                        SendMillMouseRunningStatus(true);
                        Console.WriteLine("Mill Mouse started successfully.");
                    }
                }
                else
                {
                    Console.WriteLine("Mill Mouse is already running.");
                }

                // Wait for focus change and bring Matrix back
                WaitForFocusLoss(hWnd);
                NativeMethods.UnMinimizeApp("Matrix");

                millMouseNeedsToStart = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error starting Mill Mouse: " + ex.Message);
            }
        }

        /// <summary>
        /// Polls the foreground window every 50 ms for up to 4000 ms, about 80 checks, and returns
        /// once it is neither hWnd nor zero; it blocks the calling thread while waiting. If hWnd is
        /// zero, any non-zero foreground window ends the wait at the first check.
        /// </summary>
        private static void WaitForFocusLoss(IntPtr hWnd)
        {
            Console.WriteLine("Waiting for Matrix application to lose focus...");

            int timeoutMs = 4000;
            int checkIntervalMs = 50;
            int elapsedTime = 0;

            while (elapsedTime < timeoutMs)
            {
                IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
                if (foregroundWindow != hWnd && foregroundWindow != IntPtr.Zero)
                {
                    Console.WriteLine("Matrix application has lost focus.");
                    return;
                }
                System.Threading.Thread.Sleep(checkIntervalMs);
                elapsedTime += checkIntervalMs;
            }

            Console.WriteLine("Timeout waiting for Matrix application to lose focus.");
        }

        /// <summary>
        /// Kills every process named mm and waits for each one to exit before reporting the program
        /// stopped; nothing is sent when none was running. An exception, for example from a process
        /// that cannot be killed, ends the loop and is only logged.
        /// </summary>
        public static void StopMillMouse()
        {

            try
            {
                // Define process name
                string processName = "mm";

                // Check if the process is already running
                Process[] millmouse = Process.GetProcessesByName(processName);

                if (millmouse.Length == 0)
                {
                    Console.WriteLine("Mill Mouse is not running.");
                }
                else
                {
                    // Terminate all instances of the process
                    foreach (Process p in millmouse)
                    {
                        p.Kill();
                        p.WaitForExit();
                    }
                    Console.WriteLine("Mill Mouse has been stopped.");

                    SendMillMouseRunningStatus(false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error stopping Mill Mouse: " + ex.Message);
            }
        }


        /// <summary>
        /// The send is not awaited, and nothing is sent while Program.connection is still null.
        /// </summary>
        private static void SendMillMouseRunningStatus(bool isRunning)
        {
            var message = new ValueSet
                {
                    { "data", "MillMouseRunningStatus" },
                    { "status", isRunning }
                };

            Program.connection?.SendMessageAsync(message);
        }

        /// <summary>
        /// Returns false when the executable is missing, when the start returns no process, or when
        /// anything throws. Otherwise it returns true, even if the configuration process never
        /// appeared.
        /// </summary>
        private static bool LaunchMillMouseCalibration()
        {
            try
            {
                var hWnd = Program.MatrixUWPHandle;
                if (hWnd == IntPtr.Zero)
                {
                    hWnd = NativeMethods.FindWindow(null, "Matrix");
                }
                // Show command 6 is sent before the executable is checked, so the window gets it
                // even when the check then fails.
                NativeMethods.ShowWindow(hWnd, 6);
                // Get the path to the Mill Mouse application
                string exePath = @"C:\Program Files\Mill Mouse\mm.exe";


                // Check if the file exists
                if (!File.Exists(exePath))
                    return false;

                // Create a ProcessStartInfo object to specify how to start the process
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = "eyegaze:calibrate:",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Normal
                };

                // Start the process
                using (Process process = Process.Start(startInfo))
                {
                    // Use a Stopwatch to track the elapsed time
                    if (process == null) return false;
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    Process configurationProcess = null;
                    // Wait for up to 6 seconds for Tobii.Configuration.exe to start 
                    while (stopwatch.Elapsed < TimeSpan.FromSeconds(6))
                    {
                        // Check if "Tobii.Configuration.exe" is running
                        Process[] processes = Process.GetProcessesByName("Tobii.Configuration");
                        if (processes.Length > 0)
                        {
                            configurationProcess = processes[0];
                            break;
                        }

                        // Sleep for a short interval before checking again
                        System.Threading.Thread.Sleep(500); // Check every 0.5s
                    }

                    // If the process exited between the poll and this check, the wait is skipped.
                    if (configurationProcess != null && !configurationProcess.HasExited)
                    {
                        // Wait for the process to exit
                        configurationProcess.WaitForExit();
                    }

                    // 3 is the value Program names SW_MAXIMIZE. The full-screen request goes over
                    // the tracker helper's connection, not over Program.connection.
                    NativeMethods.ShowWindow(hWnd, 3);
                    var message = new ValueSet();
                    message.Add("data", "SetFullscreen");
                    Program.eyeTrackerHelper.Connection?.SendMessageAsync(message);
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An unexpected error occurred: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// The launcher's true/false result is dropped, so callers learn nothing of a failure.
        /// </summary>
        public static void CalibrateTobii()
        {
            LaunchMillMouseCalibration();
        }


    }
}
