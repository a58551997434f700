/*
 * Drives the eye-tracking console end to end over its App Service connection, playing the app's
 * side. ConsoleFixture opens the App Service listener, starts Program.Main on a background thread
 * and waits for the console to connect. Tests then send action messages with Send, which blocks
 * for the reply. They watch the console through the data strings it sends back (queued in
 * Received), the calls logged by NativeMethods and UUIRTDrv, and Program's static fields. One
 * console serves every test in the class, so settings and Dpi carry over between tests, and each
 * test first sets what it relies on.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EyeTrackingConsole;
using UsbUirt;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

/// <summary>The app's side of the App Service connection, with the console started beside it.</summary>
public class ConsoleFixture : IDisposable
{
    public readonly AppServiceTriggerDetails Details;
    public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
    readonly TcpListener listener;

    public ConsoleFixture()
    {
        // Binding port 0 lets the system pick a free loopback port. Only its number is wanted, so
        // the probe is stopped at once and the number is passed on in MATRIX_APPSERVICE_PORT.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
        free.Stop();
        // A machine where the Mill Mouse program has never run: no settings of it in the user's configuration.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var activated = new TaskCompletionSource<AppServiceTriggerDetails>();
        // Runs when the console opens its connection: from then on every request the console sends
        // is queued by its data string, and the fixture's wait ends.
        listener = AppServiceConnection.Listen(args =>
        {
            var details = (AppServiceTriggerDetails)args.TaskInstance.TriggerDetails;
            details.AppServiceConnection.RequestReceived += (sender, e) => Received.Enqueue((string)e.Request.Message["data"]);
            activated.SetResult(details);
        });
        // A background thread, so the console never keeps the test process alive after the tests
        // end.
        new Thread(Program.Main) { IsBackground = true }.Start();
        // Allows 30 seconds for the console to start and connect before every test in the class
        // fails.
        Assert.True(activated.Task.Wait(30000), "the console did not connect");
        Details = activated.Task.Result;
    }

    public ValueSet Send(params (string Key, object Value)[] pairs)
    {
        var message = new ValueSet();
        foreach (var pair in pairs) message.Add(pair.Key, pair.Value);
        // Blocks on the reply and returns its message; the tests assert on the console's state
        // right after Send, relying on the request having been handled by then.
        return Details.AppServiceConnection.SendMessageAsync(message).AsTask().Result.Message;
    }

    public void Dispose() => listener.Stop();
}

public class ConsoleTests : IClassFixture<ConsoleFixture>
{
    readonly ConsoleFixture app;
    public ConsoleTests(ConsoleFixture app) { this.app = app; }

    static bool WaitFor(Func<bool> condition, int ms = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        // Polls every 20 ms and returns false once the time is up, leaving the failure to the
        // caller's assert.
        while (!condition()) { if (DateTime.Now > end) return false; Thread.Sleep(20); }
        return true;
    }

    [Fact]
    public void ConsoleStartsAndConnects()
    {
        Assert.Equal("EyeTrackingConsole", app.Details.Name);
        Assert.Equal(Package.Current.Id.FamilyName, app.Details.AppServiceConnection.PackageFamilyName);
        // The connection the console opened must be the same one its helper uses.
        Assert.Same(Program.connection, Program.eyeTrackerHelper.Connection);
    }

    [Fact]
    public void AppMessagesSwitchPlayerAndComputerControlGrid()
    {
        app.Send(("action", "SetIsPlayerInConsoleApp"), ("isPlayer", true), ("isInteractionEyetracker", false));
        app.Send(("action", "SetIsComputerControlGrid"), ("value", true));
        Assert.True(Program.IsMatrixPlayer && Program.IsComputerControlGrid);
        app.Send(("action", "SetIsPlayerInConsoleApp"), ("isPlayer", false), ("isInteractionEyetracker", false));
        app.Send(("action", "SetIsComputerControlGrid"), ("value", false));
        Assert.False(Program.IsMatrixPlayer || Program.IsComputerControlGrid);
    }

    [Fact]
    public void DwellClicksOnAStillPointerAndAbortsWhenItMoves()
    {
        // A dwell of a second: the pointer moves well within it, however slow the machine.
        app.Send(("action", "UpdateSettings"), ("PcControlAutoclickDurationSeconds", 1f));
        app.Send(("action", "UpdateSettings"), ("ZoomWithLens", false));
        app.Send(("action", "SetEyeTrackerPluginCellSelectedCommand"), ("key", "rightClick"), ("executeInLoop", false));
        var autoClick = Program.autoClick;

        // The pointer jumps 400 pixels within 100 ms, which should abort the dwell begun at (500,
        // 400); after 1.2 s, past the 1 s dwell, no mouse_event(18) call may have been made.
        autoClick.CheckDifferentPositionsAndStartAutoClickTimer(500, 400);
        Thread.Sleep(100);
        autoClick.CheckDifferentPositionsAndStartAutoClickTimer(900, 400);
        Thread.Sleep(1200);
        Assert.DoesNotContain("mouse_event(18)", NativeMethods.Calls);

        // A shift of only (5, 2) from (900, 400) is expected to count as a still pointer, so this
        // time the dwell runs and clicks.
        autoClick.CheckDifferentPositionsAndStartAutoClickTimer(905, 402);
        Assert.True(WaitFor(() => NativeMethods.Calls.Contains("mouse_event(18)")));
        Assert.True(WaitFor(() => app.Received.Contains("simulatedClick")));
        // The command is spent once the click is made (just after the click is sent).
        Assert.True(WaitFor(() => autoClick.EyeTrackerPluginCellSelectedCommand == ""));
    }

    [Fact]
    public void LensZoomsForItsTimeThenClicks()
    {
        app.Send(("action", "UpdateSettings"), ("PcControlAutoclickDurationSeconds", 0.2f));
        app.Send(("action", "UpdateSettings"), ("ZoomWithLens", true));
        app.Send(("action", "UpdateSettings"), ("DLensTimeInSecToStartZoom", 0.5f));
        app.Send(("action", "SetEyeTrackerPluginCellSelectedCommand"), ("key", "doubleClick"), ("executeInLoop", false));
        // Calls made before this test are skipped by counting from here.
        var calls = NativeMethods.Calls.Count;

        Program.autoClick.CheckDifferentPositionsAndStartAutoClickTimer(300, 300);
        // The same point twice starts the dwell; with ZoomWithLens on, the lens shows first, and
        // no call may be made while it is active.
        Program.autoClick.CheckDifferentPositionsAndStartAutoClickTimer(300, 300);
        Assert.True(WaitFor(() => Program.dlens.IsLensActive));
        Assert.Equal(calls, NativeMethods.Calls.Count);
        Assert.True(WaitFor(() => !Program.dlens.IsLensActive));
        // Once the lens closes, the doubleClick command is expected as exactly two mouse_event(06)
        // calls.
        Assert.Equal(new[] { "mouse_event(06)", "mouse_event(06)" }, NativeMethods.Calls.Skip(calls));
    }

    [Fact]
    public void ClickFeedbackShowsAtThePointAndFadesAway()
    {
        VisualClickFeedback feedback = null;
        // Created and shown inside Program.dgif.Invoke, so on the thread dgif runs on.
        Program.dgif.Invoke(new Action(() => { feedback = new VisualClickFeedback(new Point(100, 100)); feedback.Show(); }));
        Assert.True(feedback.Visible);
        // 83 is 17 above the clicked point's y of 100.
        Assert.Equal(83, feedback.Top);
        // Accepts either opacity above 0.5 or an already disposed form, so a fast fade can't fail
        // the test; the form must then dispose itself.
        Assert.True(WaitFor(() => feedback.Opacity > 0.5 || feedback.IsDisposed));
        Assert.True(WaitFor(() => feedback.IsDisposed));
    }

    [Fact]
    public void MouseProgramSettingsAreWrittenToItsIniFile()
    {
        // Lies under the XDG_CONFIG_HOME the fixture made for this run, so only this console can
        // have written it.
        var file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "Mill Mouse", "mm.ini");
        app.Send(("action", "SetIsPlayerInConsoleApp"), ("isPlayer", false), ("isInteractionEyetracker", false));
        app.Send(("action", "UpdateSettings"), ("Smoothness", 150));
        Assert.False(File.Exists(file)); // outside the player the mouse program is left alone
        // The file is read only after a switch into player mode with the interaction eye tracker
        // and back out again.
        app.Send(("action", "SetIsPlayerInConsoleApp"), ("isPlayer", true), ("isInteractionEyetracker", true));
        app.Send(("action", "SetIsPlayerInConsoleApp"), ("isPlayer", false), ("isInteractionEyetracker", false));

        var ini = File.ReadAllLines(file);
        Assert.Equal("[SETTINGS]", ini[0]);
        Assert.Contains("MOVE_SPEED=2", ini);
        Assert.Contains("INPUT_METHOD=520", ini);
    }

    [Fact]
    public void TrackerLoopSendsPupilDataUntilStopped()
    {
        app.Send(("action", "StartTracking"), ("selectedEyeTracker", "Eyetech"), ("dpi", 144), ("EyeTrackingSensitivity", 4), ("DLensTimeInSecToStartZoom", 1f));
        Assert.True(WaitFor(() => app.Received.Count(data => data == "pupils") >= 3));
        app.Send(("action", "stop"));
        // Gives messages already sent time to arrive; the count must then stay still for 300 ms,
        // which shows the loop has ended.
        Thread.Sleep(200);
        var count = app.Received.Count;
        Thread.Sleep(300);
        Assert.Equal(count, app.Received.Count);
        Assert.Equal(144, Program.eyeTrackerHelper.Dpi);
    }

    [Fact]
    public void TrackerStartWithARefusedCode_TellsTheAppTheCodeIsIncorrect()
    {
        app.Send(("action", "StartTracking"), ("selectedEyeTracker", "LorvitixV3"), ("dpi", 96), ("eyeTrackerCode", "4242"), ("userCalibrationPath", Path.GetTempPath()));
        Assert.True(WaitFor(() => app.Received.Contains("incorrectTrackerCode")));
        // The refused code must also leave the SDK not running.
        Assert.False(EvriRex.LorvitixSDKv3.Running);
        // Stops tracking so that later tests start from an idle console.
        app.Send(("action", "stop"));
    }

    [Fact]
    public void InfraredDeviceLearnsAndSendsACode()
    {
        Assert.True((bool)app.Send(("action", "checkUirt"))["presence"]);
        // acquireUirt blocks until a code is learned, so it runs on its own task while the test
        // transmits every 100 ms until learning ends.
        var learning = Task.Run(() => app.Send(("action", "acquireUirt")));
        while (!learning.Wait(100))
            app.Send(("action", "transmitUirt"), ("code", "0000 006D 0022"));
        Assert.Equal("0000 006D 0022", learning.Result["code"]);
        Assert.Contains(("0000 006D 0022", ""), UUIRTDrv.Transmitted);
    }

    [Fact]
    public void AppSizeCheckFollowsTheAppWindow()
    {
        var reply = app.Send(("action", "SetMatrixWindowSizeAndPosition"), ("processID", System.Diagnostics.Process.GetCurrentProcess().Id),
            ("MatrixHeight", 100), ("MatrixWidth", 200), ("MatrixOffsetY", 10), ("MatrixOffsetX", 20), ("WindowVisualState", "Maximized"));
        Assert.True((bool)reply["resizeDone"]);
        // The window covers x 20 to 220 and y 10 to 110 inclusive; (220, 110) is its corner, and
        // one pixel further right is outside.
        Assert.True(AppSizeChecker.IsInsideUWP(new Point(220, 110)));
        Assert.False(AppSizeChecker.IsInsideUWP(new Point(221, 110)));
        // Set because a tracker start may have left Dpi at 144 on the shared console. The expected
        // title-bar edge is worked at 96: y 42 is inside and y 43, 33 below the top at 10, is
        // outside.
        Program.eyeTrackerHelper.Dpi = 96;
        Assert.True(AppSizeChecker.IsInsideUWPTitleBar(new Point(20, 42)));
        Assert.False(AppSizeChecker.IsInsideUWPTitleBar(new Point(20, 43)));
    }
}
