using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// This class is a contains a raw image a particular timestamp.
    /// </summary>
    public class BeldaRelRawCameraFrame : IDisposable
    {
        private byte[] _frame;
        private double _sampleTime;
        private Size _frameSize;
        private Size _fullFrameSize;
        private Rectangle _roi;
        private IntPtr _ptrBuffer;
        private IntPtr _ptrBmp24;
        /// <summary>
        /// This is set from the constructor, and defaults to DO3THINK when the caller omits it.
        /// </summary>
        private CameraFrameSource _cameraSource;
        /// <summary>
        /// Defaults to DARK when the caller omits it.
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

        /// <summary>
        /// Gets the technology of this camera frame.
        /// </summary>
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
                // A 1x1 indexed bitmap is created only to obtain a ColorPalette, which cannot be
                // constructed directly. The bitmap is not disposed.
                Bitmap tempBitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
                ColorPalette colorPalette = tempBitmap.Palette;
                Color[] entries = colorPalette.Entries;
                // Fills all 256 entries with a linear gray ramp, so byte value i shows as RGB (i,
                // i, i).
                for (int i = 0; i < 256; i++)
                {
                    entries[i] = Color.FromArgb(i, i, i);
                }
                // A new palette is built on every read, so it should be cached by callers who
                // convert many frames.
                return colorPalette;
            }
        }


        /// <summary>
        /// Create a new instance of the BeldaRelRawCameraFrame class.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="sampleTime"></param>
        /// <param name="frameSize"></param>
        /// <param name="fullFrameSize"></param>
        /// <param name="roi"></param>
        public BeldaRelRawCameraFrame(byte[] frame, double sampleTime, Size frameSize, Size fullFrameSize, Rectangle roi, IntPtr ptrBuffer, IntPtr ptrBmp24, CameraFrameSource cameraSource = CameraFrameSource.DO3THINK, Technology technology = Technology.DARK)
        {
            _frame = frame;
            _sampleTime = sampleTime;
            _frameSize = frameSize;
            _fullFrameSize = fullFrameSize;
            _ptrBmp24 = ptrBmp24;
            _ptrBuffer = ptrBuffer;
            _roi = roi;
            _cameraSource = cameraSource;
            _technology = technology;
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
                    // The bitmap is sized from FrameSize, the ROI-sized frame, and not from
                    // FullFrameSize.
                    Bitmap bmp = new Bitmap(_frameSize.Width, _frameSize.Height, PixelFormat.Format8bppIndexed);
                    bmp.Palette = palette;
                    BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, _frameSize.Width, _frameSize.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                    // Rows are copied one at a time, because GDI+ pads each row so the stride
                    // can be larger than the width.
                    for (int y = 0; y < _frameSize.Height; y++)
                    {
                        Marshal.Copy(_frame, y * _frameSize.Width, new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride), _frameSize.Width);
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
            // Only the byte array is dropped. The native buffers behind PtrBuffer and PtrBmp24 are
            // not freed here.
            _makeAllNull();
        }

        /// <summary>
        /// Returns the sample time.
        /// </summary>
        /// <param name="data"></param>
        public static explicit operator double(BeldaRelRawCameraFrame data)
        {
            // A null argument throws NullReferenceException. The same applies to the other
            // explicit conversions.
            return data._sampleTime;
        }

        /// <summary>
        /// Returns the frame as a byte array.
        /// </summary>
        /// <param name="data"></param>
        public static explicit operator byte[](BeldaRelRawCameraFrame data)
        {
            return data._frame;
        }

        /// <summary>
        /// Returns the frame size as a Size instance.
        /// </summary>
        public static explicit operator Size(BeldaRelRawCameraFrame data)
        {
            return data._frameSize;
        }

        /// <summary>
        /// Returns the pointer to the 24bpp converted frame.
        /// </summary>
        public static explicit operator IntPtr(BeldaRelRawCameraFrame data)
        {
            return data._ptrBmp24;
        }

        internal void _makeAllNull()
        {
            _frame = null;
        }

        /// <summary>
        /// Finalize Camera Frame objects.
        /// </summary>
        ~BeldaRelRawCameraFrame()
        {
            _makeAllNull();
        }
    }
}
