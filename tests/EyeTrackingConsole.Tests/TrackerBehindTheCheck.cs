using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EvriRex;
using EyeTrackingConsole;
using GlintPupilAnalyzer.Tests;

/// <summary>
/// The console as the app's tests start it, behind the tracker-code check (which refuses every code
/// here): the facade's acquisition is started as a start with an accepted code leaves it (both eyes
/// tracked), on a camera (CAMERA_FRAMES) that sees two eyes looking at each calibration target the
/// facade shows.
/// </summary>
public static class TrackerBehindTheCheck
{
    static readonly string folder = Path.Combine(Path.GetTempPath(), "eyes-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The camera's 1280x720 sensor sees the eyes, drawn twice their size in its upper part, with
    /// the pupils turned towards the screen point (up to 7 image pixels across, 5 down, from the
    /// centre) and trembling by a pixel from frame to frame; the pictures are replaced whole.
    /// </summary>
    static void LookAt(Point screen)
    {
        var size = Screen.PrimaryScreen.Bounds.Size;
        var gaze = new Size((screen.X - size.Width / 2) * 14 / size.Width, (screen.Y - size.Height / 2) * 10 / size.Height);
        var tremor = new[] { new Size(0, 0), new Size(0, 1), new Size(1, 1), new Size(1, 0) };
        for (int i = 0; i < tremor.Length; i++)
        {
            var picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
            using (var sensor = new Bitmap(1280, 720))
            using (var g = Graphics.FromImage(sensor))
            using (var eyes = EyeImage.Bitmap(EyeImage.Frame(0, gaze + tremor[i], EyeImage.LeftEye, EyeImage.RightEye)))
            {
                g.Clear(Color.FromArgb(150, 150, 150));
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(eyes, 0, 0, 1280, 480);
                sensor.Save(picture, ImageFormat.Bmp);
            }
            var shown = Path.Combine(folder, "eyes" + i + ".bmp");
            if (File.Exists(shown)) File.Replace(picture, shown, null);
            else File.Move(picture, shown);
        }
    }

    [STAThread]
    public static void Main()
    {
        Directory.CreateDirectory(folder);
        LookAt(new Point(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2));
        Environment.SetEnvironmentVariable("CAMERA_FRAMES", folder);
        LorvitixSDKv3.MoveTarget += LookAt;
        typeof(LorvitixSDKv3).GetMethod("StartAcquisition", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Screen.PrimaryScreen.Bounds.Size, 96 });
        LorvitixSDKv3.IsLicensed = true;
        LorvitixSDKv3.EyesToTrack = EyeToBeUsed.Both;
        Program.Main();
    }
}
