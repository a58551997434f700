using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// Process and thread priority defaults for the library. They are mutable statics, so any
    /// change applies to every later reader in the process.
    /// </summary>
    internal static class CameraManagerSettings
    {
        //Set default priority of all the process initiated from this library
        public static System.Diagnostics.ProcessPriorityClass CurrentProcessPriority = System.Diagnostics.ProcessPriorityClass.High;

        //Set the priority of the thread that handles the images elaboration
        public static System.Threading.ThreadPriority ThreadElaborationPriority = System.Threading.ThreadPriority.Highest;
    }

    /// <summary>
    /// rappresenta un frame proveniente dalle telecamere.
    /// Nel caso di PCO o più in generale di telecamere che restituiscono più frame per singolo acquisizione
    /// effettuata utilizzando la libreria FlyCapture di Point Grey, questa classe terrà conto solo l'ultimo
    /// frame della sequenza.
    /// </summary>
    public class BeldaRelRawCameraFrame : IDisposable
    {            
        private byte[] _frame;
        private double _sampleTime = 0;
        private Size _frameSize = new Size();
        private Size _fullFrameSize = new Size();
        private Rectangle _roi = new Rectangle();
        private IntPtr _ptrBuffer = new IntPtr();
        private IntPtr _ptrBmp24 = new IntPtr();
        private CameraFrameSource _cameraSource = CameraFrameSource.DO3THINK;
        private Technology _technology = Technology.DARK;

        public byte[] Frame
        {
            get { return _frame; }
        }

        public double SampleTime
        {
            get { return _sampleTime; }
        }

        public Size FrameSize
        {
            get { return _frameSize; }
        }

        /// <summary>
        /// dimensioni massime che potrebbe assumere il frame
        /// </summary>
        public Size FullFrameSize //Max resolution
        {
            get { return _fullFrameSize; }
        }

        /// <summary>
        /// parametri della ROI, potrebbero non corrispondere perfettamente alle reali dimensioni del frame univocamente
        /// definite da <code> FrameSize </code>
        /// </summary>
        public Rectangle ROI
        {
            get { return _roi; }
        }

        public IntPtr PtrBuffer
        {
            get { return _ptrBuffer; }
        }

        public IntPtr PtrBmp24
        {
            get { return _ptrBmp24; }
        }

        /// <summary>
        /// Indica la sorgente del frame. Utile per capire quale sia stata la telecamera che ha restituito il frame
        /// </summary>
        public CameraFrameSource CameraSource
        {
            get { return _cameraSource; }
        }

        /// <summary>
        /// Technology indica se il frame catturato è di tipo Dark o Light. Le tecnologie Dark e Light vengono usate
        /// per distinguere i frame nei calcoli di saturazione del licheno.
        /// </summary>
        public Technology FrameTechnology
        {
            get { return _technology; }
        }


        /// <summary>
        /// params for bit depth 8
        /// </summary>
        private static ColorPalette _grayPalette
        {
            // Builds a fresh 256-entry grayscale palette on every read by taking it from a
            // throwaway 1x1 indexed bitmap, since ColorPalette cannot be constructed directly.
            // Entry i maps byte value i to RGB (i, i, i).
            get
            {
                Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
                ColorPalette cp = bmp.Palette;
                Color[] flyPalette = cp.Entries;

                for (int i = 0; i < 256; i++)
                {
                    flyPalette[i] = Color.FromArgb(i, i, i);
                }

                return cp;
            }
        }

        /// <summary>
        /// Crea un wrapper per il frame proveniente dalle telecamere
        /// </summary>
        /// <param name="frame">informazioni circa il frame acquisito</param>
        /// <param name="sampleTime"></param>
        /// <param name="frameSize">dimensioni del frame</param>
        /// <param name="fullFrameSize">dimensioni massime del frame</param>
        /// <param name="roi">coordinate della ROI di <code>frame</code></param>
        /// <param name="ptrBmp24">info circa i 24 bit bitmap del frame</param>
        /// <param name="cameraSource">sorgente del frame</param>
        /// <param name="technology">tecnologia (dark o light)</param>
        public BeldaRelRawCameraFrame(byte[] frame, double sampleTime, Size frameSize, Size fullFrameSize, Rectangle roi, IntPtr ptrBuffer, IntPtr ptrBmp24,
                                    CameraFrameSource cameraSource = CameraFrameSource.DO3THINK, Technology technology = Technology.DARK)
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
        /// Returns an 8-bit indexed bitmap of the frame, or null when the frame is missing or its
        /// length is not exactly Width*Height. For example, 640x480 needs 307200 bytes. The caller
        /// owns and must dispose the returned bitmap.
        /// </summary>
        public Bitmap ToBitmap(ColorPalette palette)
        {
            try
            {
                // A size mismatch returns null rather than copying, so a frame whose buffer does
                // not match FrameSize never reaches the bitmap.
                if (_frame != null && _frame.Length == (_frameSize.Width * _frameSize.Height))
                {
                    Bitmap bitmap = new Bitmap(_frameSize.Width, _frameSize.Height, PixelFormat.Format8bppIndexed);
                    bitmap.Palette = palette;

                    var bitmapData = bitmap.LockBits(new Rectangle(0, 0, _frameSize.Width, _frameSize.Height),
                                 System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                 bitmap.PixelFormat);

                    // GDI+ pads each row to a multiple of 4 bytes. A single bulk copy is only
                    // valid when the stride equals the width, as with a width of 640.
                    if (bitmapData.Stride == _frameSize.Width)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(_frame, 0, bitmapData.Scan0, _frame.Length);
                    }
                    else
                    {
                        // With padding, for example width 642 and stride 644, each row is copied
                        // separately to its stride-based offset so the padding bytes are skipped.
                        for (int row = 0; row < _frameSize.Height; row++)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(_frame, row * _frameSize.Width,
                                 IntPtr.Add(bitmapData.Scan0, row * bitmapData.Stride), _frameSize.Width);
                        }
                    }
                    // Must run before the bitmap is returned, because a locked bitmap cannot be
                    // drawn or saved.
                    bitmap.UnlockBits(bitmapData);

                    return bitmap;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Rilascia le risorse
        /// </summary>
        public void Dispose()
        {
            // Dispose and the finalizer only drop the managed array. The two IntPtr values are not
            // released here.
            _makeAllNull();
        }


        #region Operatori di cast esplicito

        /// <summary>
        /// The explicit casts expose single fields. Each one dereferences its argument, so a null
        /// frame throws NullReferenceException.
        /// </summary>
        public static explicit operator double(BeldaRelRawCameraFrame data)
        {
            return data._sampleTime;
        }
        
        public static explicit operator byte[](BeldaRelRawCameraFrame data)
        {
            return data._frame;
        }

        public static explicit operator Size(BeldaRelRawCameraFrame data)
        {
            return data._frameSize;
        }

        /// <summary>
        /// <code>ptr</code> punta alla struttura bitmap 24 bit depth
        /// </summary>
        /// <param name="data"></param>
        public static explicit operator IntPtr(BeldaRelRawCameraFrame data)
        {
            // Returns the 24-bit bitmap pointer, not PtrBuffer.
            return data._ptrBmp24;
        }

        #endregion

        /// <summary>
        /// Setta tutti i riferimenti agli oggetti a null
        /// </summary>
        internal void _makeAllNull()
        {
            _frame = null;
        }

        ~BeldaRelRawCameraFrame()
        {
            _makeAllNull();
        }
    }
}
