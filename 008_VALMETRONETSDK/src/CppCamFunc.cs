/*
 * Declares the managed side of a native camera library: static extern entry points that the
 * runtime binds by exported name from the DLL named in DVPCAMSDK using the cdecl convention, plus
 * sequential-layout structs whose field order and sizes must match the native ones byte for byte.
 * Most entry points take the integer camera id that the init calls write back and return an
 * emDSCameraStatus, with results coming back through ref parameters, caller-allocated arrays or
 * raw IntPtr memory. Frame data reaches managed code either through a DelegateProc handed to
 * CameraInit or CameraInit2, or through the buffer-filling capture calls. The class holds no state
 * beyond a constant.
 */
using System;
using System.Runtime.InteropServices;
using VALMETRO.NET.SDK;

/// <summary>
/// Internal, so these unchecked declarations can be reached only from inside this assembly. Every
/// member is static or a nested type, so no instance is ever needed to make a call.
/// </summary>
internal class CppCamFunc
{
    /// <summary>
    /// As a const, the string is copied into each DllImport attribute at compile time. The loader
    /// resolves the file on the first call to any entry point that uses it, not at startup, so a
    /// missing DLL appears as DllNotFoundException at that first call.
    /// </summary>
    public const string DVPCAMSDK = "VALMETRO_CAMSDK.dll";

    /// <summary>
    /// The raw pointers carry no size, so Length alone bounds the copy, counted in bytes. Both
    /// regions must span at least Length bytes, and nothing here checks that. No CallingConvention
    /// is given, so the platform default applies.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

    /// <summary>
    /// nIndex is one of the Win32 SM_ constants. For example, 0 (SM_CXSCREEN) gives the primary
    /// screen width in pixels and 1 (SM_CYSCREEN) its height. An index the system does not know
    /// yields 0.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// pCameraInfo is raw unmanaged memory, so the caller allocates it, for example with
    /// Marshal.AllocHGlobal, sized as piNums times Marshal.SizeOf of tDSCameraDevInfo. Each entry
    /// is then read back with Marshal.PtrToStructure at the base address plus the index times that
    /// size. Because piNums is passed by ref, the native side receives its address and can change
    /// the count the caller sees.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetDevList")]
    public static extern emDSCameraStatus CameraGetDevList(IntPtr pCameraInfo, ref int piNums);

    /// <summary>
    /// The string parameter has no CharSet, so it is marshaled as an ANSI char pointer. A name
    /// taken from tDSCameraDevInfo can be passed once it is cut at its first '\0'. The delegate is
    /// turned into a native function pointer, and the managed side must keep a reference to it for
    /// as long as native code may call it. Otherwise the garbage collector can reclaim it while the
    /// pointer is still in use. The int written to piCameraID is the kind of value the other entry
    /// points take as iCameraID.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraInit")]
    public static extern emDSCameraStatus CameraInit(CppCamFunc.DelegateProc pCallbackFunction, string lpszFriendlyName, IntPtr hWndDisplay, ref int piCameraID);

    /// <summary>
    /// Same as CameraInit with one extra argument, lpParam. It is an untyped pointer that the
    /// marshaler passes through unchanged and that this class never reads.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraInit2")]
    public static extern emDSCameraStatus CameraInit2(CppCamFunc.DelegateProc pCallbackFunction, string lpszFriendlyName, IntPtr hWndDisplay, IntPtr lpParam, ref int piCameraID);

    /// <summary>
    /// This variant takes no callback and no window handle. Frames opened this way can only be
    /// pulled with the buffer and capture calls, not pushed through a DelegateProc.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraInitEx")]
    public static extern emDSCameraStatus CameraInitEx(string lpszFriendlyName, ref int piCameraID);

    /// <summary>
    /// The struct is passed by ref, so the native side writes into the caller's copy. Its layout
    /// holds IntPtr fields, so its marshaled size differs between 32-bit and 64-bit processes. The
    /// process bitness must match the DLL's bitness for the fields to land in the right places.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetCapability")]
    public static extern emDSCameraStatus CameraGetCapability(int iCameraID, ref CppCamFunc.tDSCameraCapability sDSCameraCap);

    /// <summary>
    /// Nothing here tracks which ids are live. Passing the same id to other calls after this one is
    /// not prevented on the managed side.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraUnInit")]
    public static extern emDSCameraStatus CameraUnInit(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraPlay")]
    public static extern emDSCameraStatus CameraPlay(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraPause")]
    public static extern emDSCameraStatus CameraPause(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraStop")]
    public static extern emDSCameraStatus CameraStop(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraPowerUp")]
    public static extern emDSCameraStatus CameraPowerUp(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraPowerDown")]
    public static extern emDSCameraStatus CameraPowerDown(int iCameraID);

    /// <summary>
    /// Unlike its neighbours, this returns a bare address instead of a status, so a failure cannot
    /// be read as an emDSCameraStatus. The address carries no length, and the frame info passed by
    /// ref is the only description of the data.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraISP")]
    public static extern IntPtr CameraISP(int iCameraID, IntPtr pbyRAW, ref CppCamFunc.tDSFrameInfo psFrInfo);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetBayertoRGBType")]
    public static extern emDSCameraStatus CameraSetBayertoRGBType(int iCameraID, int iRawToRGBType);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetBayertoRGBType")]
    public static extern emDSCameraStatus CameraGetBayertoRGBType(int iCameraID, ref int piRawToRGBType);

    /// <summary>
    /// pbyRGB24 is a raw IntPtr, so the memory can come straight from a DelegateProc buffer or from
    /// CameraISP without being copied into a managed array first.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraDisplayRGB24")]
    public static extern emDSCameraStatus CameraDisplayRGB24(int iCameraID, IntPtr pbyRGB24, ref CppCamFunc.tDSFrameInfo psFrInfo);

    /// <summary>
    /// The struct is passed by value, so its 16 bytes are copied into the call, and any change the
    /// native side makes never reaches the caller. Its field order is width, height, horizontal
    /// offset, vertical offset.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraDisplayROISel")]
    public static extern emDSCameraStatus CameraDisplayROISel(int iCameraID, CppCamFunc.tDSROISize sROISize);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetDisplaySize")]
    public static extern emDSCameraStatus CameraSetDisplaySize(int iCameraID, int iWidth, int iHeight);

    /// <summary>
    /// The path travels as an ANSI string, like every string parameter in this class, so characters
    /// outside the system code page may not survive the conversion.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraStartRecordVideo")]
    public static extern emDSCameraStatus CameraStartRecordVideo(int iCameraID, string lpszRecordPath);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraStartRecordVideoEx")]
    public static extern emDSCameraStatus CameraStartRecordVideoEx(int iCameraID, string lpszRecordPath);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraStopRecordVideo")]
    public static extern emDSCameraStatus CameraStopRecordVideo(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetRecordFileSize")]
    public static extern emDSCameraStatus CameraSetRecordFileSize(int iCameraID, int iFileSize);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRecordFileSize")]
    public static extern emDSCameraStatus CameraGetRecordFileSize(int iCameraID, ref int piFileSize);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetRecordAVIQuality")]
    public static extern emDSCameraStatus CameraSetRecordAVIQuality(int iCameraID, int iQuality);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRecordAVIQuality")]
    public static extern emDSCameraStatus CameraGetRecordAVIQuality(int iCameraID, ref int piQuality);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetRecordEncoder")]
    public static extern emDSCameraStatus CameraSetRecordEncoder(int iCameraID, int iCodeType);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRecordEncoder")]
    public static extern emDSCameraStatus CameraGetRecordEncoder(int iCameraID, ref int piCodeType);

    /// <summary>
    /// Reports the rate through a single-precision float that the native side writes through the
    /// ref.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRecordRate")]
    public static extern emDSCameraStatus CameraGetRecordRate(int iCameraID, ref float pfRate);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraRecordFrame")]
    public static extern emDSCameraStatus CameraRecordFrame(int iCameraID, IntPtr pbyRGB, ref CppCamFunc.tDSFrameInfo psFrInfo);

    /// <summary>
    /// A blittable byte[] marked LPArray is pinned for the length of the call, and the native side
    /// receives the address of element 0. No length is passed, so the array must already be as
    /// large as the data the native side writes for the given emDataType. A null array reaches the
    /// native side as a null pointer.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageBuffer")]
    public static extern emDSCameraStatus CameraGetImageBuffer(int iCameraID, emDSDataType emDataType, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyBuffer);

    /// <summary>
    /// Takes the same data type and buffer shape as CameraGetImageBuffer. The array is pinned again
    /// for this call only, so the native side sees its address afresh each time.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraReleaseImageBuffer")]
    public static extern emDSCameraStatus CameraReleaseImageBuffer(int iCameraID, emDSDataType emDataType, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyBuffer);

    /// <summary>
    /// tDSFrameCount is three ints, 12 bytes, with no padding. The native side fills all three
    /// through the ref.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetFrameCount")]
    public static extern emDSCameraStatus CameraGetFrameCount(int iCameraID, ref CppCamFunc.tDSFrameCount psFrameCount);

    /// <summary>
    /// File type and quality each travel as a single byte, so only values from 0 to 255 can be
    /// expressed. An int narrowed with a cast wraps: for example, (byte)300 becomes 44.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraCaptureFile")]
    public static extern emDSCameraStatus CameraCaptureFile(int iCameraID, string lpszFileName, byte byFileType, byte byQuality);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraCaptureFileEx")]
    public static extern emDSCameraStatus CameraCaptureFileEx(int iCameraID, string lpszFileName, byte byFileType, byte byQuality);

    /// <summary>
    /// Here emDataType comes after the frame info, while CameraGetImageData puts it before. The
    /// enum and struct types differ, so swapping the order between the two calls fails to compile
    /// instead of passing wrong data.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraCaptureDataEx")]
    public static extern emDSCameraStatus CameraCaptureDataEx(int iCameraID, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyData, ref CppCamFunc.tDSFrameInfo psFrameInfo, emDSDataType emDataType);

    /// <summary>
    /// The pixel source is a managed byte[] pinned for the call, unlike CameraDisplayRGB24, which
    /// takes a raw IntPtr. Data held only at a native address must be copied into an array first,
    /// for example with Marshal.Copy.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSaveBMPFile")]
    public static extern emDSCameraStatus CameraSaveBMPFile(int iCameraID, string lpszFileName, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyRGB24, ref CppCamFunc.tDSFrameInfo psFrInfo);

    /// <summary>
    /// The native side writes image bytes into the pinned array and writes the frame description
    /// into psFrInfo. The array must already be sized for the chosen emDataType, because no length
    /// is passed.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageData")]
    public static extern emDSCameraStatus CameraGetImageData(int iCameraID, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyImageBuffer, emDSDataType emDataType, ref CppCamFunc.tDSFrameInfo psFrInfo);

    /// <summary>
    /// Combines an image buffer, a frame description and the byte-sized file type and quality used
    /// by CameraCaptureFile. The file name is marshaled as ANSI.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSaveCurrentImage")]
    public static extern emDSCameraStatus CameraSaveCurrentImage(int iCameraID, string lpszFileName, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyImageBuffer, ref CppCamFunc.tDSFrameInfo psFrInfo, byte byFileType, byte byQuality);

    /// <summary>
    /// Flags here and throughout this class are plain ints with no bool conversion, so callers pass
    /// the integer value directly.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetMirror")]
    public static extern emDSCameraStatus CameraSetMirror(int iCameraID, emDSMirrorDirection emDir, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetMirror")]
    public static extern emDSCameraStatus CameraGetMirror(int iCameraID, emDSMirrorDirection emDir, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetRotation")]
    public static extern emDSCameraStatus CameraSetRotation(int iCameraID, int iRotation);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRotation")]
    public static extern emDSCameraStatus CameraGetRotation(int iCameraID, ref int piRotation);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetMonochrome")]
    public static extern emDSCameraStatus CameraSetMonochrome(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetMonochrome")]
    public static extern emDSCameraStatus CameraGetMonochrome(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetInverse")]
    public static extern emDSCameraStatus CameraSetInverse(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetInverse")]
    public static extern emDSCameraStatus CameraGetInverse(int iCameraID, ref int pbEnable);

    /// <summary>
    /// The auto-exposure state is an int, while the target on the next setter is a byte. Parameter
    /// widths vary across this class, and each declaration must keep the width the native export
    /// expects.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAeState")]
    public static extern emDSCameraStatus CameraSetAeState(int iCameraID, int byAeState);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAeState")]
    public static extern emDSCameraStatus CameraGetAeState(int iCameraID, ref int pbAeState);

    /// <summary>
    /// Being a byte, the target is limited to 0 to 255 on the managed side before the native side
    /// applies any range of its own.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAeTarget")]
    public static extern emDSCameraStatus CameraSetAeTarget(int iCameraID, byte byAeTarget);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAeTarget")]
    public static extern emDSCameraStatus CameraGetAeTarget(int iCameraID, ref byte pbyAeTarget);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAEWindow")]
    public static extern emDSCameraStatus CameraSetAEWindow(int iCameraID, int iHOff, int iVOff, int iWidth, int iHeight);

    /// <summary>
    /// ulong is 8 bytes in both 32-bit and 64-bit processes, so this parameter's width does not
    /// change with bitness, unlike IntPtr.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetExposureTime")]
    public static extern emDSCameraStatus CameraSetExposureTime(int iCameraID, ulong uExposureTime);

    /// <summary>
    /// All three outputs are ref, not out, so C# requires each variable to be assigned before the
    /// call even though the native side overwrites it.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetExposureTime")]
    public static extern emDSCameraStatus CameraGetExposureTime(int iCameraID, ref ulong puExposureTime, ref ulong puExpTimeMax, ref ulong puExpTimeMin);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAeMode")]
    public static extern emDSCameraStatus CameraSetAeMode(int iCameraID, int iMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAeMode")]
    public static extern emDSCameraStatus CameraGetAeMode(int iCameraID, ref int piMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAeScheme")]
    public static extern emDSCameraStatus CameraSetAeScheme(int iCameraID, int iScheme);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAeScheme")]
    public static extern emDSCameraStatus CameraGetAeScheme(int iCameraID, ref int piScheme);

    /// <summary>
    /// Gain crosses as a 4-byte float with no scaling applied on the managed side.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAnalogGain")]
    public static extern emDSCameraStatus CameraSetAnalogGain(int iCameraID, float fAnalogGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAnalogGain")]
    public static extern emDSCameraStatus CameraGetAnalogGain(int iCameraID, ref float pfAnalogGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetDeadPixelCorrectionState")]
    public static extern emDSCameraStatus CameraSetDeadPixelCorrectionState(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetDeadPixelCorrectionState")]
    public static extern emDSCameraStatus CameraGetDeadPixelCorrectionState(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraCreateDefectCorrectionInfo")]
    public static extern emDSCameraStatus CameraCreateDefectCorrectionInfo(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetEdgeEnhance")]
    public static extern emDSCameraStatus CameraSetEdgeEnhance(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetEdgeEnhance")]
    public static extern emDSCameraStatus CameraGetEdgeEnhance(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetEdgeGain")]
    public static extern emDSCameraStatus CameraSetEdgeGain(int iCameraID, byte byEdgeGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetEdgeGain")]
    public static extern emDSCameraStatus CameraGetEdgeGain(int iCameraID, ref byte pbyEdgeGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetNoiseReductionState")]
    public static extern emDSCameraStatus CameraSetNoiseReductionState(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetNoiseReductionState")]
    public static extern emDSCameraStatus CameraGetNoiseReductionState(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetNoiseReductionGain")]
    public static extern emDSCameraStatus CameraSetNoiseReductionGain(int iCameraID, int iReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetNoiseReductionGain")]
    public static extern emDSCameraStatus CameraGetNoiseReductionGain(int iCameraID, ref int piReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSet3DNoiseReductionState")]
    public static extern emDSCameraStatus CameraSet3DNoiseReductionState(int iCameraID, int b3DReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGet3DNoiseReductionState")]
    public static extern emDSCameraStatus CameraGet3DNoiseReductionState(int iCameraID, ref int pb3DReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSet3DNoiseReduction")]
    public static extern emDSCameraStatus CameraSet3DNoiseReduction(int iCameraID, int i3DReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGet3DNoiseReduction")]
    public static extern emDSCameraStatus CameraGet3DNoiseReduction(int iCameraID, ref int pi3DReduction);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetOnceWB")]
    public static extern emDSCameraStatus CameraSetOnceWB(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAWBState")]
    public static extern emDSCameraStatus CameraSetAWBState(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAWBState")]
    public static extern emDSCameraStatus CameraGetAWBState(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetWBWindow")]
    public static extern emDSCameraStatus CameraSetWBWindow(int iCameraID, int iHOff, int iVOff, int iWidth, int iHeight);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraBlackLevelOnce")]
    public static extern emDSCameraStatus CameraBlackLevelOnce(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetBlackLevelState")]
    public static extern emDSCameraStatus CameraSetBlackLevelState(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetBlackLevelState")]
    public static extern emDSCameraStatus CameraGetBlackLevelState(int iCameraID, ref int pbEnable);

    /// <summary>
    /// Each channel level is a separate int, with iMaxValue as a fifth argument. The getter below
    /// returns only the three levels.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetBlackLevel")]
    public static extern emDSCameraStatus CameraSetBlackLevel(int iCameraID, int iLevelForR, int iLevelForG, int iLevelForB, int iMaxValue);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetBlackLevel")]
    public static extern emDSCameraStatus CameraGetBlackLevel(int iCameraID, ref int piLevelForR, ref int piLevelForG, ref int piLevelForB);

    /// <summary>
    /// Gains are set per channel in red, green, blue order. This matches the grouping of the min,
    /// max and default fields in tRgbGainRange.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGain")]
    public static extern emDSCameraStatus CameraSetGain(int iCameraID, float fRGain, float fGGain, float fBGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGain")]
    public static extern emDSCameraStatus CameraGetGain(int iCameraID, ref float pfRGain, ref float pfGGain, ref float pfBGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetColorEnhancement")]
    public static extern emDSCameraStatus CameraSetColorEnhancement(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetColorEnhancement")]
    public static extern emDSCameraStatus CameraGetColorEnhancement(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetSaturation")]
    public static extern emDSCameraStatus CameraSetSaturation(int iCameraID, byte bySaturation);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetSaturation")]
    public static extern emDSCameraStatus CameraGetSaturation(int iCameraID, ref byte pbySaturation);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGammaState")]
    public static extern emDSCameraStatus CameraSetGammaState(int iCameraID, int bGamma);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGammaState")]
    public static extern emDSCameraStatus CameraGetGammaState(int iCameraID, ref int pbGamma);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGamma")]
    public static extern emDSCameraStatus CameraSetGamma(int iCameraID, byte byGamma);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGamma")]
    public static extern emDSCameraStatus CameraGetGamma(int iCameraID, ref byte pbyGamma);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetContrastState")]
    public static extern emDSCameraStatus CameraSetContrastState(int iCameraID, int bContrast);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetContrastState")]
    public static extern emDSCameraStatus CameraGetContrastState(int iCameraID, ref int pbContrast);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetContrast")]
    public static extern emDSCameraStatus CameraSetContrast(int iCameraID, byte byContrast);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetContrast")]
    public static extern emDSCameraStatus CameraGetContrast(int iCameraID, ref byte pbyContrast);

    /// <summary>
    /// An enum parameter is marshaled as its underlying integral type, so the enum's numeric values
    /// must match those the native side uses.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetFrameSpeed")]
    public static extern emDSCameraStatus CameraSetFrameSpeed(int iCameraID, emDSFrameSpeed emFrameSpeed);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetFrameSpeed")]
    public static extern emDSCameraStatus CameraGetFrameSpeed(int iCameraID, ref emDSFrameSpeed pemFrameSpeed);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAntiFlick")]
    public static extern emDSCameraStatus CameraSetAntiFlick(int iCameraID, int bEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAntiFlick")]
    public static extern emDSCameraStatus CameraGetAntiFlick(int iCameraID, ref int pbEnable);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetLightFrequency")]
    public static extern emDSCameraStatus CameraSetLightFrequency(int iCameraID, emDSLightFrequency emFrequency);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetLightFrequency")]
    public static extern emDSCameraStatus CameraGetLightFrequency(int iCameraID, ref emDSLightFrequency pemFrequency);

    /// <summary>
    /// The trailing int flag is passed by value. In the getter below, the same flag stays by value
    /// while only the selection comes back through a ref.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetImageSizeSel")]
    public static extern emDSCameraStatus CameraSetImageSizeSel(int iCameraID, int iSel, int bCaputer);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageSizeSel")]
    public static extern emDSCameraStatus CameraGetImageSizeSel(int iCameraID, ref int piSel, int bCaputer);

    /// <summary>
    /// The argument order is offsets first, then width and height, whereas tDSROISize stores width
    /// and height first. Copying fields positionally between the two would swap sizes and offsets.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetImageSize")]
    public static extern emDSCameraStatus CameraSetImageSize(int iCameraID, int bReserve, int iHOff, int iVOff, int iWidth, int iHeight, int bCapture);

    /// <summary>
    /// Five values come back through refs, and the trailing flag goes in by value. Every ref
    /// variable must be assigned beforehand, even one the caller does not need.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageSize")]
    public static extern emDSCameraStatus CameraGetImageSize(int iCameraID, ref int pbROI, ref int piHOff, ref int piVOff, ref int piWidth, ref int piHeight, int bCapture);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetTransPackLen")]
    public static extern emDSCameraStatus CameraSetTransPackLen(int iCameraID, int iPack);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetTransPackLen")]
    public static extern emDSCameraStatus CameraGetTransPackLen(int iCameraID, ref int piPack);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetTimeStampUnit")]
    public static extern emDSCameraStatus CameraSetTimeStampUnit(int iCameraID, int iUnit);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetTimeStampUnit")]
    public static extern emDSCameraStatus CameraGetTimeStampUnit(int iCameraID, ref int piUnit);

    /// <summary>
    /// The parameter group is named by an enum that is marshaled as its integer value.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSaveParameter")]
    public static extern emDSCameraStatus CameraSaveParameter(int iCameraID, emDSParameterTeam emTeam);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraReadParameter")]
    public static extern emDSCameraStatus CameraReadParameter(int iCameraID, emDSParameterTeam emTeam);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSaveParameterToIni")]
    public static extern emDSCameraStatus CameraSaveParameterToIni(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraLoadParameterFromIni")]
    public static extern emDSCameraStatus CameraLoadParameterFromIni(int iCameraID);

    /// <summary>
    /// The ini path is an ANSI string. The non-Ex pair above takes no path at all.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSaveParameterToIniEx")]
    public static extern emDSCameraStatus CameraSaveParameterToIniEx(int iCameraID, string lpszIniPath);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraLoadParameterFromIniEx")]
    public static extern emDSCameraStatus CameraLoadParameterFromIniEx(int iCameraID, string lpszIniPath);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetCurrentParameterTeam")]
    public static extern emDSCameraStatus CameraGetCurrentParameterTeam(int iCameraID, ref emDSParameterTeam pemTeam);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraLoadDefaultParameter")]
    public static extern emDSCameraStatus CameraLoadDefaultParameter(int iCameraID);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetMediaType")]
    public static extern emDSCameraStatus CameraSetMediaType(int iCameraID, emDSDataType emMediaType);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetMediaType")]
    public static extern emDSCameraStatus CameraGetMediaType(int iCameraID, ref emDSDataType pemMediaType);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetMediaTypeSel")]
    public static extern emDSCameraStatus CameraSetMediaTypeSel(int iCameraID, int iSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetMediaTypeSel")]
    public static extern emDSCameraStatus CameraGetMediaTypeSel(int iCameraID, ref int piSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetRgbMatrixSel")]
    public static extern emDSCameraStatus CameraSetRgbMatrixSel(int iCameraID, int iSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetRgbMatrixSel")]
    public static extern emDSCameraStatus CameraGetRgbMatrixSel(int iCameraID, ref int piSel);

    /// <summary>
    /// A float[,] is marshaled as one contiguous block in row-major order, so element [r, c] of an
    /// n-column array sits at index r times n plus c. For example, in a 3 by 3 array, [1, 0] is the
    /// fourth float. No dimensions are passed.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraApplyColorMatrix")]
    public static extern emDSCameraStatus CameraApplyColorMatrix(int iCameraID, float[,] fMatrix);

    /// <summary>
    /// The mode crosses as a plain int. The managed side defines no named values for it.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetTriggerMode")]
    public static extern emDSCameraStatus CameraSetTriggerMode(int iCameraID, int iSnapMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetTriggerMode")]
    public static extern emDSCameraStatus CameraGetTriggerMode(int iCameraID, ref int piSnapMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraTrigger")]
    public static extern emDSCameraStatus CameraTrigger(int iCameraID);

    /// <summary>
    /// Width, delay and filter are uint, so negative values cannot be expressed. An int cast to
    /// uint wraps: for example, (uint)(-1) is 4294967295.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetTriggerPulse")]
    public static extern emDSCameraStatus CameraSetTriggerPulse(int iCameraID, int iPulseStyle, uint uPulseWidth, uint uDelay, uint uFilterWidth);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetTriggerPulse")]
    public static extern emDSCameraStatus CameraGetTriggerPulse(int iCameraID, ref int piPulseStyle, ref uint puPulseWidth, ref uint puDelay, ref uint puFilterWidth);

    /// <summary>
    /// Same shape as the trigger pulse setter without the filter width.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetStrobePulse")]
    public static extern emDSCameraStatus CameraSetStrobePulse(int iCameraID, int iPulseStyle, uint uPulseWidth, uint uDelay);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetStrobePulse")]
    public static extern emDSCameraStatus CameraGetStrobePulse(int iCameraID, ref int piPulseStyle, ref uint puPulseWidth, ref uint puDelay);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetExposureSelForTrig")]
    public static extern emDSCameraStatus CameraSetExposureSelForTrig(int iCameraID, int iSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetExposureSelForTrig")]
    public static extern emDSCameraStatus CameraGetExposureSelForTrig(int iCameraID, ref int piSel);

    /// <summary>
    /// The count travels as a byte, so it is limited to 0 to 255 despite the int-style name of its
    /// parameter.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetTriggerCount")]
    public static extern emDSCameraStatus CameraSetTriggerCount(int iCameraID, byte iSel);

    /// <summary>
    /// The trigger-specific setters from here on mirror the general ones above: selection,
    /// exposure, gain and image size each have a separate ForTrig entry point.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetResolutionModeSelForTrig")]
    public static extern emDSCameraStatus CameraSetResolutionModeSelForTrig(int iCameraID, int iSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetResolutionModeSelForTrig")]
    public static extern emDSCameraStatus CameraGetResolutionModeSelForTrig(int iCameraID, ref int piSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetImageSizeSelForTrig")]
    public static extern emDSCameraStatus CameraSetImageSizeSelForTrig(int iCameraID, int iSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageSizeSelForTrig")]
    public static extern emDSCameraStatus CameraGetImageSizeSelForTrig(int iCameraID, ref int piSel);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetExpTimeForTrig")]
    public static extern emDSCameraStatus CameraSetExpTimeForTrig(int iCameraID, ulong uExposureTime);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetExpTimeForTrig")]
    public static extern emDSCameraStatus CameraGetExpTimeForTrig(int iCameraID, ref ulong puExposureTime, ref ulong puExpTimeMax, ref ulong puExpTimeMin);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetAnalogGainForTrig")]
    public static extern emDSCameraStatus CameraSetAnalogGainForTrig(int iCameraID, float fAnalogGain);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetAnalogGainForTrig")]
    public static extern emDSCameraStatus CameraGetAnalogGainForTrig(int iCameraID, ref float pfAnalogGain);

    /// <summary>
    /// The argument order matches CameraSetImageSize but with no trailing flag.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetImageSizeForTrig")]
    public static extern emDSCameraStatus CameraSetImageSizeForTrig(int iCameraID, int bReserve, int iHOff, int iVOff, int iWidth, int iHeight);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetImageSizeForTrig")]
    public static extern emDSCameraStatus CameraGetImageSizeForTrig(int iCameraID, ref int pbROI, ref int piHOff, ref int piVOff, ref int piWidth, ref int piHeight);

    /// <summary>
    /// The array is pinned and passed as a pointer with no length of its own, so iSize must not
    /// exceed pbySN.Length. The native side reports through piWritten how many bytes it took.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraWriteSN")]
    public static extern emDSCameraStatus CameraWriteSN(int iCameraID, int iLevel, [MarshalAs(UnmanagedType.LPArray)] byte[] pbySN, int iSize, ref int piWritten);

    /// <summary>
    /// The native side reads into the pinned array up to iSize bytes and reports the count through
    /// piReaded. Bytes past that count are left as the caller had them.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraReadSN")]
    public static extern emDSCameraStatus CameraReadSN(int iCameraID, int iLevel, [MarshalAs(UnmanagedType.LPArray)] byte[] pbySN, int iSize, ref int piReaded);

    /// <summary>
    /// The struct contains a ByValArray, so it is not blittable. The marshaler copies it out to
    /// native memory and back after the call instead of pinning it. acDescription returns as a
    /// 32-byte array.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetPropertyPageInfo")]
    public static extern emDSCameraStatus CameraGetPropertyPageInfo(int iCameraID, ref CppCamFunc.tDSPropertyPageInfo psPageInfo, byte byType);

    /// <summary>
    /// The window handle and the byte-sized type are passed straight through.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraShowSettingPage")]
    public static extern emDSCameraStatus CameraShowSettingPage(int iCameraID, IntPtr hWndDisplay, byte byType);

    /// <summary>
    /// No length is passed with the uint[], so the array must already hold as many elements as the
    /// native side writes.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetSDKVersion")]
    public static extern emDSCameraStatus CameraGetSDKVersion([MarshalAs(UnmanagedType.LPArray)] uint[] Version);

    /// <summary>
    /// GPIO values are ushort, so 16 bits travel each way.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetUserGPIOIn")]
    public static extern emDSCameraStatus CameraGetUserGPIOIn(int iCameraID, ref ushort puGPIO);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetUserGPIOOut")]
    public static extern emDSCameraStatus CameraSetUserGPIOOut(int iCameraID, ushort uGPIO);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetUserGPIOOut")]
    public static extern emDSCameraStatus CameraGetUserGPIOOut(int iCameraID, ref ushort puGPIO);

    /// <summary>
    /// The parameter is by ref although it is named like an input, so the native side can write the
    /// value back to the caller.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetUserGPIOInEx")]
    public static extern emDSCameraStatus CameraGetUserGPIOInEx(int iCameraID, ref ushort uGPIO);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetUserGPIODirEx")]
    public static extern emDSCameraStatus CameraSetUserGPIODirEx(int iCameraID, ushort uGPIO);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetUserGPIODirEx")]
    public static extern emDSCameraStatus CameraGetUserGPIODirEx(int iCameraID, ref ushort uGPIO);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetUserGPIOModeEx")]
    public static extern emDSCameraStatus CameraSetUserGPIOModeEx(int iCameraID, int iMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetUserGPIOModeEx")]
    public static extern emDSCameraStatus CameraGetUserGPIOModeEx(int iCameraID, ref int piMode);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetStrobeOutStateEx")]
    public static extern emDSCameraStatus CameraSetStrobeOutStateEx(int iCameraID, int bStrobeOut);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetStrobeOutStateEx")]
    public static extern emDSCameraStatus CameraGetStrobeOutStateEx(int iCameraID, ref int pbStrobeOut);

    //----------- Functions for Gige ------------
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGigeAccessMode")]
    public static extern emDSCameraStatus CameraSetGigeAccessMode(int iCameraID, int iMode);

    /// <summary>
    /// The mode crosses as a plain int by ref, mirroring the setter above it.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGigeAccessMode")]
    public static extern emDSCameraStatus CameraGetGigeAccessMode(int iCameraID, ref int piMode);

    /// <summary>
    /// The int[] is passed as a pointer to its first element, 4 bytes per element, with no count.
    /// The native side decides how many elements it reads.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGigeFrameDestIP")]
    public static extern emDSCameraStatus CameraSetGigeFrameDestIP(int iCameraID, int[] iIP);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGigeFrameDestIP")]
    public static extern emDSCameraStatus CameraGetGigeFrameDestIP(int iCameraID, int[] iIP);

    /// <summary>
    /// The port is a plain int passed by value.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraSetGigeFrameDestPort")]
    public static extern emDSCameraStatus CameraSetGigeFrameDestPort(int iCameraID, int iPort);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGetGigeFrameDestPort")]
    public static extern emDSCameraStatus CameraGetGigeFrameDestPort(int iCameraID, ref int piPort);

    /// <summary>
    /// Passes an int[] address without a length, in the same way as the destination IP calls.
    /// </summary>
    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGigeJoinMulticas")]
    public static extern emDSCameraStatus CameraGigeJoinMulticas(int iCameraID, int[] iIP);

    [DllImport(CppCamFunc.DVPCAMSDK, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CameraGigeLeaveMulticas")]
    public static extern emDSCameraStatus CameraGigeLeaveMulticas(int iCameraID, int[] iIP);

    /// <summary>
    /// When handed to CameraInit or CameraInit2, an instance is marshaled as a native function
    /// pointer. pbyBuffer is a raw address that managed code can read only through Marshal methods,
    /// CameraDisplayRGB24 or CameraRecordFrame. sFrInfo arrives by reference, so changes made
    /// inside the handler write into the native struct. The delegate object must stay referenced
    /// while the camera can still call it.
    /// </summary>
    public delegate int DelegateProc(int CamemraID, IntPtr pbyBuffer, ref CppCamFunc.tDSFrameInfo sFrInfo);

    /// <summary>
    /// Min, max and default, as three ints making 12 bytes. The gamma, noise reduction, saturation
    /// and sharpness ranges have the same shape but are distinct types, so one cannot be assigned
    /// to another.
    /// </summary>
    public struct tContrastRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }

    /// <summary>
    /// On a 64-bit process, 4 bytes of padding follow iError so that pUser aligns to 8, making the
    /// struct 16 bytes. On a 32-bit process it is 8 bytes with no padding.
    /// </summary>
    public struct tDSCallback
    {
        public int iError;
        public IntPtr pUser;
    }

    /// <summary>
    /// C# structs default to sequential layout, so the native side sees fields strictly in
    /// declaration order. Reordering them breaks the layout, while renaming is harmless because
    /// marshaling uses position only. Odd names such as iImageSizeDec stand as they are.
    /// </summary>
    public struct tDSCameraCapability
    {
        /// <summary>
        /// The eight inline range structs come first, taking 20 + 28 + 36 + 5 × 12 = 144 bytes.
        /// That total is a multiple of 8, so pExposeDesc starts at offset 144 in both 32-bit and
        /// 64-bit processes.
        /// </summary>
        public CppCamFunc.tDSSensorInfo sSensorInfo;
        public CppCamFunc.tDSImageSizeRange sImageSizeRange;
        public CppCamFunc.tRgbGainRange sRgbGainRange;
        public CppCamFunc.tSaturationRange sSaturationRange;
        public CppCamFunc.tGammaRange sGammaRange;
        public CppCamFunc.tContrastRange sContrastRange;
        public CppCamFunc.tSharpnessRange sSharpnessRange;
        public CppCamFunc.tNoiseReductionRange sNoiseReductionRange;
        /// <summary>
        /// This opens nine pointer-count-default triples, which are 16 bytes each on 64-bit and 12
        /// bytes on 32-bit. The pointers are bare native addresses with no element type, so the
        /// reader picks the struct type and stride when walking them with Marshal.PtrToStructure.
        /// </summary>
        public IntPtr pExposeDesc;
        public int iExposeDesc;
        public int iExposeDefault;
        public IntPtr pTriggerDesc;
        public int iTriggerDesc;
        public int iTriggerDefault;
        public IntPtr pImageSizeDesc;
        public int iImageSizeDec;
        public int iImageSizeDefault;
        public IntPtr pMediaTypeDesc;
        public int iMediaTypdeDesc;
        public int iMediaTypeDefault;
        public IntPtr pResolutionModeDesc;
        public int iResolutionModeDesc;
        public int iResolutionModeDefault;
        public IntPtr pFrameSpeedDesc;
        public int iFrameSpeedDesc;
        public int iFrameSpeedDefault;
        public IntPtr pTimeStampDesc;
        public int iTimeStampDesc;
        public int iTimeStampDefault;
        public IntPtr pPackLenDesc;
        public int iPackLenDesc;
        public int iPackLenDefault;
        public IntPtr pRgbMatrixDesc;
        public int iRgbMaxtrixDesc;
        public int iRgbMatrixDefault;
        /// <summary>
        /// On 64-bit, the nine triples end at offset 288, and this int occupies 288 to 292.
        /// pModeDesc is then padded to 296. On 32-bit, the triples end at 252 and pModeDesc follows
        /// at 256 with no gap.
        /// </summary>
        public int bRomForSave;
        public IntPtr pModeDesc;
        public int iModeDesc;
        public int iModeDefault;
        /// <summary>
        /// The switch and value descriptions have a pointer and a count but no default field,
        /// unlike the earlier triples.
        /// </summary>
        public IntPtr pSwitchDesc;
        public int iSwitchDesc;
        public IntPtr pValueDesc;
        public int iValueDesc;
    }

    /// <summary>
    /// With no CharSet given, char is marshaled as a single ANSI byte. Each of the nine arrays is
    /// therefore 64 bytes, making the struct 4 + 9 × 64 = 580 bytes, which is the stride for
    /// walking the CameraGetDevList buffer.
    /// </summary>
    public struct tDSCameraDevInfo
    {
        public uint uVendorID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acVendorName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acProductSeries;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acProductName;

        /// <summary>
        /// The array always has 64 elements, so text shorter than that is followed by whatever else
        /// the native side left there. Cut at the first '\0' before using the name as a string, for
        /// example before passing it to CameraInit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acFriendlyName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acDevFileName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acFileName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acFirmwareVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acSensorType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] acPortType;
    }

    /// <summary>
    /// iIndex and the 32-byte description end at offset 36, but uiTargetMin needs 8-byte alignment,
    /// so 4 padding bytes put it at 40. The four floats sit at 64 to 80, and the struct ends at 112
    /// bytes.
    /// </summary>
    public struct tDSExpose
    {
        public int iIndex;

        /// <summary>
        /// The text is bytes rather than chars, so turning it into a string needs an explicit
        /// Encoding and trimming at the first zero byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;

        public ulong uiTargetMin;

        public ulong uiTargetMax;

        public ulong uiTargetDefault;

        public float fAnalogGainMin;

        public float fAnalogGainMax;

        public float fAnalogGainDefault;

        public float fAnalogGainStep;

        public ulong uiExposeTimeMin;

        public ulong uiExposeTimeMax;

        public ulong uiExposeTimeDefault;

        public ulong uiExposeTimeStep;
    }

    /// <summary>
    /// int, padding, ulong, float, padding, ulong: the fields land at offsets 0, 8, 16 and 24,
    /// making the struct 32 bytes, not the 24 the field sizes alone add up to.
    /// </summary>
    public struct tDSExposeParam
    {
        public int bAutoEnable;
        public ulong iAutoExposeTarget;
        public float fAnalogGain;
        public ulong iExposeTime;
    }

    public struct tDSFrameCount
    {
        public int iCap;
        public int iTotal;
        public int iLost;
    }

    /// <summary>
    /// Six uints and five ints fill 44 bytes, and uFrameID brings this to 48, so both ulongs fall
    /// on 8-byte boundaries without padding. The struct is 64 bytes in both process bitnesses.
    /// Every field is blittable, so a ref to it can be passed by address.
    /// </summary>
    public struct tDSFrameInfo
    {
        public uint uiMediaType;
        public uint uBytes;
        public uint uiHeight;
        public uint uiWidth;
        public uint uHOff;
        public uint uVOff;
        public int bHFlip;
        public int bVFlip;
        public int bTriggered;
        public int bTimeStampValid;
        public int bExpTimeValid;
        public uint uFrameID;
        public ulong uiTimeStamp;
        public ulong uiExpTime;
    }

    /// <summary>
    /// An index plus a 32-byte description make 36 bytes. After marshaling from native memory,
    /// acDescription always has 32 elements.
    /// </summary>
    public struct tDSFrameSpeed
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    /// <summary>
    /// An index, a 32-byte description and eight ints make 68 bytes. The offsets appear after the
    /// size, in the opposite order to the CameraSetImageSize arguments.
    /// </summary>
    public struct tDSImageSize
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;

        public int bIsBIN;

        public int bIsSkip;

        public int bIsZoom;

        public int iResolutionMode;

        public int iWidth;

        public int iHeight;

        public int iHOffset;

        public int iVOffset;
    }

    /// <summary>
    /// Height limits come before width limits here, while tDSROISize and tDSImageSize list width
    /// first. Seven ints make 28 bytes.
    /// </summary>
    public struct tDSImageSizeRange
    {
        public int iHeightMax;
        public int iHeightMin;
        public int iHeightDefault;
        public int iWidthMax;
        public int iWidthMin;
        public int iWidthDefault;
        public int bRoi;
    }

    /// <summary>
    /// An index, a description and the numeric media type make 40 bytes.
    /// </summary>
    public struct tDSMediaType
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;

        public int iMediaType;
    }

    /// <summary>
    /// Same shape as the other index-plus-description structs, with the text field named
    /// acModeName.
    /// </summary>
    public struct tDSModeDesc
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acModeName;
    }

    public struct tDSPackLength
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    /// <summary>
    /// bPage is an int flag, followed by a 32-byte description, for 36 bytes in total.
    /// </summary>
    public struct tDSPropertyPageInfo
    {
        public int bPage;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    /// <summary>
    /// Four ints make 16 bytes. This struct is passed by value to CameraDisplayROISel.
    /// </summary>
    public struct tDSROISize
    {
        public int iWidth;
        public int iHeight;
        public int iHOffset;
        public int iVOffset;
    }

    /// <summary>
    /// An index and a description are followed by eight ints, giving 68 bytes, the same size as
    /// tDSImageSize.
    /// </summary>
    public struct tDSResolutionMode
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;

        public int bBin;

        public int bSkip;

        public int bZoom;

        public int iWidthMax;

        public int iHeightMax;

        public int iHSampling;

        public int iVSampling;

        public int iReadOut;
    }

    public struct tDSRgbMatrixType
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    /// <summary>
    /// Five 4-byte fields, making 20 bytes. This is the first block inside tDSCameraCapability.
    /// </summary>
    public struct tDSSensorInfo
    {
        public uint uSensorType;
        public uint uSensorCount;
        public int bMono;
        public uint uPixForm;
        public int iFieldCount;
    }

    /// <summary>
    /// Like tDSModeDesc, but with a trailing int default, for 40 bytes.
    /// </summary>
    public struct tDSSwitchDesc
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acSwitchName;

        public int bDefault;
    }

    public struct tDSTimeStamp
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    public struct tDSTrigger
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acDescription;
    }

    /// <summary>
    /// Like tDSSwitchDesc, with the text in acValueName and a trailing default, for 40 bytes.
    /// </summary>
    public struct tDSValueDesc
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] acValueName;

        public int iDefault;
    }

    public struct tGammaRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }

    public struct tNoiseReductionRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }

    /// <summary>
    /// Nine floats, 36 bytes, grouped per channel as min, max, default in red, green, blue order,
    /// the same order CameraSetGain takes.
    /// </summary>
    public struct tRgbGainRange
    {
        public float fRGainMin;
        public float fRGainMax;
        public float fRGainDefault;
        public float fGGainMin;
        public float fGGainMax;
        public float fGGainDefault;
        public float fBGainMin;
        public float fBGainMax;
        public float fBGainDefault;
    }

    public struct tSaturationRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }

    /// <summary>
    /// The last of the eight inline blocks in tDSCameraCapability. It ends at offset 144.
    /// </summary>
    public struct tSharpnessRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }
}
