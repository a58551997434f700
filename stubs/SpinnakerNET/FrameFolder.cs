// Stand-in for a camera's sensor, shared by the camera SDK stand-ins: the frames are the image files of the folder the CAMERA_FRAMES setting names.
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

    readonly List<byte[]> _frames = new List<byte[]>();
    int _next;
    public int Width { get; }
    public int Height { get; }

    /// <summary>Opens the camera: reads every image of the folder as an 8-bit gray frame; throws when there is none.</summary>
    public FrameFolder()
    {
        var files = Connected ? Directory.GetFiles(Folder).OrderBy(f => f).ToList() : new List<string>();
        foreach (var file in files)
        {
            Bitmap bmp;
            try { bmp = new Bitmap(file); } catch (ArgumentException) { continue; }
            using (bmp)
            {
                if (_frames.Count == 0) { Width = bmp.Width; Height = bmp.Height; }
                else if (bmp.Width != Width || bmp.Height != Height) continue;
                _frames.Add(Gray(bmp));
            }
        }
        if (_frames.Count == 0) throw new IOException("No camera frames in '" + Folder + "'");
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
        window.Intersect(new Rectangle(0, 0, Width, Height));
        var frame = _frames[_next++ % _frames.Count];
        var cut = new byte[window.Width * window.Height];
        for (int y = 0; y < window.Height; y++)
            for (int x = 0; x < window.Width; x++)
                cut[y * window.Width + x] = frame[(window.Y + y) * Width + window.X + (mirrorX ? window.Width - 1 - x : x)];
        return cut;
    }
}
