using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// This class is a contains a raw image a particular timestamp.
    /// </summary>
    public class CameraFrame : IDisposable
    {
        /// <summary>
        /// Stays null until the constructor sets it; after Dispose or finalization it is null
        /// again, and ToBitmap then returns null.
        /// </summary>
        private byte[] _frame = null;
        private double _sampleTime;
        private Size _frameSize;
        private Size _fullFrameSize;
        private Rectangle _roi;
        private IntPtr _ptrBuffer;
        private IntPtr _ptrBmp24;
        /// <summary>
        /// Always PGR here, because the constructor takes no source argument.
        /// </summary>
        private CameraFrameSource _cameraSource = CameraFrameSource.PGR;
        /// <summary>
        /// Never assigned in this class, so FrameTechnology returns the enum's default value.
        /// </summary>
        private Technology _technology;

        /// <summary>
        /// Gets the raw frame as an array of bytes.
        /// </summary>
        public byte[] Frame
        {
            get
            {
                return _frame;
            }
            set
            {
                _frame = value;
            }
        }


        /// <summary>
        /// Gets the time at which this frame was captured.
        /// </summary>
        public double SampleTime
        {
            get
            {
                return _sampleTime;
            }
        }

        /// <summary>
        /// Gets the current frame size in pixels.
        /// </summary>
        public Size FrameSize
        {
            get
            {
                return _frameSize;
            }
        }

        /// <summary>
        /// Gets the full frame size in pixels.
        /// </summary>
        public Size FullFrameSize
        {
            get
            {
                return _fullFrameSize;
            }
        }

        /// <summary>
        /// Gets the Region of Interest as a rectangle.
        /// </summary>
        public Rectangle ROI
        {
            get
            {
                return _roi;
            }
        }

        /// <summary>
        /// Gets the pointer to this camera frame
        /// </summary>
        public IntPtr PtrBuffer
        {
            get
            {
                return _ptrBuffer;
            }
        }

        /// <summary>
        /// Gets the pointer to a 3 channels 24bpp image converted frame based on the Bayer mosaic.
        /// </summary>
        public IntPtr PtrBmp24
        {
            get
            {
                return _ptrBmp24;
            }
        }

        /// <summary>
        /// Gets the source of this camera frame.
        /// </summary>
        public CameraFrameSource CameraSource
        {
            get
            {
                return _cameraSource;
            }
        }

        public Technology FrameTechnology
        {
            get
            {
                return _technology;
            }
        }


        // A little colour pallete for 8bpp grayscale bitmaps
        private static ColorPalette _grayPalette
        {
            get
            {
                // A 1x1 indexed bitmap is created only to obtain a ColorPalette, which has no
                // public constructor. The bitmap is not disposed.
                Bitmap tempBitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
                ColorPalette colorPalette = tempBitmap.Palette;
                Color[] entries = colorPalette.Entries;
                // An 8bpp indexed palette has 256 entries, so entry i maps byte value i to gray
                // (i, i, i); for example 128 gives mid gray.
                for (int i = 0; i < 256; i++)
                {
                    entries[i] = Color.FromArgb(i, i, i);
                }
                // Each read builds a new palette, so callers should cache it rather than read it
                // per frame.
                return colorPalette;
            }
        }


        /// <summary>
        /// Create a new instance of the CameraFrame class.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="sampleTime"></param>
        /// <param name="frameSize"></param>
        /// <param name="fullFrameSize"></param>
        /// <param name="roi"></param>
        public CameraFrame(byte[] frame, double sampleTime, Size frameSize, Size fullFrameSize, Rectangle roi, IntPtr ptrBuffer, IntPtr ptrBmp24)
        {
            _frame = frame;
            _sampleTime = sampleTime;
            _frameSize = frameSize;
            _fullFrameSize = fullFrameSize;
            _ptrBmp24 = ptrBmp24;
            _ptrBuffer = ptrBuffer;
            _roi = roi;
        }

        /// <summary>
        /// Creates a Bitmap object from the current camera frame.
        /// </summary>
        /// <param name="palette"></param>
        /// <returns></returns>
        public Bitmap ToBitmap(ColorPalette palette)
        {
            try
            {
                if (_frame != null)
                {
                    // The bitmap uses FrameSize, not FullFrameSize, so the buffer must hold
                    // ROI-sized data in row order.
                    Bitmap bmp = new Bitmap(_frameSize.Width, _frameSize.Height, PixelFormat.Format8bppIndexed);
                    bmp.Palette = palette;
                    BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, _frameSize.Width, _frameSize.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                    // Each row is copied to its own stride offset from Scan0. GDI+ pads each row
                    // to a multiple of 4 bytes, so a width of 642 gives a stride of 644. Bytes
                    // beyond Width*Height in the array are not copied.
                    for (int y = 0; y < _frameSize.Height; y++)
                    {
                        int offset = y * _frameSize.Width;
                        int count = Math.Min(_frameSize.Width, _frame.Length - offset);
                        if (count <= 0)
                        {
                            break;
                        }
                        Marshal.Copy(_frame, offset, new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride), count);
                    }
                    bmp.UnlockBits(bmpData);
                    return bmp;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Dispose the memory.
        /// </summary>
        public void Dispose()
        {
            // Only the managed array is released. PtrBuffer and PtrBmp24 are left untouched, so
            // whoever supplied those pointers still owns them.
            _makeAllNull();
        }

        /// <summary>
        /// Returns the sample time.
        /// </summary>
        /// <param name="data"></param>
        public static explicit operator double(CameraFrame data)
        {
            // A null argument throws NullReferenceException, because the field is read directly.
            // The same applies to the other conversions.
            return data._sampleTime;
        }

        /// <summary>
        /// Returns the frame as a byte array.
        /// </summary>
        /// <param name="data"></param>
        public static explicit operator byte[](CameraFrame data)
        {
            return data._frame;
        }

        /// <summary>
        /// Returns the frame size as a Size instance.
        /// </summary>
        public static explicit operator Size(CameraFrame data)
        {
            return data._frameSize;
        }

        /// <summary>
        /// Returns the pointer to the 24bpp converted frame.
        /// </summary>
        public static explicit operator IntPtr(CameraFrame data)
        {
            return data._ptrBmp24;
        }

        internal void _makeAllNull()
        {
            // The size, ROI and pointer fields keep their values after this call, so they can
            // outlive the pixel data.
            _frame = null;
        }

        /// <summary>
        /// Finalize Camera Frame objects.
        /// </summary>
        ~CameraFrame()
        {
            // The finalizer only drops a managed reference, which has no effect during
            // finalization, and it frees no native memory.
            _makeAllNull();
        }
    }
}
