// Stand-in for SpinnakerNET: the system lists one camera while the CAMERA_FRAMES folder exists; the camera serves its image files as Mono8 frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SpinnakerNET.GenApi;

namespace SpinnakerNET
{
    public class SpinnakerException : Exception
    {
        public SpinnakerException(string message) : base(message) { }
    }

    public class ManagedSystem
    {
        public ManagedCameraList GetCameras() => new ManagedCameraList(FrameFolder.Connected ? new IManagedCamera[] { new ManagedCamera() } : new IManagedCamera[0]);
        /// <summary>
        /// Dispose does nothing in this stub, while Spinnaker's ManagedSystem.Dispose releases the
        /// system instance.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagedCameraList : IEnumerable<IManagedCamera>
    {
        readonly IList<IManagedCamera> _cameras;
        internal ManagedCameraList(IList<IManagedCamera> cameras) { _cameras = cameras; }
        public int Count => _cameras.Count;
        public IManagedCamera this[int index] => _cameras[index];
        public IEnumerator<IManagedCamera> GetEnumerator() => _cameras.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IManagedCamera
    {
        Node<string> DeviceSerialNumber { get; }
        Node<string> DeviceManufacturerInfo { get; }
        Node<bool> AcquisitionFrameRateEnable { get; }
        Node<double> AcquisitionFrameRate { get; }
        Node<string> GainAuto { get; }
        Node<double> Gain { get; }
        Node<string> ExposureAuto { get; }
        Node<double> ExposureTime { get; }
        Node<long> Width { get; }
        Node<long> Height { get; }
        Node<long> OffsetX { get; }
        Node<long> OffsetY { get; }
        Node<long> WidthMax { get; }
        Node<long> HeightMax { get; }
        Node<string> LineSelector { get; }
        Node<string> LineMode { get; }
        Node<string> LineSource { get; }
        void Init();
        void DeInit();
        bool IsInitialized();
        void Dispose();
        void BeginAcquisition();
        void EndAcquisition();
        bool IsStreaming();
        IManagedImage GetNextImage();
    }

    /// <summary>Its nodes exist from Init on, as on a real camera.</summary>
    class ManagedCamera : IManagedCamera
    {
        FrameFolder _sensor;
        bool _streaming;
        readonly Stopwatch _clock = new Stopwatch();

        public Node<string> DeviceSerialNumber { get; private set; }
        public Node<string> DeviceManufacturerInfo { get; private set; }
        public Node<bool> AcquisitionFrameRateEnable { get; private set; }
        public Node<double> AcquisitionFrameRate { get; private set; }
        public Node<string> GainAuto { get; private set; }
        public Node<double> Gain { get; private set; }
        public Node<string> ExposureAuto { get; private set; }
        public Node<double> ExposureTime { get; private set; }
        public Node<long> Width { get; private set; }
        public Node<long> Height { get; private set; }
        public Node<long> OffsetX { get; private set; }
        public Node<long> OffsetY { get; private set; }
        public Node<long> WidthMax { get; private set; }
        public Node<long> HeightMax { get; private set; }
        public Node<string> LineSelector { get; private set; }
        public Node<string> LineMode { get; private set; }
        public Node<string> LineSource { get; private set; }

        public void Init()
        {
            try { _sensor = new FrameFolder(); }
            catch (IOException e) { throw new SpinnakerException(e.Message); }
            DeviceSerialNumber = new Node<string> { Value = FrameFolder.Name };
            DeviceManufacturerInfo = new Node<string> { Value = "stand-in" };
            AcquisitionFrameRateEnable = new Node<bool>();
            AcquisitionFrameRate = new Node<double> { Value = 30, Max = 100 };
            GainAuto = new Node<string> { Value = GainAutoEnums.Off.ToString() };
            Gain = new Node<double>();
            ExposureAuto = new Node<string> { Value = ExposureAutoEnums.Off.ToString() };
            ExposureTime = new Node<double>();
            WidthMax = new Node<long> { Value = _sensor.Width };
            HeightMax = new Node<long> { Value = _sensor.Height };
            Width = new Node<long> { Value = _sensor.Width };
            Height = new Node<long> { Value = _sensor.Height };
            OffsetX = new Node<long>();
            OffsetY = new Node<long>();
            LineSelector = new Node<string>();
            LineMode = new Node<string>();
            LineSource = new Node<string>();
        }

        public void DeInit()
        {
            _streaming = false;
            _sensor = null;
        }

        public bool IsInitialized() => _sensor != null;

        public void Dispose() => DeInit();

        public void BeginAcquisition()
        {
            if (_sensor == null || _streaming) throw new SpinnakerException("Camera not initialised or already streaming");
            _streaming = true;
            _clock.Restart();
        }

        public void EndAcquisition()
        {
            if (!_streaming) throw new SpinnakerException("Camera is not streaming");
            _streaming = false;
        }

        public bool IsStreaming() => _streaming;

        public IManagedImage GetNextImage()
        {
            if (!_streaming) throw new SpinnakerException("Camera is not streaming");
            // With AcquisitionFrameRateEnable off, this stub still paces frames at 30 a second. A
            // real camera then runs as fast as its exposure and link allow.
            Thread.Sleep((int)(1000 / (AcquisitionFrameRateEnable.Value ? AcquisitionFrameRate.Value : 30)));
            var window = new Rectangle((int)OffsetX.Value, (int)OffsetY.Value, (int)Width.Value, (int)Height.Value);
            return new ManagedImage(_sensor.Next(window), window, (ulong)_clock.Elapsed.Ticks * 100);
        }
    }

    public interface IManagedImage : IDisposable
    {
        ulong TimeStamp { get; }
        IntPtr NativeData { get; }
        ulong DataSize { get; }
        ulong OffsetX { get; }
        ulong OffsetY { get; }
        ulong Width { get; }
        ulong Height { get; }
        void Release();
    }

    /// <summary>A frame in pinned memory; TimeStamp counts nanoseconds from the start of acquisition (SpinManager reports a rate of 100 / Δ(TimeStamp / 10^7) frames a second).</summary>
    public class ManagedImage : IManagedImage
    {
        GCHandle _pin;
        readonly Rectangle _window;

        public ManagedImage() { }

        internal ManagedImage(byte[] data, Rectangle window, ulong timeStamp)
        {
            _pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            _window = window;
            TimeStamp = timeStamp;
            DataSize = (ulong)data.Length;
        }

        internal byte[] Data => _pin.IsAllocated ? (byte[])_pin.Target : null;
        public ulong TimeStamp { get; }
        public IntPtr NativeData => _pin.IsAllocated ? _pin.AddrOfPinnedObject() : IntPtr.Zero;
        public ulong DataSize { get; }
        public ulong OffsetX => (ulong)_window.X;
        public ulong OffsetY => (ulong)_window.Y;
        public ulong Width => (ulong)_window.Width;
        public ulong Height => (ulong)_window.Height;

        public void Release()
        {
            if (_pin.IsAllocated) _pin.Free();
        }

        public void Dispose() => Release();
    }

    public class ManagedImageProcessor
    {
        /// <summary>The frames are Mono8 already: a copy is the conversion.</summary>
        public IManagedImage Convert(IManagedImage image, PixelFormatEnums format)
        {
            var source = (ManagedImage)image;
            // Only Mono8 exists here, and converting to it is a plain copy. Spinnaker converts
            // between pixel formats such as colour and mono.
            if (format != PixelFormatEnums.Mono8 || source.Data == null) throw new SpinnakerException("Cannot convert the image");
            return new ManagedImage((byte[])source.Data.Clone(), new Rectangle((int)image.OffsetX, (int)image.OffsetY, (int)image.Width, (int)image.Height), image.TimeStamp);
        }
    }
}

namespace SpinnakerNET.GenApi
{
    public class Node<T>
    {
        /// <summary>
        /// Value accepts any value at any time in this stub, and IsWritable stays true unless it is
        /// set. A Spinnaker node throws a SpinnakerException when it is written out of range or
        /// while it is not writable.
        /// </summary>
        public T Value { get; set; }
        public T Max { get; set; }
        public bool IsWritable { get; set; } = true;
        public override string ToString() => Convert.ToString(Value);
    }

    public enum PixelFormatEnums { Mono8 }
    public enum GainAutoEnums { Off, Continuous }
    public enum ExposureAutoEnums { Off, Continuous }
    public enum LineSelectorEnums { Line0, Line2, Line3 }
    public enum LineModeEnums { Output }
    public enum LineSourceEnums { Off, ExposureActive }
}
