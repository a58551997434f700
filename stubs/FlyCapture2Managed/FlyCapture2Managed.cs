// Stand-in for FlyCapture2Managed: the bus lists one USB camera while the CAMERA_FRAMES folder exists; the camera serves its image files as Mono8 frames cut to the Format7 window.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace FlyCapture2Managed
{
    public enum ErrorType { Failed, IsochNotStarted }
    public enum InterfaceType { Usb3, GigE }
    public enum PropertyType { AutoExposure, Gamma, Shutter, Gain }
    public enum VideoMode { VideoModeFormat7, NumberOfVideoModes }
    public enum FrameRate { FrameRateFormat7, NumberOfFrameRates }
    public enum Mode { Mode0 }
    public enum PixelFormat { PixelFormatMono8 }

    public class FC2Exception : Exception
    {
        public FC2Exception(ErrorType type, string message) : base(message) { Type = type; }
        public ErrorType Type { get; }
        public void Dispose() { }
    }

    public class ManagedPGRGuid { }

    public class ManagedBusManager
    {
        static readonly ManagedPGRGuid _guid = new ManagedPGRGuid();
        public uint GetNumOfCameras() => FrameFolder.Connected ? 1u : 0u;
        public ManagedPGRGuid GetCameraFromIndex(uint index) => index < GetNumOfCameras() ? _guid : throw new FC2Exception(ErrorType.Failed, "No camera at index " + index);
        /// <summary>
        /// Always Usb3 here, whatever the guid. The SDK reports the camera's actual interface.
        /// </summary>
        public InterfaceType GetInterfaceTypeFromGuid(ManagedPGRGuid guid) => InterfaceType.Usb3;
    }

    public class CameraInfo
    {
        public uint serialNumber;
        public string modelName;
        public override string ToString() => modelName;
    }

    public class CameraProperty
    {
        public CameraProperty(PropertyType type) { this.type = type; }
        public PropertyType type;
        public bool onOff;
        public bool autoManualMode;
        public uint valueA;
        public uint valueB;
    }

    public class CameraPropertyInfo
    {
        public uint min;
        public uint max;
    }

    public class EmbeddedImageInfoProperty { public bool onOff; }

    public class EmbeddedImageInfo
    {
        public EmbeddedImageInfoProperty timestamp = new EmbeddedImageInfoProperty();
        public EmbeddedImageInfoProperty ROIPosition = new EmbeddedImageInfoProperty();
    }

    public class TriggerMode { public uint mode, parameter, source; public bool onOff; }
    public class StrobeControl { public uint source, polarity; public float delay, duration; public bool onOff; }
    public class Format7Info { public uint maxWidth, maxHeight, imageVStepSize; }
    public class Format7PacketInfo { public uint recommendedBytesPerPacket; }

    public class Format7ImageSettings
    {
        public Mode mode;
        public PixelFormat pixelFormat;
        public uint offsetX, offsetY, width, height;
    }

    public struct TimeStamp { public uint cycleSeconds, cycleCount, cycleOffset; }
    public class ImageMetadata { public uint embeddedROIPosition; }

    /// <summary>A Mono8 frame; the embedded ROI word holds X in its high and Y in its low 16 bits.</summary>
    public class ManagedImage
    {
        byte[] _data;
        GCHandle _pin;
        public TimeStamp timeStamp;
        public ImageMetadata imageMetadata = new ImageMetadata();
        public uint cols, rows, stride;
        public uint dataSize => (uint)(_data?.Length ?? 0);
        public IntPtr data => _pin.IsAllocated ? _pin.AddrOfPinnedObject() : IntPtr.Zero;

        internal void Fill(byte[] pixels, uint width, uint height)
        {
            ReleaseBuffer();
            _data = pixels;
            _pin = GCHandle.Alloc(_data, GCHandleType.Pinned);
            cols = stride = width;
            rows = height;
        }

        /// <summary>
        /// The format argument is ignored and the Mono8 pixels are copied unchanged. The SDK
        /// converts to the requested pixel format.
        /// </summary>
        public void Convert(PixelFormat format, ManagedImage destination)
        {
            if (_data == null) throw new FC2Exception(ErrorType.Failed, "No image to convert");
            destination.Fill((byte[])_data.Clone(), cols, rows);
            destination.timeStamp = timeStamp;
            destination.imageMetadata.embeddedROIPosition = imageMetadata.embeddedROIPosition;
        }

        public void ReleaseBuffer()
        {
            if (_pin.IsAllocated) _pin.Free();
            _data = null;
        }
    }

    public abstract class ManagedCameraBase
    {
        private protected FrameFolder _sensor;
        private protected bool _capturing;
        private protected Format7ImageSettings _format7;
        EmbeddedImageInfo _embedded = new EmbeddedImageInfo();
        readonly Stopwatch _clock = new Stopwatch();
        readonly System.Collections.Generic.Dictionary<PropertyType, CameraProperty> _properties = new System.Collections.Generic.Dictionary<PropertyType, CameraProperty>();

        private protected FrameFolder Sensor => _sensor ?? throw new FC2Exception(ErrorType.Failed, "Camera not connected");

        /// <summary>Opens the camera; fails when the folder holds no image.</summary>
        public void Connect(ManagedPGRGuid guid)
        {
            try { _sensor = new FrameFolder(); }
            catch (IOException e) { throw new FC2Exception(ErrorType.Failed, e.Message); }
            _format7 = new Format7ImageSettings { width = (uint)_sensor.Width, height = (uint)_sensor.Height };
        }

        public CameraInfo GetCameraInfo() => new CameraInfo { serialNumber = (uint)FrameFolder.Name.GetHashCode(), modelName = FrameFolder.Name };
        /// <summary>
        /// This method and the other empty methods below (RestoreFromMemoryChannel, SetTriggerMode,
        /// SetGPIOPinDirection, SetStrobe, WriteRegister) do nothing here. The SDK sends each one
        /// to the camera.
        /// </summary>
        public void ResetStats() { }
        public void RestoreFromMemoryChannel(uint channel) { }
        public CameraProperty GetProperty(PropertyType type) => _properties.TryGetValue(type, out var p) ? p : new CameraProperty(type);
        public void SetProperty(CameraProperty property) => _properties[property.type] = property;
        /// <summary>
        /// Gives the same range, 1 to 4095, for every property type. The SDK reads each property's
        /// own limits from the camera.
        /// </summary>
        public CameraPropertyInfo GetPropertyInfo(PropertyType type) => new CameraPropertyInfo { min = 1, max = 4095 };
        public EmbeddedImageInfo GetEmbeddedImageInfo() => _embedded;
        public void SetEmbeddedImageInfo(EmbeddedImageInfo info) => _embedded = info;
        public void SetTriggerMode(TriggerMode trigger) { }
        public void SetGPIOPinDirection(uint pin, uint direction) { }
        public void SetStrobe(StrobeControl strobe) { }
        public void WriteRegister(uint address, uint value) { }

        public void StartCapture()
        {
            if (_capturing) throw new FC2Exception(ErrorType.Failed, "Capture already started");
            _ = Sensor;
            _capturing = true;
            _clock.Restart();
        }

        public void StopCapture()
        {
            if (!_capturing) throw new FC2Exception(ErrorType.IsochNotStarted, "Isoch not started");
            _capturing = false;
        }

        /// <summary>Waits a frame time (30 fps) and fills the image with the next frame cut to the Format7 window.</summary>
        public void RetrieveBuffer(ManagedImage image)
        {
            if (!_capturing) throw new FC2Exception(ErrorType.IsochNotStarted, "Isoch not started");
            // The SDK blocks until the camera delivers a frame. Here a fixed 33 ms sleep sets the
            // pace instead.
            Thread.Sleep(33);
            var window = new Rectangle((int)_format7.offsetX, (int)_format7.offsetY, (int)_format7.width, (int)_format7.height);
            image.Fill(Sensor.Next(window), _format7.width, _format7.height);
            var seconds = _clock.Elapsed.TotalSeconds;
            image.timeStamp = _embedded.timestamp.onOff
                ? new TimeStamp { cycleSeconds = (uint)seconds % 128, cycleCount = (uint)((seconds % 1) * 8000) }
                : new TimeStamp();
            image.imageMetadata.embeddedROIPosition = _embedded.ROIPosition.onOff ? _format7.offsetX << 16 | _format7.offsetY : 0;
        }
    }

    public class ManagedCamera : ManagedCameraBase
    {
        public Format7Info GetFormat7Info(Mode mode, ref bool supported)
        {
            supported = true;
            return new Format7Info { maxWidth = (uint)Sensor.Width, maxHeight = (uint)Sensor.Height, imageVStepSize = 2 };
        }

        public void GetVideoModeAndFrameRate(ref VideoMode videoMode, ref FrameRate frameRate)
        {
            _ = Sensor;
            videoMode = VideoMode.VideoModeFormat7;
            frameRate = FrameRate.FrameRateFormat7;
        }

        public void GetFormat7Configuration(Format7ImageSettings settings, ref uint packetSize, ref float percentage)
        {
            settings.mode = _format7.mode;
            settings.pixelFormat = _format7.pixelFormat;
            settings.offsetX = _format7.offsetX;
            settings.offsetY = _format7.offsetY;
            settings.width = _format7.width;
            settings.height = _format7.height;
            // packetSize is the window width and percentage is always 100 here. The SDK reports
            // the camera's actual values.
            packetSize = _format7.width;
            percentage = 100;
        }

        /// <summary>Valid when the window lies on the sensor.</summary>
        public Format7PacketInfo ValidateFormat7Settings(Format7ImageSettings settings, ref bool valid)
        {
            valid = settings.width > 0 && settings.height > 0 && settings.offsetX + settings.width <= Sensor.Width && settings.offsetY + settings.height <= Sensor.Height;
            return new Format7PacketInfo { recommendedBytesPerPacket = settings.width };
        }

        public void SetFormat7Configuration(Format7ImageSettings settings, uint packetSize)
        {
            bool valid = false;
            ValidateFormat7Settings(settings, ref valid);
            if (!valid) throw new FC2Exception(ErrorType.Failed, "Invalid Format7 settings");
            if (_capturing) throw new FC2Exception(ErrorType.Failed, "Cannot change the format while capturing");
            _format7 = settings;
        }

        /// <summary>
        /// Does nothing here. In the SDK it sets the video mode and frame rate on the camera.
        /// </summary>
        public void SetVideoModeAndFrameRate(VideoMode videoMode, FrameRate frameRate) { }
    }
}
