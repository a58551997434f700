// Stand-in for JHCap, the JSH camera SDK: camera 0 is there while the CAMERA_FRAMES folder exists and streams its image files, cut to the ROI, to the callback.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

/// <summary>B8: one byte a pixel; B32: 32 bits (four bytes) a pixel.</summary>
public enum Format { B8 = 1, B32 = 3 }

public static class JHCap
{
    public delegate int SnapThreadCallback_EX(IntPtr pImageBuffer, int width, int height, int format, IntPtr context);

    static FrameFolder _sensor;
    static Size[] _resolutions = new Size[0];
    static Rectangle _roi;
    static bool _mirrorX;
    static int _aeTarget, _lastError;
    static volatile bool _playing;
    static Thread _stream;

    static int Fail(int error) { _lastError = error; return 1; }

    public static int CameraGetCount(ref int count)
    {
        count = FrameFolder.Connected ? 1 : 0;
        return 0;
    }

    public static int CameraGetName(int id, StringBuilder name, StringBuilder model)
    {
        name.Append(FrameFolder.Name);
        model.Append("JHCap stand-in");
        return 0;
    }

    /// <summary>Opens the camera: its modes are the full frame and 1280x1024, cut from the centre.</summary>
    public static int CameraInit(int id)
    {
        try { _sensor = new FrameFolder(); }
        catch (IOException) { _sensor = null; _resolutions = new Size[0]; return Fail(2); }
        _resolutions = new[] { new Size(_sensor.Width, _sensor.Height), new Size(1280, 1024) };
        _roi = new Rectangle(Point.Empty, _resolutions[0]);
        return 0;
    }

    public static int CameraReadSerialNumber(int id, StringBuilder serial, int length)
    {
        serial.Append(FrameFolder.Name);
        return 0;
    }

    public static int CameraGetResolutionCount(int id, ref int count)
    {
        count = _resolutions.Length;
        return 0;
    }

    public static int CameraGetResolution(int id, int index, ref int width, ref int height)
    {
        if (index < 0 || index >= _resolutions.Length) return Fail(3);
        width = _resolutions[index].Width;
        height = _resolutions[index].Height;
        return 0;
    }

    public static int CameraSetResolution(int id, int index, ref int width, ref int height)
    {
        if (CameraGetResolution(id, index, ref width, ref height) != 0) return 1;
        _roi = new Rectangle((_sensor.Width - width) / 2, (_sensor.Height - height) / 2, width, height);
        return 0;
    }

    /// <summary>The ROI must lie on the sensor; else 1, and CameraGetLastError tells why.</summary>
    public static int CameraSetROI(int id, int x, int y, int width, int height)
    {
        var roi = new Rectangle(x, y, width, height);
        if (_sensor == null || width <= 0 || height <= 0 || !new Rectangle(0, 0, _sensor.Width, _sensor.Height).Contains(roi)) return Fail(4);
        _roi = roi;
        return 0;
    }

    public static int CameraGetLastError(ref int error)
    {
        error = _lastError;
        return 0;
    }

    public static int CameraSetMirrorX(int id, bool mirror)
    {
        _mirrorX = mirror;
        return 0;
    }

    /// <summary>
    /// The target is only stored and read back, so no auto exposure acts on the frames here, unlike
    /// a real camera.
    /// </summary>
    public static int CameraSetAETarget(int id, int target)
    {
        _aeTarget = target;
        return 0;
    }

    public static int CameraGetAETarget(int id, ref int target)
    {
        target = _aeTarget;
        return 0;
    }

    /// <summary>Streams a frame every 20 ms to the callback until CameraStop.</summary>
    public static int CameraPlayEx(int id, IntPtr window, SnapThreadCallback_EX callback, IntPtr context)
    {
        if (_sensor == null) return Fail(2);
        _playing = true;
        _stream = new Thread(() =>
        {
            while (_playing)
            {
                Thread.Sleep(20);
                var roi = _roi;
                var handle = GCHandle.Alloc(_sensor.Next(roi, _mirrorX), GCHandleType.Pinned);
                try { callback(handle.AddrOfPinnedObject(), roi.Width, roi.Height, (int)Format.B8, context); }
                finally { handle.Free(); }
            }
        }) { IsBackground = true };
        _stream.Start();
        return 0;
    }

    public static int CameraStop(int id)
    {
        if (!_playing) return Fail(5);
        _playing = false;
        return 0;
    }

    public static int CameraClearHostBuffer(int id) => 0;

    public static int CameraGetImageBufferSize(int id, ref int size, int format)
    {
        size = _roi.Width * _roi.Height * (format == (int)Format.B8 ? 1 : 4);
        return 0;
    }

    public static int CameraGetISPImageBufferSize(int id, ref int size, int width, int height, int format)
    {
        size = width * height * (format == (int)Format.B8 ? 1 : 4);
        return 0;
    }

    /// <summary>Turns the 8-bit frame into the format: for B32 each pixel's gray value four times.</summary>
    public static unsafe int CameraISP(int id, IntPtr source, IntPtr destination, int width, int height, int format)
    {
        byte* from = (byte*)source, to = (byte*)destination;
        int channels = format == (int)Format.B8 ? 1 : 4;
        for (int i = 0; i < width * height; i++)
            for (int c = 0; c < channels; c++)
                to[i * channels + c] = from[i];
        return 0;
    }

    /// <summary>
    /// These setters return 0 for every value and change nothing, so the frames look the same
    /// whatever gamma, exposure, gain, contrast or black level is set, unlike a real camera, whose
    /// sensor takes them.
    /// </summary>
    public static int CameraSetGamma(int id, double gamma) => 0;
    public static int CameraSetExposure(int id, int exposure) => 0;
    public static int CameraSetGain(int id, int gain) => 0;
    public static int CameraSetContrast(int id, double contrast) => 0;
    public static int CameraSetBlackLevel(int id, int level) => 0;
    public static int CameraEnableStrobe(int id, bool enable) => 0;
    public static int CameraSetStrobePolarity(int id, bool high) => 0;
    public static int CameraSetOption(int id, int option) => 0;
    public static int CameraSetResolutionMode(int id, int mode) => 0;
}
