// Stand-in for Emgu.CV (Mat, UMat, Image, Matrix, the vectors, CascadeClassifier): each wraps an OpenCvSharp Mat that does the work.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.Util;
using CvMat = OpenCvSharp.Mat;
using MatType = OpenCvSharp.MatType;

namespace Emgu.Util
{
    /// <summary>Base of every array the CvInvoke calls take; Cv is the OpenCvSharp Mat behind it.</summary>
    public abstract class UnmanagedObject : IDisposable
    {
        internal CvMat Cv;
        protected UnmanagedObject(CvMat cv) { Cv = cv; }
        public IntPtr Ptr => Cv.CvPtr;
        public Size Size => new Size(Cv.Cols, Cv.Rows);
        public int Width => Cv.Cols;
        public int Height => Cv.Rows;
        /// <summary>
        /// Fills every channel with V0 only, whereas Emgu's SetTo gives each channel its own
        /// component of the scalar.
        /// </summary>
        public void SetTo(MCvScalar value) => Cv.SetTo(OpenCvSharp.Scalar.All(value.V0));
        public void Dispose() => Cv.Dispose();
        internal static CvMat New(int rows, int cols, DepthType depth, int channels) => new CvMat(rows, cols, MatType.MakeType((int)depth, channels));
    }
}

namespace Emgu.CV
{
    [Serializable]
    public class Mat : UnmanagedObject, ISerializable
    {
        public Mat() : base(new CvMat()) { }
        public Mat(Size size, DepthType depth, int channels) : this(size.Height, size.Width, depth, channels) { }
        public Mat(int rows, int cols, DepthType depth, int channels) : base(New(rows, cols, depth, channels)) { }
        public Mat(Mat mat, Rectangle roi) : base(new CvMat(mat.Cv, new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height))) { }
        internal Mat(CvMat cv) : base(cv) { }

        protected Mat(SerializationInfo info, StreamingContext context)
            : base(CvMat.FromPixelData(info.GetInt32("Rows"), info.GetInt32("Cols"), info.GetInt32("Type"), (byte[])info.GetValue("Data", typeof(byte[]))).Clone()) { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Rows", Cv.Rows);
            info.AddValue("Cols", Cv.Cols);
            info.AddValue("Type", Cv.Type().Value);
            info.AddValue("Data", GetData());
        }

        public IntPtr DataPointer => Cv.Data;

        public int Step => (int)Cv.Step();

        public Mat Clone() => new Mat(Cv.Clone());

        /// <summary>Copies the array's bytes into the matrix, row by row (also into a region of a larger matrix).</summary>
        public void SetTo<T>(T[] data) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                using (var src = CvMat.FromPixelData(Cv.Rows, Cv.Cols, Cv.Type(), handle.AddrOfPinnedObject()))
                    src.CopyTo(Cv);
            }
            finally { handle.Free(); }
        }

        /// <summary>All the bytes, row by row; with indices, the bytes of that one element.</summary>
        public byte[] GetData(params int[] indices)
        {
            if (indices.Length > 0)
            {
                var element = new byte[Cv.ElemSize()];
                Marshal.Copy(Cv.Ptr(indices[0], indices[1]), element, 0, element.Length);
                return element;
            }
            using (var continuous = Cv.Clone())
            {
                var bytes = new byte[continuous.Total() * continuous.ElemSize()];
                Marshal.Copy(continuous.Data, bytes, 0, bytes.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Reports a single min and max over the whole matrix, because OpenCV's MinMaxLoc takes one
        /// channel. Emgu returns one entry per channel.
        /// </summary>
        public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
        {
            OpenCvSharp.Cv2.MinMaxLoc(Cv, out double min, out double max, out OpenCvSharp.Point minLoc, out OpenCvSharp.Point maxLoc);
            minValues = new[] { min };
            maxValues = new[] { max };
            minLocations = new[] { new Point(minLoc.X, minLoc.Y) };
            maxLocations = new[] { new Point(maxLoc.X, maxLoc.Y) };
        }

        /// <summary>
        /// tryShareData is ignored and the data is always copied; Emgu may share the Mat's buffer
        /// when it is true.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false) where TColor : struct, IColor => new Image<TColor, TDepth>(Cv.Clone());
    }

    public class UMat : UnmanagedObject
    {
        [Flags]
        public enum Usage { Default = 0, AllocateHostMemory = 1, AllocateSharedMemory = 4 }

        public UMat(Size size, DepthType depth, int channels, Usage usage = Usage.Default) : this(size.Height, size.Width, depth, channels, usage) { }
        /// <summary>
        /// usage is ignored here, while Emgu passes it on to OpenCV's allocation.
        /// </summary>
        public UMat(int rows, int cols, DepthType depth, int channels, Usage usage = Usage.Default) : base(New(rows, cols, depth, channels)) { }
        private UMat(CvMat cv) : base(cv) { }
        public UMat Clone() => new UMat(Cv.Clone());
    }

    /// <summary>An image of one 8-bit channel per pixel (the only kind the callers use).</summary>
    public class Image<TColor, TDepth> : UnmanagedObject where TColor : struct, IColor
    {
        /// <summary>
        /// Always one 8-bit channel whatever TColor and TDepth are, unlike Emgu, which sizes each
        /// pixel from them.
        /// </summary>
        public Image(Size size) : base(New(size.Height, size.Width, DepthType.Cv8U, 1)) { Cv.SetTo(OpenCvSharp.Scalar.All(0)); }
        internal Image(CvMat cv) : base(cv) { }

        public byte[] Bytes => new Mat(Cv).GetData();
        public Image<TColor, TDepth> Clone() => new Image<TColor, TDepth>(Cv.Clone());

        public void Draw(Cross2DF cross, TColor color, int thickness)
        {
            var c = cross.Center;
            // Only the colour's first component is drawn, whereas Emgu draws with the full colour.
            var scalar = OpenCvSharp.Scalar.All(color.MCvScalar.V0);
            float w = cross.Size.Width / 2, h = cross.Size.Height / 2;
            OpenCvSharp.Cv2.Line(Cv, new OpenCvSharp.Point(c.X - w, c.Y), new OpenCvSharp.Point(c.X + w, c.Y), scalar, thickness);
            OpenCvSharp.Cv2.Line(Cv, new OpenCvSharp.Point(c.X, c.Y - h), new OpenCvSharp.Point(c.X, c.Y + h), scalar, thickness);
        }

        public Image<TColor, TDepth> Resize(double scale, Inter interpolationType)
        {
            var dst = new CvMat();
            OpenCvSharp.Cv2.Resize(Cv, dst, new OpenCvSharp.Size(), scale, scale, (OpenCvSharp.InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(dst);
        }

        public Image<TColor, TDepth> SmoothGaussian(int kernelWidth, int kernelHeight, double sigma1, double sigma2)
        {
            var dst = new CvMat();
            OpenCvSharp.Cv2.GaussianBlur(Cv, dst, new OpenCvSharp.Size(kernelWidth, kernelHeight), sigma1, sigma2);
            return new Image<TColor, TDepth>(dst);
        }

        public static Image<TColor, TDepth> operator -(Image<TColor, TDepth> a, Image<TColor, TDepth> b) => Apply(a, b, OpenCvSharp.Cv2.Subtract);
        public static Image<TColor, TDepth> operator +(Image<TColor, TDepth> a, Image<TColor, TDepth> b) => Apply(a, b, OpenCvSharp.Cv2.Add);

        public static Image<TColor, TDepth> operator *(Image<TColor, TDepth> a, double scale)
        {
            var dst = new CvMat();
            a.Cv.ConvertTo(dst, -1, scale);
            return new Image<TColor, TDepth>(dst);
        }

        private static Image<TColor, TDepth> Apply(Image<TColor, TDepth> a, Image<TColor, TDepth> b, Action<OpenCvSharp.InputArray, OpenCvSharp.InputArray, OpenCvSharp.OutputArray, OpenCvSharp.InputArray, int> op)
        {
            var dst = new CvMat();
            op(a.Cv, b.Cv, dst, null, -1);
            return new Image<TColor, TDepth>(dst);
        }
    }

    /// <summary>A small dense matrix kept in managed memory.</summary>
    [Serializable]
    public class Matrix<TDepth> where TDepth : struct
    {
        private readonly double[,] _data;
        public Matrix(int rows, int cols) { _data = new double[rows, cols]; }
        public Matrix(double[,] data) { _data = (double[,])data.Clone(); }

        /// <summary>
        /// Read-only here, while Emgu's Matrix indexer can also set an element. Values are held as
        /// double and converted to TDepth on each read.
        /// </summary>
        public TDepth this[int row, int col] => (TDepth)Convert.ChangeType(_data[row, col], typeof(TDepth));

        public static Matrix<TDepth> operator *(Matrix<TDepth> a, Matrix<TDepth> b)
        {
            int n = a._data.GetLength(0), m = b._data.GetLength(1), k = a._data.GetLength(1);
            var r = new Matrix<TDepth>(n, m);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    for (int t = 0; t < k; t++)
                        r._data[i, j] += a._data[i, t] * b._data[t, j];
            return r;
        }
    }

    public class CascadeClassifier
    {
        private readonly OpenCvSharp.CascadeClassifier _classifier;
        public CascadeClassifier(string fileName) { _classifier = new OpenCvSharp.CascadeClassifier(fileName); }

        public Rectangle[] DetectMultiScale(UnmanagedObject image, double scaleFactor = 1.1, int minNeighbors = 3, Size minSize = default)
            => _classifier.DetectMultiScale(image.Cv, scaleFactor, minNeighbors, minSize: new OpenCvSharp.Size(minSize.Width, minSize.Height))
                .Select(r => new Rectangle(r.X, r.Y, r.Width, r.Height)).ToArray();
    }
}

namespace Emgu.CV.Util
{
    public class VectorOfPointF : UnmanagedObject
    {
        public VectorOfPointF() : base(new CvMat()) { }
        public VectorOfPointF(PointF[] values) : base(CvMat.FromArray(values.Select(p => new OpenCvSharp.Point2f(p.X, p.Y)).ToArray())) { }
        public new int Size => (int)Cv.Total();

        public PointF[] ToArray()
        {
            if (Cv.Empty()) return new PointF[0];
            Cv.GetArray(out OpenCvSharp.Point2f[] points);
            return points.Select(p => new PointF(p.X, p.Y)).ToArray();
        }
    }

    public class VectorOfPoint : UnmanagedObject
    {
        public VectorOfPoint(Point[] values) : base(CvMat.FromArray(values.Select(p => new OpenCvSharp.Point(p.X, p.Y)).ToArray())) { }
    }

    public class VectorOfByte : UnmanagedObject
    {
        public VectorOfByte(byte[] values) : base(CvMat.FromArray(values)) { }
    }

    /// <summary>The contours FindContours writes.</summary>
    public class VectorOfVectorOfPoint : IDisposable
    {
        internal Point[][] Contours = new Point[0][];
        public Point[][] ToArrayOfArray() => Contours;
        public void Dispose() { }
    }
}
