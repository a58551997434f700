// Stand-in for a camera's sensor, shared by the camera SDK stand-ins: the frames are the image files of the folder the CAMERA_FRAMES setting names, as they are now (a changed folder is read again).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

internal sealed class FrameFolder
{
    public static string Folder => Environment.GetEnvironmentVariable("CAMERA_FRAMES");

    /// <summary>One camera is connected while the folder exists.</summary>
    public static bool Connected => !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

    public static string Name => Connected ? new DirectoryInfo(Folder).Name : null;

    List<byte[]> _frames = new List<byte[]>();
    DateTime _read;
    int _next;
    public int Width { get; private set; }
    public int Height { get; private set; }

    /// <summary>Opens the camera: reads every image of the folder as an 8-bit gray frame; throws when there is none.</summary>
    public FrameFolder()
    {
        Read();
        if (_frames.Count == 0) throw new IOException("No camera frames in '" + Folder + "'");
    }

    static DateTime LastChange(List<string> files) => files.Select(File.GetLastWriteTimeUtc).DefaultIfEmpty().Max();

    void Read()
    {
        var files = Connected ? Directory.GetFiles(Folder).OrderBy(f => f).ToList() : new List<string>();
        var frames = new List<byte[]>();
        _read = LastChange(files);
        foreach (var file in files)
        {
            Bitmap bmp;
            try { bmp = new Bitmap(file); } catch (ArgumentException) { continue; }
            using (bmp)
            {
                if (frames.Count == 0 && _frames.Count == 0) { Width = bmp.Width; Height = bmp.Height; }
                else if (bmp.Width != Width || bmp.Height != Height) continue;
                frames.Add(Gray(bmp));
            }
        }
        // A folder left with no image of the sensor's size keeps showing the last ones.
        if (frames.Count > 0) _frames = frames;
    }

    static byte[] Gray(Bitmap bmp)
    {
        var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        var row = new byte[data.Stride];
        var gray = new byte[bmp.Width * bmp.Height];
        for (int y = 0; y < bmp.Height; y++)
        {
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
            for (int x = 0; x < bmp.Width; x++)
                gray[y * bmp.Width + x] = (byte)((row[3 * x] + row[3 * x + 1] + row[3 * x + 2]) / 3);
        }
        bmp.UnlockBits(data);
        return gray;
    }

    /// <summary>The next frame, cut to the window (clamped to the sensor) and mirrored left-right when asked.</summary>
    public byte[] Next(Rectangle window, bool mirrorX = false)
    {
        if (Connected && LastChange(Directory.GetFiles(Folder).ToList()) != _read) Read();
        window.Intersect(new Rectangle(0, 0, Width, Height));
        var frame = _frames[_next++ % _frames.Count];
        var cut = new byte[window.Width * window.Height];
        for (int y = 0; y < window.Height; y++)
            for (int x = 0; x < window.Width; x++)
                cut[y * window.Width + x] = frame[(window.Y + y) * Width + window.X + (mirrorX ? window.Width - 1 - x : x)];
        return cut;
    }
}
