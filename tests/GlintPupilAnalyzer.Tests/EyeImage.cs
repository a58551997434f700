using System;
using System.Drawing;
using System.IO;
using CameraAcquisitionLib;

namespace GlintPupilAnalyzer.Tests
{
    /// <summary>
    /// Draws a grey face with, for each eye, an iris, a dark pupil disc and two bright glints; the
    /// pupil moves by the gaze offset while the glints stay. Frames are the upper half of the sensor.
    /// </summary>
    static class EyeImage
    {
        public static readonly Size FrameSize = new Size(640, 240);
        public static readonly Point LeftEye = new Point(200, 118), RightEye = new Point(440, 124);

        static EyeImage()
        {
            // Under Mono, xunit's AppDomain has BaseDirectory without its trailing '/', and the
            // analysis appends the cascade's file name to it: put a copy where it looks.
            string dir = AppDomain.CurrentDomain.BaseDirectory, looked = dir + "haarcascade_eye.xml";
            if (!File.Exists(looked)) File.Copy(Path.Combine(dir, "haarcascade_eye.xml"), looked);
        }

        public static CameraFrame Frame(double sampleTime, Size gaze, params Point[] eyes) => Make(150, sampleTime, data =>
        {
            foreach (var e in eyes)
            {
                Disc(data, e + gaze, 40, 100);
                Disc(data, e + gaze, 16, 20);
                Disc(data, new Point(e.X - 6, e.Y + 5), 3, 255);
                Disc(data, new Point(e.X + 6, e.Y + 4), 3, 255);
            }
        });

        /// <summary>A bright-pupil frame: for each eye a lit pupil disc, brightest at its centre, 12 px above its one glint.</summary>
        public static CameraFrame BrightFrame(params Point[] glints) => Make(60, 0, data =>
        {
            foreach (var g in glints)
            {
                Disc(data, g - new Size(0, 12), 14, 180);
                Disc(data, g - new Size(0, 12), 7, 200);
                Disc(data, g, 3, 255);
            }
        });

        private static CameraFrame Make(byte background, double sampleTime, Action<byte[]> draw)
        {
            var data = new byte[FrameSize.Width * FrameSize.Height];
            for (int i = 0; i < data.Length; i++) data[i] = background;
            draw(data);
            return new CameraFrame(data, sampleTime, FrameSize, new Size(640, 480), new Rectangle(Point.Empty, FrameSize), IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>The frame as a picture file's image, for the stand-in camera.</summary>
        public static Bitmap Bitmap(CameraFrame frame)
        {
            var bmp = new Bitmap(FrameSize.Width, FrameSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int y = 0; y < FrameSize.Height; y++)
                for (int x = 0; x < FrameSize.Width; x++)
                {
                    int v = frame.Frame[y * FrameSize.Width + x];
                    bmp.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            return bmp;
        }

        /// <summary>Where the analysis reports a drawn point: it mirrors the frame left to right.</summary>
        public static PointF Seen(Point drawn) => new PointF(FrameSize.Width - 1 - drawn.X, drawn.Y);

        private static void Disc(byte[] data, Point c, int r, byte value)
        {
            for (int y = c.Y - r; y <= c.Y + r; y++)
                for (int x = c.X - r; x <= c.X + r; x++)
                    if ((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y) <= r * r)
                        data[y * FrameSize.Width + x] = value;
        }
    }
}
