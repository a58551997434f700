/*
 * Exposes a native camera SDK to managed callers as static methods, converting between
 * caller-facing structs and the native-layout structs declared in CppCamFunc. Two entry points
 * bind straight to the native library to open a camera with a frame callback. Most other methods
 * forward to CppCamFunc, turning Boolean arguments into 1/0 integers and turning integer flags
 * back into Boolean by testing for exactly 1. Device enumeration and capability queries do the
 * heaviest work: they read native memory with pointer arithmetic and decode character or GB2312
 * byte buffers into managed strings. A camera ID filled in by an init call is the handle passed to
 * the per-camera methods, and frame-info structs are copied field by field into, and for some
 * calls back out of, the native layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using VALMETRO.NET.SDK;

namespace VALMETROCameraCLR
{
    /// <summary>
    /// Holds no instance state: every member is static, so callers keep the camera ID themselves
    /// and pass it to each per-camera call.
    /// </summary>
    public class valmetroCamera
    {

        /// <summary>
        /// Signature the native side uses to hand a frame back: the camera ID, a raw pointer to the
        /// frame bytes, and the frame info by reference. The instance passed to CameraInit or
        /// CameraInit2 must stay referenced by the caller for as long as the camera can call it,
        /// because the marshaller's function pointer does not keep the delegate alive against
        /// garbage collection.
        /// </summary>
        public delegate int DelegateProc(int CamemraID, IntPtr pbyBuffer, ref tDSFrameInfo sFrInfo);

        #region DSCamSDK Function API


        /// <summary>
        /// Bound directly to the native export with the Cdecl convention. The friendly name is
        /// marshalled with the default ANSI conversion, and the native side writes the new camera
        /// ID through piCameraID, which later calls take as their handle.
        /// </summary>
        [DllImport("VALMETRO_CAMSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern emDSCameraStatus CameraInit(DelegateProc pCallbackFunction, string lpszFriendlyName, IntPtr hWndDisplay, ref Int32 piCameraID);

        /// <summary>
        /// Same as CameraInit but carries one more opaque pointer, lpParam. This wrapper passes
        /// that pointer to the native side unchanged and never reads it.
        /// </summary>
        [DllImport("VALMETRO_CAMSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern emDSCameraStatus CameraInit2(DelegateProc pCallbackFunction, string lpszFriendlyName, IntPtr hWndDisplay, IntPtr lpParam, ref Int32 piCameraID);

        //-------------------------------------------------------------------------------------------------------

        public unsafe static emDSCameraStatus CameraGetDevList(ref tDSCameraDevInfo[] devInfo, ref Int32 piNums)
        {
            // Enumerates devices into the caller's array: the native call fills an unmanaged
            // buffer, then nine passes each convert one character field per device into a managed
            // string. The caller must size devInfo before the call, because its length caps how
            // many devices come back. Ret is whatever the native call reported and is returned
            // unchanged at the end.
            emDSCameraStatus Ret;
            // Starts at 0, so if the native call leaves the count untouched, none of the
            // conversion loops below run and piNums comes back 0.
            Int32 iNums = 0;
            // One native-layout struct per caller slot; the array is only a staging area for
            // reading fields out of the unmanaged buffer.
            CppCamFunc.tDSCameraDevInfo[] pDevInfo = new CppCamFunc.tDSCameraDevInfo[devInfo.Length];
            for (int i = 0; i < devInfo.Length; i++)
            {
                // Each of the nine text fields gets a 64-character buffer before any native data
                // is read. Marshal.PtrToStructure later replaces every entry it reads with a
                // freshly built struct.
                pDevInfo[i] = new CppCamFunc.tDSCameraDevInfo();
                pDevInfo[i].acVendorName = new Char[64];
                pDevInfo[i].acProductSeries = new Char[64];
                pDevInfo[i].acFriendlyName = new Char[64];
                pDevInfo[i].acProductName = new Char[64];
                pDevInfo[i].acDevFileName = new Char[64];
                pDevInfo[i].acFileName = new Char[64];
                pDevInfo[i].acFirmwareVersion = new Char[64];
                pDevInfo[i].acSensorType = new Char[64];
                pDevInfo[i].acPortType = new Char[64];
            }


            // Unmanaged room for 256 native structs, whatever the caller's array length. For
            // example, a struct that marshals to 1,000 bytes gives a 256,000-byte block. This
            // block is freed only at the end of the method, after every pass has read from it.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)) * 256);
            // The native side writes device records into ptr and the device count into iNums. The
            // status is kept in Ret and is not checked before the copies below.
            Ret = CppCamFunc.CameraGetDevList(ptr, ref iNums);
            // Clamps the reported count to the caller's capacity. If the native side reports 5
            // devices and devInfo has 3 slots, iNums becomes 3, the last two devices are dropped,
            // and piNums reports 3.
            if (iNums > devInfo.Length) iNums = devInfo.Length;
            piNums = iNums;


            // Nine accumulators, one per text field. Each is reset to empty after its value is
            // stored, so one device's text never leaks into the next.
            String acFriendlyName_Str = "";
            String acVendorName_Str = "";
            String acProductSeries_Str = "";
            String ProductName_Str = "";
            String acDevFileName_Str = "";
            String acFirmwareVersion_Str = "";
            String acSensorType_Str = "";
            String acPortType_Str = "";
            String FileName_Str = "";

            // First pass: friendly name and vendor ID. Each of the nine passes re-reads the same
            // records from the unmanaged buffer and converts a different field.
            for (int i = 0; i < iNums; i++)
            {

                // Record i starts at ptr + i * SizeOf; for example, with a 1,000-byte struct,
                // record 2 starts 2,000 bytes in. The pointer goes through Int64 so the sum keeps
                // full width on 64-bit processes before it becomes an IntPtr again.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                // Copies characters up to the first zero character, which ends the native C
                // string. An empty name (first character zero) gives an empty string.
                for (int j = 0; pDevInfo[i].acFriendlyName[j] != 0; j++)
                {
                    // Builds the string one character at a time. Because the loop stops at the
                    // first zero, characters after the terminator in the 64-element buffer are
                    // ignored.
                    acFriendlyName_Str = acFriendlyName_Str + pDevInfo[i].acFriendlyName[j];
                }

                {
                    // Only this pass copies the numeric vendor ID. The later passes touch string
                    // fields only.
                    devInfo[i].acFriendlyName = acFriendlyName_Str;
                    devInfo[i].uVendorID = pDevInfo[i].uVendorID;
                    // Reset before the next device so the accumulator starts empty.
                    acFriendlyName_Str = "";
                }
            }



            // Second pass: product name. It follows the same offset arithmetic and zero-terminated
            // scan as the first pass.
            for (int i = 0; i < iNums; i++)
            {

                // Re-marshals record i from the same unmanaged offset; the struct read by the
                // previous pass is overwritten.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acProductName[j] != 0; j++)
                {
                    ProductName_Str = ProductName_Str + pDevInfo[i].acProductName[j];
                }

                {
                    // Stores the product name; the accumulator is reset on the next line for the
                    // following device.
                    devInfo[i].acProductName = ProductName_Str;
                    ProductName_Str = "";
                }
            }


            // Third pass: product series.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acProductSeries[j] != 0; j++)
                {
                    acProductSeries_Str = acProductSeries_Str + pDevInfo[i].acProductSeries[j];
                }

                {
                    // Stores the product series and clears the accumulator for the next device.
                    devInfo[i].acProductSeries = acProductSeries_Str;
                    acProductSeries_Str = "";
                }
            }



            // Fourth pass: vendor name.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acVendorName[j] != 0; j++)
                {
                    acVendorName_Str = acVendorName_Str + pDevInfo[i].acVendorName[j];
                }

                {
                    // Stores the vendor name and clears the accumulator.
                    devInfo[i].acVendorName = acVendorName_Str;
                    acVendorName_Str = "";
                }
            }


            // Fifth pass: device file name.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acDevFileName[j] != 0; j++)
                {
                    acDevFileName_Str = acDevFileName_Str + pDevInfo[i].acDevFileName[j];
                }

                {
                    // Stores the device file name and clears the accumulator.
                    devInfo[i].acDevFileName = acDevFileName_Str;
                    acDevFileName_Str = "";
                }
            }

            // Sixth pass: file name (acFileName, a different field from acDevFileName).
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acFileName[j] != 0; j++)
                {
                    FileName_Str = FileName_Str + pDevInfo[i].acFileName[j];
                }

                {
                    // Stores the file name and clears the accumulator.
                    devInfo[i].acFileName = FileName_Str;
                    FileName_Str = "";
                }
            }

            // Seventh pass: firmware version text.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acFirmwareVersion[j] != 0; j++)
                {
                    acFirmwareVersion_Str = acFirmwareVersion_Str + pDevInfo[i].acFirmwareVersion[j];
                }

                {
                    // Stores the firmware text as the device reported it; the string is not
                    // parsed.
                    devInfo[i].acFirmwareVersion = acFirmwareVersion_Str;
                    acFirmwareVersion_Str = "";
                }
            }

            // Eighth pass: sensor type text.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acSensorType[j] != 0; j++)
                {
                    acSensorType_Str = acSensorType_Str + pDevInfo[i].acSensorType[j];
                }

                {
                    // Stores the sensor type text and clears the accumulator.
                    devInfo[i].acSensorType = acSensorType_Str;
                    acSensorType_Str = "";
                }
            }

            // Ninth and last pass: port type text.
            for (int i = 0; i < iNums; i++)
            {

                // The record is marshalled again at offset i * SizeOf from ptr.
                pDevInfo[i] = (CppCamFunc.tDSCameraDevInfo)Marshal.PtrToStructure((IntPtr)((Int64)ptr + (i * Marshal.SizeOf(typeof(CppCamFunc.tDSCameraDevInfo)))), typeof(CppCamFunc.tDSCameraDevInfo));
                for (int j = 0; pDevInfo[i].acPortType[j] != 0; j++)
                {
                    acPortType_Str = acPortType_Str + pDevInfo[i].acPortType[j];
                }

                {
                    // Stores the port type text and clears the accumulator.
                    devInfo[i].acPortType = acPortType_Str;
                    acPortType_Str = "";
                }
            }

            // Released only after all nine passes. The strings stored in devInfo are managed
            // copies, so nothing handed back refers to this block.
            Marshal.FreeHGlobal(ptr);
            // Returns the native status as is. The caller's slots beyond piNums are left as they
            // were.
            return Ret;

        }

        /// <summary>
        /// Opens a camera by friendly name without a callback or display window. The native side
        /// writes the resulting ID into piCameraID.
        /// </summary>
        public static emDSCameraStatus CameraInitEx(string FriendlyName, ref Int32 piCameraID)
        {
            return CppCamFunc.CameraInitEx(FriendlyName, ref piCameraID);
        }

        /// <summary>
        /// Reads the native capability struct, then rebuilds the caller's struct: scalar ranges are
        /// copied directly, integer flags become Boolean, and each native description array is
        /// walked by pointer and turned into a managed array of decoded strings.
        /// </summary>
        public unsafe static emDSCameraStatus CameraGetCapability(Int32  m_iCameraID, ref tDSCameraCapability sDSCameraCap)
        {

            emDSCameraStatus Ret;
            // Starts zeroed; the native call fills it, including counts and pointers to native
            // description arrays.
            CppCamFunc.tDSCameraCapability sCameraInfo = new CppCamFunc.tDSCameraCapability();
            {
               // Ret is not checked before the copying that follows; the conversion runs for any
               // status, and the status is returned at the end.
               Ret = CppCamFunc.CameraGetCapability(m_iCameraID, ref sCameraInfo);
            }

            //复制SensorInfo信息
            sDSCameraCap.sSensorInfo.uSensorType = sCameraInfo.sSensorInfo.uSensorType;
            // Sensor details are copied field by field because the managed and native structs
            // differ in field types.
            sDSCameraCap.sSensorInfo.uSensorCount = sCameraInfo.sSensorInfo.uSensorCount;
            // The flag is true only when the native value is exactly 1. For example, 0 or 2 both
            // give false.
            sDSCameraCap.sSensorInfo.bMono = sCameraInfo.sSensorInfo.bMono == 1 ? true : false;
            sDSCameraCap.sSensorInfo.uPixForm = sCameraInfo.sSensorInfo.uPixForm;
            // Field count is copied as a plain integer.
            sDSCameraCap.sSensorInfo.iFieldCount = sCameraInfo.sSensorInfo.iFieldCount;

            //复制ImageSizeRange信息
            sDSCameraCap.sImageSizeRange.iHeightMax = sCameraInfo.sImageSizeRange.iHeightMax;
            // Image size limits are copied unchanged; only the ROI flag below needs conversion.
            sDSCameraCap.sImageSizeRange.iHeightMin = sCameraInfo.sImageSizeRange.iHeightMin;
            sDSCameraCap.sImageSizeRange.iHeightDefault = sCameraInfo.sImageSizeRange.iHeightDefault;
            sDSCameraCap.sImageSizeRange.iWidthMax = sCameraInfo.sImageSizeRange.iWidthMax;
            sDSCameraCap.sImageSizeRange.iWidthMin = sCameraInfo.sImageSizeRange.iWidthMin;
            sDSCameraCap.sImageSizeRange.iWidthDefault = sCameraInfo.sImageSizeRange.iWidthDefault;
            // ROI support becomes true only for a native value of exactly 1.
            sDSCameraCap.sImageSizeRange.bRoi = sCameraInfo.sImageSizeRange.bRoi == 1 ? true : false;

            //复制Rgb增益信息
            sDSCameraCap.sRgbGainRange.fRGainMin = sCameraInfo.sRgbGainRange.fRGainMin;
            // RGB gain limits and defaults are copied as floats, three per channel.
            sDSCameraCap.sRgbGainRange.fRGainMax = sCameraInfo.sRgbGainRange.fRGainMax;
            sDSCameraCap.sRgbGainRange.fRGainDefault = sCameraInfo.sRgbGainRange.fRGainDefault;
            sDSCameraCap.sRgbGainRange.fGGainMin = sCameraInfo.sRgbGainRange.fGGainMin;
            sDSCameraCap.sRgbGainRange.fGGainMax = sCameraInfo.sRgbGainRange.fGGainMax;
            sDSCameraCap.sRgbGainRange.fGGainDefault = sCameraInfo.sRgbGainRange.fGGainDefault;
            sDSCameraCap.sRgbGainRange.fBGainMin = sCameraInfo.sRgbGainRange.fBGainMin;
            sDSCameraCap.sRgbGainRange.fBGainMax = sCameraInfo.sRgbGainRange.fBGainMax;
            sDSCameraCap.sRgbGainRange.fBGainDefault = sCameraInfo.sRgbGainRange.fBGainDefault;

            //复制饱和度信息
            sDSCameraCap.sSaturationRange.iMin = sCameraInfo.sSaturationRange.iMin;
            // Saturation range is copied as min, max and default integers.
            sDSCameraCap.sSaturationRange.iMax = sCameraInfo.sSaturationRange.iMax;
            sDSCameraCap.sSaturationRange.iDefault =  sCameraInfo.sSaturationRange.iDefault;

            //复制Gamma信息
            sDSCameraCap.sGammaRange.iMin = sCameraInfo.sGammaRange.iMin;
            // Gamma range is copied as min, max and default integers.
            sDSCameraCap.sGammaRange.iMax = sCameraInfo.sGammaRange.iMax;
            sDSCameraCap.sGammaRange.iDefault = sCameraInfo.sGammaRange.iDefault;

            //复制对比度信息
            sDSCameraCap.sContrastRange.iMin = sCameraInfo.sContrastRange.iMin;
            // Contrast range is copied as min, max and default integers.
            sDSCameraCap.sContrastRange.iMax = sCameraInfo.sContrastRange.iMax;
            sDSCameraCap.sContrastRange.iDefault = sCameraInfo.sContrastRange.iDefault;

            //复制Sharpness信息
            sDSCameraCap.sSharpnessRange.iMin = sCameraInfo.sSharpnessRange.iMin;
            // Sharpness range is copied as min, max and default integers.
            sDSCameraCap.sSharpnessRange.iMax = sCameraInfo.sSharpnessRange.iMax;
            sDSCameraCap.sSharpnessRange.iDefault = sCameraInfo.sSharpnessRange.iDefault;

            //复制NoiseReduction信息
            sDSCameraCap.sNoiseReductionRange.iMin = sCameraInfo.sNoiseReductionRange.iMin;
            // Noise-reduction range is copied as min, max and default integers.
            sDSCameraCap.sNoiseReductionRange.iMax = sCameraInfo.sNoiseReductionRange.iMax;
            sDSCameraCap.sNoiseReductionRange.iDefault = sCameraInfo.sNoiseReductionRange.iDefault;

            #region 复制结构体信息
            // Allocated only below as a source for Marshal.SizeOf, which gives the byte stride
            // between native exposure entries.
            CppCamFunc.tDSExpose[] SsExpose;
            // Shared cursor into native memory, reused by every description block below. Each
            // block resets it from its own base pointer before reading.
            IntPtr pos;

            //复制曝光信息
            if (sCameraInfo.iExposeDesc > 0)
            {
                // Exposure entries are decoded byte by byte at fixed offsets instead of through
                // PtrToStructure, so the offsets below must match the native entry layout exactly.
                SsExpose = new CppCamFunc.tDSExpose[sCameraInfo.iExposeDesc];
                pos = sCameraInfo.pExposeDesc;
                sDSCameraCap.pExposeDesc = new tDSExpose[sCameraInfo.iExposeDesc];
                // Scratch buffers sized to the widths read: 32 bytes of text, 4-byte ints and
                // floats, and 8-byte unsigned longs. They are reused for every entry.
                Byte[] byExposure = new Byte[32];
                Byte[] byIndex = new Byte[4];
                Byte[] by8 = new Byte[8];
                for (Int32 i = 0; i < sCameraInfo.iExposeDesc; i++)
                {

                    // Offset 0 holds a 4-byte index.
                    Marshal.Copy(pos, byIndex, 0, 4); //获取了iIndex
                    // BitConverter uses host byte order. The native memory belongs to the same
                    // process, so the order matches.
                    sDSCameraCap.pExposeDesc[i].iIndex = BitConverter.ToInt32(byIndex, 0);

                    // Offset 4 holds the 32-byte description, which ends at byte 36.
                    Marshal.Copy((IntPtr)((Int64)pos + 4), byExposure, 0, 32);  //获取了acDescription
                    // Decodes all 32 bytes as GB2312, so any zero bytes after the text stay in the
                    // string as NUL characters. On .NET Core and later this code page must be
                    // registered through CodePagesEncodingProvider, or GetEncoding throws.
                    sDSCameraCap.pExposeDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(byExposure);

                    // Reads at 40, not 36: the first 64-bit field after 36 bytes of data starts at
                    // the next multiple of 8, which leaves four padding bytes.
                    Marshal.Copy((IntPtr)((Int64)pos + 40), by8, 0, 8);  //获取了uiTargetMin
                    sDSCameraCap.pExposeDesc[i].uiTargetMin = BitConverter.ToUInt64(by8, 0);

                    // Target max follows at 48, eight bytes after target min.
                    Marshal.Copy((IntPtr)((Int64)pos + 48), by8, 0, 8);  //获取了uiTargetMax
                    sDSCameraCap.pExposeDesc[i].uiTargetMax = BitConverter.ToUInt64(by8, 0);

                    // Target default follows at 56.
                    Marshal.Copy((IntPtr)((Int64)pos + 56), by8, 0, 8);  //获取了uiTargetDefault
                    sDSCameraCap.pExposeDesc[i].uiTargetDefault = BitConverter.ToUInt64(by8, 0);


                    // Offset 64 starts four 4-byte floats for analog gain, at 64, 68, 72 and 76.
                    Marshal.Copy((IntPtr)((Int64)pos + 64), byIndex, 0, 4);  //获取了fAnalogGainMin
                    sDSCameraCap.pExposeDesc[i].fAnalogGainMin = BitConverter.ToSingle(byIndex, 0);

                    // Analog gain max sits at 68.
                    Marshal.Copy((IntPtr)((Int64)pos + 68), byIndex, 0, 4);  //获取了fAnalogGainMax
                    sDSCameraCap.pExposeDesc[i].fAnalogGainMax = BitConverter.ToSingle(byIndex, 0);

                    // Analog gain default sits at 72.
                    Marshal.Copy((IntPtr)((Int64)pos + 72), byIndex, 0, 4);  //获取了fAnalogGainDefault
                    sDSCameraCap.pExposeDesc[i].fAnalogGainDefault = BitConverter.ToSingle(byIndex, 0);


                    // Analog gain step sits at 76. The last float ends at 80, which is already
                    // 8-aligned for the next field.
                    Marshal.Copy((IntPtr)((Int64)pos + 76), byIndex, 0, 4);  //获取了fAnalogGainStep
                    sDSCameraCap.pExposeDesc[i].fAnalogGainStep = BitConverter.ToSingle(byIndex, 0);


                    // Offset 80 starts four 64-bit exposure-time fields, at 80, 88, 96 and 104.
                    Marshal.Copy((IntPtr)((Int64)pos + 80), by8, 0, 8);  //获取了uiExposeTimeMin
                    sDSCameraCap.pExposeDesc[i].uiExposeTimeMin = BitConverter.ToUInt64(by8, 0);

                    // Exposure time max sits at 88.
                    Marshal.Copy((IntPtr)((Int64)pos + 88), by8, 0, 8);  //获取了uiExposeTimeMax
                    sDSCameraCap.pExposeDesc[i].uiExposeTimeMax = BitConverter.ToUInt64(by8, 0);

                    // Exposure time default sits at 96.
                    Marshal.Copy((IntPtr)((Int64)pos + 96), by8, 0, 8);  //获取了uiExposeTimeDefault
                    sDSCameraCap.pExposeDesc[i].uiExposeTimeDefault = BitConverter.ToUInt64(by8, 0);

                    // Exposure time step sits at 104. This last field ends at byte 112, so the
                    // native entry is at least 112 bytes.
                    Marshal.Copy((IntPtr)((Int64)pos + 104), by8, 0, 8);  //获取了uiExposeTimeStep
                    sDSCameraCap.pExposeDesc[i].uiExposeTimeStep = BitConverter.ToUInt64(by8, 0);


                    // Advances by the marshalled size of the native exposure struct. For example,
                    // with a 112-byte stride, entry 3 starts 336 bytes past the base pointer.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsExpose[i]));
                }
            }

            // The count and default are copied even when the count is 0. In that case pExposeDesc
            // keeps whatever the caller's struct already held.
            sDSCameraCap.iExposeDesc = sCameraInfo.iExposeDesc;
            sDSCameraCap.iExposeDefault = sCameraInfo.iExposeDefault;

            CppCamFunc.tDSTrigger[] SsTrigger;


            //32+4
            if (sCameraInfo.iTriggerDesc > 0)
            {
                // Used only for its marshalled size (the stride) and as scratch space for each
                // 32-byte description.
                SsTrigger = new CppCamFunc.tDSTrigger[sCameraInfo.iTriggerDesc];
                // Starts 4 bytes into the first entry, so that entry's leading 4 bytes are
                // skipped. Stepping by the full stride keeps that +4 offset for every later entry.
                pos = (IntPtr)((Int64)sCameraInfo.pTriggerDesc + 4);        //PSDK_CAMERA_TRIGGER_DESC
                sDSCameraCap.pTriggerDesc = new tDSTrigger[sCameraInfo.iTriggerDesc];
                for (Int32 i = 0; i < sCameraInfo.iTriggerDesc; i++)
                {
                    // Each entry gets a fresh 32-byte buffer to receive the raw description bytes.
                    SsTrigger[i].acDescription = new Byte[32];

                    Marshal.Copy(pos, SsTrigger[i].acDescription, 0, 32);  //获取了 触发描述
                    // The decoded string keeps any trailing NUL bytes as characters.
                    sDSCameraCap.pTriggerDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsTrigger[i].acDescription);
                    // The index is set to the loop position, not read from native memory.
                    sDSCameraCap.pTriggerDesc[i].iIndex = i;
                    // Steps one native trigger entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsTrigger[i]));
                }
            }
            // The count and default are copied as is. With a zero count, pTriggerDesc keeps the
            // caller's prior value.
            sDSCameraCap.iTriggerDesc = sCameraInfo.iTriggerDesc;
            sDSCameraCap.iTriggerDefault = sCameraInfo.iTriggerDefault;

            //复制 图片尺寸
            CppCamFunc.tDSImageSize[] SsImageSize = new CppCamFunc.tDSImageSize[sCameraInfo.iImageSizeDec];
            // Unlike the other description blocks, image sizes have no count > 0 guard. With a
            // count of 0 the loop never reads memory, and pImageSizeDesc becomes an empty array
            // instead of keeping its prior value.
            pos = (IntPtr)((Int64)sCameraInfo.pImageSizeDesc + 4);          //PSDK_CAMERA_IMAGE_SIZE_DESC
            // A negative count would already have thrown OverflowException when the staging array
            // above was created.
            sDSCameraCap.pImageSizeDesc = new tDSImageSize[sCameraInfo.iImageSizeDec];
            for (Int32 i = 0; i < sCameraInfo.iImageSizeDec; i++)
            {
                SsImageSize[i].acDescription = new Byte[32];
                // Reads 32 description bytes, 4 bytes past each entry's start.
                Marshal.Copy(pos, SsImageSize[i].acDescription, 0, 32);  //获取了 图片尺寸描述
                sDSCameraCap.pImageSizeDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsImageSize[i].acDescription);
                // Steps by the marshalled size of the native image-size entry.
                pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsImageSize[i]));
            }
            // The count and default index are copied directly.
            sDSCameraCap.iImageSizeDec = sCameraInfo.iImageSizeDec;
            sDSCameraCap.iImageSizeDefault = sCameraInfo.iImageSizeDefault;


            // Guarded, so with a zero count pMediaTypeDesc keeps the caller's prior value while
            // iMediaTypdeDesc is set to 0 below.
            if (sCameraInfo.iMediaTypdeDesc > 0)
            {//复制图像媒体格式信息
                CppCamFunc.tDSMediaType[] SsMedia = new CppCamFunc.tDSMediaType[sCameraInfo.iMediaTypdeDesc];
                // Same pattern as the trigger block: skip 4 bytes into each entry, read 32 bytes
                // of text, then step by the native struct size.
                pos = (IntPtr)((Int64)sCameraInfo.pMediaTypeDesc + 4);        //PSDK_CAMERA_MEDIA_TYPE_DESC
                sDSCameraCap.pMediaTypeDesc = new tDSMediaType[sCameraInfo.iMediaTypdeDesc];
                for (Int32 i = 0; i < sCameraInfo.iMediaTypdeDesc; i++)
                {
                    SsMedia[i].acDescription = new Byte[32];

                    Marshal.Copy(pos, SsMedia[i].acDescription, 0, 32);  //获取媒体格式描述
                    // Decoded as GB2312, with trailing NUL bytes kept.
                    sDSCameraCap.pMediaTypeDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsMedia[i].acDescription);
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsMedia[i]));
                }
            }
            // The count is copied under the field's own spelling, iMediaTypdeDesc.
            sDSCameraCap.iMediaTypdeDesc = sCameraInfo.iMediaTypdeDesc;
            sDSCameraCap.iMediaTypeDefault = sCameraInfo.iMediaTypeDefault;

            // Resolution-mode descriptions are converted only when the native count is positive.
            if (sCameraInfo.iResolutionModeDesc > 0)
            {//复制分辨率
                CppCamFunc.tDSResolutionMode[] SsRsolutation = new CppCamFunc.tDSResolutionMode[sCameraInfo.iResolutionModeDesc];
                // Cursor starts 4 bytes into the first native resolution entry.
                pos = (IntPtr)((Int64)sCameraInfo.pResolutionModeDesc + 4);         //PSDK_CAMERA_RESOLUTION_MODE
                sDSCameraCap.pResolutionModeDesc = new tDSResolutionMode[sCameraInfo.iResolutionModeDesc];
                for (Int32 i = 0; i < sCameraInfo.iResolutionModeDesc; i++)
                {
                    SsRsolutation[i].acDescription = new Byte[32];
                    Marshal.Copy(pos, SsRsolutation[i].acDescription, 0, 32);  //获取分辨率描述
                    // Decodes the 32-byte text of entry i.
                    sDSCameraCap.pResolutionModeDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsRsolutation[i].acDescription);
                    // Steps one native resolution entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsRsolutation[i]));
                }
            }
            // The count and default are copied whether or not entries were converted.
            sDSCameraCap.iResolutionModeDesc = sCameraInfo.iResolutionModeDesc;
            sDSCameraCap.iResolutionModeDefault = sCameraInfo.iResolutionModeDefault;

            // Frame-speed descriptions are converted only when the native count is positive.
            if (sCameraInfo.iFrameSpeedDesc > 0)
            {//复制帧速度信息
                CppCamFunc.tDSFrameSpeed[] SsFrameSpeed = new CppCamFunc.tDSFrameSpeed[sCameraInfo.iFrameSpeedDesc];
                // Cursor starts 4 bytes into the first native frame-speed entry.
                pos = (IntPtr)((Int64)sCameraInfo.pFrameSpeedDesc + 4);         //PSDK_CAMERA_FRAME_SPEED
                sDSCameraCap.pFrameSpeedDesc = new tDSFrameSpeed[sCameraInfo.iFrameSpeedDesc];
                for (Int32 i = 0; i < sCameraInfo.iFrameSpeedDesc; i++)
                {
                    SsFrameSpeed[i].acDescription = new Byte[32];
                    Marshal.Copy(pos, SsFrameSpeed[i].acDescription, 0, 32);  //获取帧速度描述
                    // Decodes the 32-byte text of entry i.
                    sDSCameraCap.pFrameSpeedDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsFrameSpeed[i].acDescription);
                    // Steps one native frame-speed entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsFrameSpeed[i]));
                }
            }
            // The count and default are copied whether or not entries were converted.
            sDSCameraCap.iFrameSpeedDesc = sCameraInfo.iFrameSpeedDesc;
            sDSCameraCap.iFrameSpeedDefault = sCameraInfo.iFrameSpeedDefault;


            // Time-stamp descriptions are converted only when the native count is positive.
            if (sCameraInfo.iTimeStampDesc > 0)
            {//复制时间戳信息
                CppCamFunc.tDSTimeStamp[] SsTimeStamp = new CppCamFunc.tDSTimeStamp[sCameraInfo.iTimeStampDesc];
                // Cursor starts 4 bytes into the first native time-stamp entry.
                pos = (IntPtr)((Int64)sCameraInfo.pTimeStampDesc + 4);         //PSDK_CAMERA_TIME_STAMP
                sDSCameraCap.pTimeStampDesc = new tDSTimeStamp[sCameraInfo.iTimeStampDesc];
                for (Int32 i = 0; i < sCameraInfo.iTimeStampDesc; i++)
                {
                    SsTimeStamp[i].acDescription = new Byte[32];
                    Marshal.Copy(pos, SsTimeStamp[i].acDescription, 0, 32);  //获取时间戳描述
                    // Decodes the 32-byte text of entry i.
                    sDSCameraCap.pTimeStampDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsTimeStamp[i].acDescription);
                    // Steps one native time-stamp entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsTimeStamp[i]));
                }
            }
            // The count and default are copied whether or not entries were converted.
            sDSCameraCap.iTimeStampDesc = sCameraInfo.iTimeStampDesc;
            sDSCameraCap.iTimeStampDefault = sCameraInfo.iTimeStampDefault;


            // Packet-length descriptions are converted only when the native count is positive.
            if (sCameraInfo.iPackLenDesc > 0)
            {//复制包长度信息
                CppCamFunc.tDSPackLength[] SsPackLenD = new CppCamFunc.tDSPackLength[sCameraInfo.iPackLenDesc];
                // Cursor starts 4 bytes into the first native packet-length entry.
                pos = (IntPtr)((Int64)sCameraInfo.pPackLenDesc + 4);         //PSDK_CAMERA_PACK_LENGTH
                sDSCameraCap.pPackLenDesc = new tDSPackLength[sCameraInfo.iPackLenDesc];
                for (Int32 i = 0; i < sCameraInfo.iPackLenDesc; i++)
                {
                    SsPackLenD[i].acDescription = new Byte[32];
                    Marshal.Copy(pos, SsPackLenD[i].acDescription, 0, 32);  //获取包长度描述
                    // Decodes the 32-byte text of entry i.
                    sDSCameraCap.pPackLenDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsPackLenD[i].acDescription);
                    // Steps one native packet-length entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsPackLenD[i]));
                }
            }
            // The count and default are copied whether or not entries were converted.
            sDSCameraCap.iPackLenDesc = sCameraInfo.iPackLenDesc;
            sDSCameraCap.iPackLenDefault = sCameraInfo.iPackLenDefault;
            // Colour-matrix descriptions are converted only when the native count is positive.
            if (sCameraInfo.iRgbMaxtrixDesc > 0)
            {//复制色彩矩阵信息
                CppCamFunc.tDSRgbMatrixType[] SsRgbMatrixT = new CppCamFunc.tDSRgbMatrixType[sCameraInfo.iRgbMaxtrixDesc];
                // Cursor starts 4 bytes into the first native colour-matrix entry.
                pos = (IntPtr)((Int64)sCameraInfo.pRgbMatrixDesc + 4);       //PSDK_CAMERA_RGB_MATRIX_TYPE
                sDSCameraCap.pRgbMatrixDesc = new tDSRgbMatrixType[sCameraInfo.iRgbMaxtrixDesc];
                for (Int32 i = 0; i < sCameraInfo.iRgbMaxtrixDesc; i++)
                {
                    SsRgbMatrixT[i].acDescription = new Byte[32];
                    Marshal.Copy(pos, SsRgbMatrixT[i].acDescription, 0, 32);  //获取色彩矩阵描述
                    // Decodes the 32-byte text of entry i.
                    sDSCameraCap.pRgbMatrixDesc[i].acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(SsRgbMatrixT[i].acDescription);
                    // Steps one native colour-matrix entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsRgbMatrixT[i]));
                }
            }
            // The count field is spelled iRgbMaxtrixDesc on both sides; the default keeps the
            // usual spelling.
            sDSCameraCap.iRgbMaxtrixDesc = sCameraInfo.iRgbMaxtrixDesc;
            sDSCameraCap.iRgbMatrixDefault = sCameraInfo.iRgbMatrixDefault;
            // True only when the native flag is exactly 1.
            sDSCameraCap.bRomForSave = sCameraInfo.bRomForSave == 1 ? true : false;

            // Work-mode names are converted only when the native count is positive.
            if (sCameraInfo.iModeDesc > 0)
            {//复制工作模式
                CppCamFunc.tDSModeDesc[] SsModeD = new CppCamFunc.tDSModeDesc[sCameraInfo.iModeDesc];
                // Cursor starts 4 bytes into the first native mode entry; the 32 bytes read there
                // become acModeName.
                pos = (IntPtr)((Int64)sCameraInfo.pModeDesc + 4);                  // PSDK_CAMERA_MODE_DESC
                sDSCameraCap.pModeDesc = new tDSModeDesc[sCameraInfo.iModeDesc];
                for (Int32 i = 0; i < sCameraInfo.iModeDesc; i++)
                {
                    SsModeD[i].acModeName = new Byte[32];
                    Marshal.Copy(pos, SsModeD[i].acModeName, 0, 32);  //获取工作模式描述
                    // Decodes the mode name with GB2312, keeping trailing NUL bytes.
                    sDSCameraCap.pModeDesc[i].acModeName = System.Text.Encoding.GetEncoding("GB2312").GetString(SsModeD[i].acModeName);

                    // Steps one native mode entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsModeD[i]));
                }
            }
            sDSCameraCap.iModeDesc = sCameraInfo.iModeDesc;
            sDSCameraCap.iModeDesc = sCameraInfo.iModeDesc;

            // Switch names are converted only when the native count is positive.
            if (sCameraInfo.iSwitchDesc > 0)//复制开关类型信息
            {
                CppCamFunc.tDSSwitchDesc[] SsSwitch = new CppCamFunc.tDSSwitchDesc[sCameraInfo.iSwitchDesc];
                // Cursor starts 4 bytes into the first native switch entry.
                pos = (IntPtr)((Int64)sCameraInfo.pSwitchDesc + 4);
                sDSCameraCap.pSwitchDesc = new tDSSwitchDesc[sCameraInfo.iSwitchDesc];
                for (Int32 i = 0; i < sCameraInfo.iSwitchDesc; i++)
                {
                    SsSwitch[i].acSwitchName = new Byte[32];
                    Marshal.Copy(pos, SsSwitch[i].acSwitchName, 0, 32);  //获取开关类型描述
                    // Decodes the 32-byte switch name of entry i.
                    sDSCameraCap.pSwitchDesc[i].acSwitchName = System.Text.Encoding.GetEncoding("GB2312").GetString(SsSwitch[i].acSwitchName);
                    // Steps one native switch entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsSwitch[i]));
                }
            }

            // Only the count is copied for switches.
            sDSCameraCap.iSwitchDesc = sCameraInfo.iSwitchDesc;


            // Value names are converted only when the native count is positive.
            if (sCameraInfo.iValueDesc > 0)//复制参数类型信息
            {
                CppCamFunc.tDSValueDesc[] SsValue = new CppCamFunc.tDSValueDesc[sCameraInfo.iValueDesc];
                // Cursor starts 4 bytes into the first native value entry.
                pos = (IntPtr)((Int64)sCameraInfo.pValueDesc + 4);         //PSDK_CAMERA_VALUE_DESC
                sDSCameraCap.pValueDesc = new tDSValueDesc[sCameraInfo.iValueDesc];
                for (Int32 i = 0; i < sCameraInfo.iValueDesc; i++)
                {
                    SsValue[i].acValueName = new Byte[32];
                    Marshal.Copy(pos, SsValue[i].acValueName, 0, 32);  //获取参数类型描述
                    // Decodes the 32-byte value name of entry i.
                    sDSCameraCap.pValueDesc[i].acValueName = System.Text.Encoding.GetEncoding("GB2312").GetString(SsValue[i].acValueName);
                    // Steps one native value entry forward.
                    pos = (IntPtr)((Int64)pos + Marshal.SizeOf(SsValue[i]));
                }
            }
            // Only the count is copied for values.
            sDSCameraCap.iValueDesc = sCameraInfo.iValueDesc;
            #endregion
            // Returns the native status after all copying.
            return Ret;
        }

        /// <summary>
        /// Takes the ID from an init call and hands it back to the native side; this wrapper keeps
        /// no state to clear.
        /// </summary>
        public static emDSCameraStatus CameraUnInit(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraUnInit(m_iCameraID);
        }

        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraPlay(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraPlay(m_iCameraID);
        }

        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraPause(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraPause(m_iCameraID);
        }

        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraStop(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraStop(m_iCameraID);
        }

        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraPowerUp(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraPowerUp(m_iCameraID);
        }
        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraPowerDown(Int32 m_iCameraID)
        {
            return CppCamFunc.CameraPowerDown(m_iCameraID);
        }

        //-------------------------------------------------------------------------------------------------------
        public unsafe static IntPtr CameraISP(Int32 iCameraID, IntPtr pbyRAW, ref tDSFrameInfo psFrInfo)
        {

            // A native-layout copy of the caller's frame info, because the native struct stores
            // flags as integers.
            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();

            {
                // Numeric fields are copied unchanged.
                sFrInfo.uiMediaType = psFrInfo.uiMediaType;
                sFrInfo.uBytes = psFrInfo.uBytes;
                sFrInfo.uiHeight = psFrInfo.uiHeight;
                sFrInfo.uiWidth = psFrInfo.uiWidth;
                sFrInfo.uHOff = psFrInfo.uHOff;
                sFrInfo.uVOff = psFrInfo.uVOff;
                // Each Boolean becomes 1 or 0 for the native side.
                sFrInfo.bHFlip = psFrInfo.bHFlip ? 1 : 0;
                sFrInfo.bVFlip = psFrInfo.bVFlip ? 1 : 0;
                sFrInfo.bTriggered = psFrInfo.bTriggered ? 1 : 0;
                sFrInfo.bTimeStampValid = psFrInfo.bTimeStampValid ? 1 : 0;
                sFrInfo.bExpTimeValid = psFrInfo.bExpTimeValid ? 1 : 0;
                sFrInfo.uFrameID = psFrInfo.uFrameID;
                sFrInfo.uiTimeStamp = psFrInfo.uiTimeStamp;
                sFrInfo.uiExpTime = psFrInfo.uiExpTime;
            }

            // The native call takes the frame info by reference and may change it. The pointer it
            // returns is handed back unchanged, and this wrapper never reads or frees it.
            IntPtr Ret = CppCamFunc.CameraISP(iCameraID, pbyRAW, ref sFrInfo);

            // Copies every field back so native changes reach the caller.
            psFrInfo.uiMediaType = sFrInfo.uiMediaType;
            psFrInfo.uBytes = sFrInfo.uBytes;
            psFrInfo.uiHeight = sFrInfo.uiHeight;
            psFrInfo.uiWidth = sFrInfo.uiWidth;
            psFrInfo.uHOff = sFrInfo.uHOff;
            psFrInfo.uVOff = sFrInfo.uVOff;
            // A flag comes back true only if the native value is exactly 1. For example, true goes
            // in as 1 and comes back true, while a native 2 would come back false.
            psFrInfo.bHFlip = sFrInfo.bHFlip == 1 ? true : false;
            psFrInfo.bVFlip = sFrInfo.bVFlip == 1 ? true : false;
            psFrInfo.bTriggered = sFrInfo.bTriggered == 1 ? true : false;
            psFrInfo.bTimeStampValid = sFrInfo.bTimeStampValid == 1 ? true : false;
            psFrInfo.bExpTimeValid = sFrInfo.bExpTimeValid == 1 ? true : false;
            psFrInfo.uFrameID = sFrInfo.uFrameID;
            psFrInfo.uiTimeStamp = sFrInfo.uiTimeStamp;
            psFrInfo.uiExpTime = sFrInfo.uiExpTime;

            return Ret;
        }

        /// <summary>
        /// The conversion type is an integer passed straight through; no range check happens here.
        /// </summary>
        public static emDSCameraStatus CameraSetBayertoRGBType(Int32 iCameraID, Int32 iRawToRGBType)
        {
            return CppCamFunc.CameraSetBayertoRGBType(iCameraID, iRawToRGBType);
        }
        /// <summary>
        /// The native side writes the type directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetBayertoRGBType(Int32 iCameraID, ref Int32 piRawToRGBType)
        {
            return CppCamFunc.CameraGetBayertoRGBType(iCameraID, ref piRawToRGBType);
        }
        /// <summary>
        /// Copies the frame info into native layout one way only. Changes the native call makes to
        /// sFrInfo are not copied back to psFrInfo.
        /// </summary>
        public unsafe static emDSCameraStatus CameraDisplayRGB24(Int32 iCameraID, IntPtr pbyRGB24, ref tDSFrameInfo psFrInfo)
        {

            // Built fresh from the caller's values, with Boolean flags converted to 1/0 below.
            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();

            {
                sFrInfo.uiMediaType = psFrInfo.uiMediaType;
                sFrInfo.uBytes = psFrInfo.uBytes;
                sFrInfo.uiHeight = psFrInfo.uiHeight;
                sFrInfo.uiWidth = psFrInfo.uiWidth;
                sFrInfo.uHOff = psFrInfo.uHOff;
                sFrInfo.uVOff = psFrInfo.uVOff;
                sFrInfo.bHFlip = psFrInfo.bHFlip ? 1 : 0;
                sFrInfo.bVFlip = psFrInfo.bVFlip ? 1 : 0;
                sFrInfo.bTriggered = psFrInfo.bTriggered ? 1 : 0;
                sFrInfo.bTimeStampValid = psFrInfo.bTimeStampValid ? 1 : 0;
                sFrInfo.bExpTimeValid = psFrInfo.bExpTimeValid ? 1 : 0;
                sFrInfo.uFrameID = psFrInfo.uFrameID;
                sFrInfo.uiTimeStamp = psFrInfo.uiTimeStamp;
                sFrInfo.uiExpTime = psFrInfo.uiExpTime;
            }

            // The RGB24 pointer is passed as is; this wrapper neither checks nor pins it.
            return CppCamFunc.CameraDisplayRGB24(iCameraID, pbyRGB24, ref sFrInfo);
        }

        /// <summary>
        /// Translates the ROI rectangle into the native struct and passes it by value, so the
        /// native call cannot change the caller's copy.
        /// </summary>
        public unsafe static emDSCameraStatus CameraDisplayROISel(Int32 iCameraID, tDSROISize sROISize)
        {

            CppCamFunc.tDSROISize sROIedge = new CppCamFunc.tDSROISize();

            {
                // The four edges are copied one to one, with no bounds or non-negative check.
                sROIedge.iWidth = sROISize.iWidth;
                sROIedge.iHeight = sROISize.iHeight;
                sROIedge.iHOffset = sROISize.iHOffset;
                sROIedge.iVOffset = sROISize.iVOffset;
            }

            return CppCamFunc.CameraDisplayROISel(iCameraID, sROIedge);
        }

        /// <summary>
        /// Width and height go through unchecked.
        /// </summary>
        public static emDSCameraStatus CameraSetDisplaySize(Int32 iCameraID, Int32 iWidth, Int32 iHeight)
        {
            return CppCamFunc.CameraSetDisplaySize(iCameraID, iWidth, iHeight);
        }
        /// <summary>
        /// The path string is handed to CppCamFunc unchanged.
        /// </summary>
        public static emDSCameraStatus CameraStartRecordVideo(Int32 iCameraID, String lpszRecordPath)
        {
            return CppCamFunc.CameraStartRecordVideo(iCameraID, lpszRecordPath);
        }
        /// <summary>
        /// Same arguments as CameraStartRecordVideo, routed to the native Ex variant.
        /// </summary>
        public static emDSCameraStatus CameraStartRecordVideoEx(Int32 iCameraID, String lpszRecordPath)
        {
            return CppCamFunc.CameraStartRecordVideoEx(iCameraID, lpszRecordPath);
        }
        /// <summary>
        /// Forwards the ID unchanged and returns the native status as is.
        /// </summary>
        public static emDSCameraStatus CameraStopRecordVideo(Int32 iCameraID)
        {
            return CppCamFunc.CameraStopRecordVideo(iCameraID);
        }
        /// <summary>
        /// The size value goes through unchecked.
        /// </summary>
        public static emDSCameraStatus CameraSetRecordFileSize(Int32 iCameraID, Int32 iFileSize)
        {
            return CppCamFunc.CameraSetRecordFileSize(iCameraID, iFileSize);
        }
        /// <summary>
        /// The native side writes the size directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRecordFileSize(Int32 iCameraID, ref Int32 piFileSize)
        {
            return CppCamFunc.CameraGetRecordFileSize(iCameraID, ref piFileSize);
        }
        /// <summary>
        /// The quality value goes through unchecked.
        /// </summary>
        public static emDSCameraStatus CameraSetRecordAVIQuality(Int32 iCameraID, Int32 iQuality)
        {
            return CppCamFunc.CameraSetRecordAVIQuality(iCameraID, iQuality);
        }
        /// <summary>
        /// The native side writes the quality directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRecordAVIQuality(Int32 iCameraID, ref Int32 piQuality)
        {
            return CppCamFunc.CameraGetRecordAVIQuality(iCameraID, ref piQuality);
        }
        /// <summary>
        /// The encoder code is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetRecordEncoder(Int32 iCameraID, Int32 iCodeType)
        {
            return CppCamFunc.CameraSetRecordEncoder(iCameraID, iCodeType);
        }
        /// <summary>
        /// The native side writes the encoder code directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRecordEncoder(Int32 iCameraID, ref Int32 piCodeType)
        {
            return CppCamFunc.CameraGetRecordEncoder(iCameraID, ref piCodeType);
        }
        /// <summary>
        /// The rate comes back as a float written straight into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRecordRate(Int32 iCameraID, ref float pfRate)
        {
            return CppCamFunc.CameraGetRecordRate(iCameraID, ref pfRate);
        }

        /// <summary>
        /// Copies the frame info into native layout one way only, like CameraDisplayRGB24; the
        /// caller's struct is not updated.
        /// </summary>
        public unsafe static emDSCameraStatus CameraRecordFrame(Int32 iCameraID, IntPtr pbyRGB, ref tDSFrameInfo psFrInfo)
        {

            // Built from the caller's values, with flags converted to 1/0 below.
            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();
            {
                sFrInfo.uiMediaType = psFrInfo.uiMediaType;
                sFrInfo.uBytes = psFrInfo.uBytes;
                sFrInfo.uiHeight = psFrInfo.uiHeight;
                sFrInfo.uiWidth = psFrInfo.uiWidth;
                sFrInfo.uHOff = psFrInfo.uHOff;
                sFrInfo.uVOff = psFrInfo.uVOff;
                sFrInfo.bHFlip = psFrInfo.bHFlip ? 1 : 0;
                sFrInfo.bVFlip = psFrInfo.bVFlip ? 1 : 0;
                sFrInfo.bTriggered = psFrInfo.bTriggered ? 1 : 0;
                sFrInfo.bTimeStampValid = psFrInfo.bTimeStampValid ? 1 : 0;
                sFrInfo.bExpTimeValid = psFrInfo.bExpTimeValid ? 1 : 0;
                sFrInfo.uFrameID = psFrInfo.uFrameID;
                sFrInfo.uiTimeStamp = psFrInfo.uiTimeStamp;
                sFrInfo.uiExpTime = psFrInfo.uiExpTime;
            }

            // The RGB pointer is passed through unchanged.
            return CppCamFunc.CameraRecordFrame(iCameraID, pbyRGB, ref sFrInfo);
        }

        /// <summary>
        /// The caller allocates the byte array; its length is not checked here.
        /// </summary>
        public static emDSCameraStatus CameraGetImageBuffer(Int32 iCameraID, emDSDataType emDataType, Byte[] pbyBuffer)
        {
            return CppCamFunc.CameraGetImageBuffer(iCameraID, emDataType, pbyBuffer);
        }

        /// <summary>
        /// Takes the same array shape as CameraGetImageBuffer and forwards it unchanged.
        /// </summary>
        public static emDSCameraStatus CameraReleaseImageBuffer(Int32 iCameraID, emDSDataType emDataType, Byte[] pbyBuffer)
        {
            return CppCamFunc.CameraReleaseImageBuffer(iCameraID, emDataType, pbyBuffer);
        }

        /// <summary>
        /// Copies three counters out of the native struct; the caller's input values are not sent.
        /// </summary>
        public unsafe static emDSCameraStatus CameraGetFrameCount(Int32 iCameraID, ref tDSFrameCount psFrameCount)
        {

            CppCamFunc.tDSFrameCount sFrameCount = new CppCamFunc.tDSFrameCount();

            // The native side fills sFrameCount, which starts zeroed, so fields it does not write
            // come back as 0.
            emDSCameraStatus Ret = CppCamFunc.CameraGetFrameCount(iCameraID, ref sFrameCount);

            // Copied after the call for any status.
            psFrameCount.iCap = sFrameCount.iCap;
            psFrameCount.iLost = sFrameCount.iLost;
            psFrameCount.iTotal = sFrameCount.iTotal;
            return Ret;
        }

        /// <summary>
        /// File name, type and quality bytes are forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraCaptureFile(Int32 iCameraID, String lpszFileName, Byte byFileType, Byte byQuality)
        {
            return CppCamFunc.CameraCaptureFile(iCameraID, lpszFileName, byFileType, byQuality);
        }

        /// <summary>
        /// Same arguments as CameraCaptureFile, routed to the native Ex variant.
        /// </summary>
        public static emDSCameraStatus CameraCaptureFileEx(Int32 iCameraID, String lpszFileName, Byte byFileType, Byte byQuality)
        {
            return CppCamFunc.CameraCaptureFileEx(iCameraID, lpszFileName, byFileType, byQuality);
        }

        /// <summary>
        /// One-way copy outward: the native side fills a zeroed frame-info struct, and every field
        /// is then copied to the caller, so values the caller passed in are ignored.
        /// </summary>
        public unsafe static emDSCameraStatus CameraCaptureDataEx(Int32 iCameraID, Byte[] pbyData, ref tDSFrameInfo psFrameInfo, emDSDataType emDataType)
        {

            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();
            // The caller's byte array receives the data; its size must suit the requested data
            // type, and this wrapper does not check it.
            emDSCameraStatus Ret = CppCamFunc.CameraCaptureDataEx(iCameraID, pbyData, ref sFrInfo, emDataType);

            // Copied after the call for any status.
            psFrameInfo.uiMediaType = sFrInfo.uiMediaType;
            psFrameInfo.uBytes = sFrInfo.uBytes;
            psFrameInfo.uiHeight = sFrInfo.uiHeight;
            psFrameInfo.uiWidth = sFrInfo.uiWidth;
            psFrameInfo.uHOff = sFrInfo.uHOff;
            psFrameInfo.uVOff = sFrInfo.uVOff;
            // A flag comes back true only if the native value is exactly 1.
            psFrameInfo.bHFlip = sFrInfo.bHFlip == 1 ? true : false;
            psFrameInfo.bVFlip = sFrInfo.bVFlip == 1 ? true : false;
            psFrameInfo.bTriggered = sFrInfo.bTriggered == 1 ? true : false;
            psFrameInfo.bTimeStampValid = sFrInfo.bTimeStampValid == 1 ? true : false;
            psFrameInfo.bExpTimeValid = sFrInfo.bExpTimeValid == 1 ? true : false;
            psFrameInfo.uFrameID = sFrInfo.uFrameID;
            psFrameInfo.uiTimeStamp = sFrInfo.uiTimeStamp;
            psFrameInfo.uiExpTime = sFrInfo.uiExpTime;

            return Ret;
        }

        /// <summary>
        /// Sends the caller's frame info in native layout one way; psFrInfo is not updated
        /// afterwards.
        /// </summary>
        public unsafe static emDSCameraStatus CameraSaveBMPFile(Int32 iCameraID, String lpszFileName, Byte[] pbyRGB24, ref tDSFrameInfo psFrInfo)
        {

            // Built from the caller's values, with flags converted to 1/0 below.
            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();
            {
                sFrInfo.uiMediaType = psFrInfo.uiMediaType;
                sFrInfo.uBytes = psFrInfo.uBytes;
                sFrInfo.uiHeight = psFrInfo.uiHeight;
                sFrInfo.uiWidth = psFrInfo.uiWidth;
                sFrInfo.uHOff = psFrInfo.uHOff;
                sFrInfo.uVOff = psFrInfo.uVOff;
                sFrInfo.bHFlip = psFrInfo.bHFlip ? 1 : 0;
                sFrInfo.bVFlip = psFrInfo.bVFlip ? 1 : 0;
                sFrInfo.bTriggered = psFrInfo.bTriggered ? 1 : 0;
                sFrInfo.bTimeStampValid = psFrInfo.bTimeStampValid ? 1 : 0;
                sFrInfo.bExpTimeValid = psFrInfo.bExpTimeValid ? 1 : 0;
                sFrInfo.uFrameID = psFrInfo.uFrameID;
                sFrInfo.uiTimeStamp = psFrInfo.uiTimeStamp;
                sFrInfo.uiExpTime = psFrInfo.uiExpTime;
            }

            // The RGB24 array and file name go through unchanged.
            return CppCamFunc.CameraSaveBMPFile(iCameraID, lpszFileName, pbyRGB24, ref sFrInfo);
        }

        /// <summary>
        /// One-way copy outward, like CameraCaptureDataEx: the frame info the native side fills
        /// replaces every field of psFrInfo.
        /// </summary>
        public unsafe static emDSCameraStatus CameraGetImageData(Int32 iCameraID, Byte[] pbyImageBuffer, emDSDataType emDataType, ref tDSFrameInfo psFrInfo)
        {

            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();
            // The native side writes into the caller's buffer and into a zeroed sFrInfo.
            emDSCameraStatus Ret = CppCamFunc.CameraGetImageData(iCameraID, pbyImageBuffer, emDataType, ref sFrInfo);

            // Copied after the call for any status.
            psFrInfo.uiMediaType = sFrInfo.uiMediaType;
            psFrInfo.uBytes = sFrInfo.uBytes;
            psFrInfo.uiHeight = sFrInfo.uiHeight;
            psFrInfo.uiWidth = sFrInfo.uiWidth;
            psFrInfo.uHOff = sFrInfo.uHOff;
            psFrInfo.uVOff = sFrInfo.uVOff;
            // A flag comes back true only if the native value is exactly 1.
            psFrInfo.bHFlip = sFrInfo.bHFlip == 1 ? true : false;
            psFrInfo.bVFlip = sFrInfo.bVFlip == 1 ? true : false;
            psFrInfo.bTriggered = sFrInfo.bTriggered == 1 ? true : false;
            psFrInfo.bTimeStampValid = sFrInfo.bTimeStampValid == 1 ? true : false;
            psFrInfo.bExpTimeValid = sFrInfo.bExpTimeValid == 1 ? true : false;
            psFrInfo.uFrameID = sFrInfo.uFrameID;
            psFrInfo.uiTimeStamp = sFrInfo.uiTimeStamp;
            psFrInfo.uiExpTime = sFrInfo.uiExpTime;

            return Ret;
        }

        /// <summary>
        /// Sends the frame info describing pbyImageBuffer in native layout; the caller's struct is
        /// not updated afterwards.
        /// </summary>
        public unsafe static emDSCameraStatus CameraSaveCurrentImage(Int32 iCameraID, String lpszFileName,
                                                                          Byte[] pbyImageBuffer, ref tDSFrameInfo psFrInfo,
                                                                          Byte byFileType, Byte byQuality)
        {
            // Built from the caller's values, with flags converted to 1/0 below.
            CppCamFunc.tDSFrameInfo sFrInfo = new CppCamFunc.tDSFrameInfo();

            {
                sFrInfo.uiMediaType = psFrInfo.uiMediaType;
                sFrInfo.uBytes = psFrInfo.uBytes;
                sFrInfo.uiHeight = psFrInfo.uiHeight;
                sFrInfo.uiWidth = psFrInfo.uiWidth;
                sFrInfo.uHOff = psFrInfo.uHOff;
                sFrInfo.uVOff = psFrInfo.uVOff;
                sFrInfo.bHFlip = psFrInfo.bHFlip ? 1 : 0;
                sFrInfo.bVFlip = psFrInfo.bVFlip ? 1 : 0;
                sFrInfo.bTriggered = psFrInfo.bTriggered ? 1 : 0;
                sFrInfo.bTimeStampValid = psFrInfo.bTimeStampValid ? 1 : 0;
                sFrInfo.bExpTimeValid = psFrInfo.bExpTimeValid ? 1 : 0;
                sFrInfo.uFrameID = psFrInfo.uFrameID;
                sFrInfo.uiTimeStamp = psFrInfo.uiTimeStamp;
                sFrInfo.uiExpTime = psFrInfo.uiExpTime;
            }


            // File type and quality bytes go through unchanged.
            return CppCamFunc.CameraSaveCurrentImage(iCameraID, lpszFileName, pbyImageBuffer, ref sFrInfo, byFileType, byQuality);
        }

        /// <summary>
        /// The direction enum is passed unchanged, and the flag becomes 1 or 0.
        /// </summary>
        public static emDSCameraStatus CameraSetMirror(Int32 iCameraID, emDSMirrorDirection emDir, Boolean bEnable)
        {
            return CppCamFunc.CameraSetMirror(iCameraID, emDir, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the mirror state for one direction as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetMirror(Int32 iCameraID, emDSMirrorDirection emDir, ref Boolean pbEnable)
        {

            // Preset to 0, so if the native side does not write it, pbEnable comes back false.
            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetMirror(iCameraID, emDir, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The rotation value is an integer passed straight through, with no range check here.
        /// </summary>
        public static emDSCameraStatus CameraSetRotation(Int32 iCameraID, Int32 iRotation)
        {
            return CppCamFunc.CameraSetRotation(iCameraID, iRotation);
        }

        /// <summary>
        /// The native side writes the rotation directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRotation(Int32 iCameraID, ref Int32 piRotation)
        {
            return CppCamFunc.CameraGetRotation(iCameraID, ref piRotation);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetMonochrome(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetMonochrome(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the monochrome flag as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetMonochrome(Int32 iCameraID, ref Boolean pbEnable)
        {

            // Preset to 0, which yields false if the native side does not write it.
            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetMonochrome(iCameraID, ref iEnable);

            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetInverse(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetInverse(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the inverse flag as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetInverse(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetInverse(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// Despite the by prefix, the parameter is a Boolean and is sent as 1 or 0.
        /// </summary>
        public static emDSCameraStatus CameraSetAeState(Int32 iCameraID, Boolean byAeState)
        {
            return CppCamFunc.CameraSetAeState(iCameraID, byAeState ? 1 : 0);
        }

        /// <summary>
        /// Reads the auto-exposure state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetAeState(Int32 iCameraID, ref Boolean pbAeState)
        {

            Int32 ibAeState = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetAeState(iCameraID, ref ibAeState);

            // Only exactly 1 counts as enabled.
            pbAeState = ibAeState == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The target is a single byte, so it ranges from 0 to 255 before any native limit applies.
        /// </summary>
        public static emDSCameraStatus CameraSetAeTarget(Int32 iCameraID, Byte byAeTarget)
        {
            return CppCamFunc.CameraSetAeTarget(iCameraID, byAeTarget);
        }

        /// <summary>
        /// The native side writes the byte target directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetAeTarget(Int32 iCameraID, ref Byte pbyAeTarget)
        {
            return CppCamFunc.CameraGetAeTarget(iCameraID, ref pbyAeTarget);
        }

        /// <summary>
        /// Offsets and size pass through in the order offset then size, with no checks here.
        /// </summary>
        public static emDSCameraStatus CameraSetAEWindow(Int32 iCameraID, Int32 iHOff, Int32 iVOff, Int32 iWidth, Int32 iHeight)
        {
            return CppCamFunc.CameraSetAEWindow(iCameraID, iHOff, iVOff, iWidth, iHeight);
        }

        /// <summary>
        /// Exposure time is a 64-bit unsigned value forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetExposureTime(Int32 iCameraID, UInt64 uExposureTime)
        {
            return CppCamFunc.CameraSetExposureTime(iCameraID, uExposureTime);
        }

        /// <summary>
        /// One call returns the current value and both limits; the argument order is current, max,
        /// min.
        /// </summary>
        public static emDSCameraStatus CameraGetExposureTime(Int32 iCameraID, ref UInt64 puExposureTime, ref UInt64 puExpTimeMax, ref UInt64 puExpTimeMin)
        {
            return CppCamFunc.CameraGetExposureTime(iCameraID, ref puExposureTime, ref puExpTimeMax, ref puExpTimeMin);
        }

        /// <summary>
        /// The mode is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetAeMode(Int32 iCameraID, Int32 iMode)
        {
            return CppCamFunc.CameraSetAeMode(iCameraID, iMode);
        }

        /// <summary>
        /// The native side writes the mode directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetAeMode(Int32 iCameraID, ref Int32 piMode)
        {
            return CppCamFunc.CameraGetAeMode(iCameraID, ref piMode);
        }

        /// <summary>
        /// The scheme is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetAeScheme(Int32 iCameraID, Int32 iScheme)
        {
            return CppCamFunc.CameraSetAeScheme(iCameraID, iScheme);
        }
        /// <summary>
        /// The native side writes the scheme directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetAeScheme(Int32 iCameraID, ref Int32 piScheme)
        {
            return CppCamFunc.CameraGetAeScheme(iCameraID, ref piScheme);
        }

        /// <summary>
        /// The gain is a float forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetAnalogGain(Int32 iCameraID, float fAnalogGain)
        {
            return CppCamFunc.CameraSetAnalogGain(iCameraID, fAnalogGain);
        }
        /// <summary>
        /// The native side writes the gain directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetAnalogGain(Int32 iCameraID, ref float pfAnalogGain)
        {
            return CppCamFunc.CameraGetAnalogGain(iCameraID, ref pfAnalogGain);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetDeadPixelCorrectionState(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetDeadPixelCorrectionState(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the dead-pixel correction state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetDeadPixelCorrectionState(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetDeadPixelCorrectionState(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// Takes only the camera ID; all the work happens on the native side.
        /// </summary>
        public static emDSCameraStatus CameraCreateDefectCorrectionInfo(Int32 iCameraID)
        {
            return CppCamFunc.CameraCreateDefectCorrectionInfo(iCameraID);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetEdgeEnhance(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetEdgeEnhance(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the edge-enhance flag as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetEdgeEnhance(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetEdgeEnhance(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The gain is a single byte, from 0 to 255, forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetEdgeGain(Int32 iCameraID, Byte byEdgeGain)
        {
            return CppCamFunc.CameraSetEdgeGain(iCameraID, byEdgeGain);
        }

        /// <summary>
        /// The native side writes the byte gain directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetEdgeGain(Int32 iCameraID, ref Byte pbyEdgeGain)
        {
            return CppCamFunc.CameraGetEdgeGain(iCameraID, ref pbyEdgeGain);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetNoiseReductionState(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetNoiseReductionState(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the noise-reduction state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetNoiseReductionState(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetNoiseReductionState(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The reduction level is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetNoiseReductionGain(Int32 iCameraID, Int32 iReduction)
        {
            return CppCamFunc.CameraSetNoiseReductionGain(iCameraID, iReduction);
        }

        /// <summary>
        /// The native side writes the level directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetNoiseReductionGain(Int32 iCameraID, ref Int32 piReduction)
        {
            return CppCamFunc.CameraGetNoiseReductionGain(iCameraID, ref piReduction);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSet3DNoiseReductionState(Int32 iCameraID, Boolean b3DReduction)
        {
            return CppCamFunc.CameraSet3DNoiseReductionState(iCameraID, b3DReduction ? 1 : 0);
        }

        /// <summary>
        /// Reads the 3D noise-reduction state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGet3DNoiseReductionState(Int32 iCameraID, ref Boolean pb3DReduction)
        {

            Int32 i3DReduction = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGet3DNoiseReductionState(iCameraID, ref i3DReduction);

            // Only exactly 1 counts as enabled.
            pb3DReduction = i3DReduction == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The level is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSet3DNoiseReduction(Int32 iCameraID, Int32 i3DReduction)
        {
            return CppCamFunc.CameraSet3DNoiseReduction(iCameraID, i3DReduction);
        }

        /// <summary>
        /// The native side writes the level directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGet3DNoiseReduction(Int32 iCameraID, ref Int32 pi3DReduction)
        {
            return CppCamFunc.CameraGet3DNoiseReduction(iCameraID, ref pi3DReduction);
        }

        /// <summary>
        /// Takes only the camera ID and returns the native status.
        /// </summary>
        public static emDSCameraStatus CameraSetOnceWB(Int32 iCameraID)
        {
            return CppCamFunc.CameraSetOnceWB(iCameraID);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetAWBState(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetAWBState(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the auto white-balance state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetAWBState(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetAWBState(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The window arguments have the same order as CameraSetAEWindow: offsets, then size.
        /// </summary>
        public static emDSCameraStatus CameraSetWBWindow(Int32 iCameraID, Int32 iHOff, Int32 iVOff, Int32 iWidth, Int32 iHeight)
        {
            return CppCamFunc.CameraSetWBWindow(iCameraID, iHOff, iVOff, iWidth, iHeight);
        }

        /// <summary>
        /// Takes only the camera ID and returns the native status.
        /// </summary>
        public static emDSCameraStatus CameraBlackLevelOnce(Int32 iCameraID)
        {
            return CppCamFunc.CameraBlackLevelOnce(iCameraID);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetBlackLevelState(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetBlackLevelState(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the black-level state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetBlackLevelState(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetBlackLevelState(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// Per-channel levels plus a maximum value are forwarded unchanged; this wrapper does not
        /// compare the levels to the maximum.
        /// </summary>
        public static emDSCameraStatus CameraSetBlackLevel(Int32 iCameraID, Int32 iLevelForR, Int32 iLevelForG, Int32 iLevelForB, Int32 iMaxValue)
        {
            return CppCamFunc.CameraSetBlackLevel(iCameraID, iLevelForR, iLevelForG, iLevelForB, iMaxValue);
        }

        /// <summary>
        /// Returns only the three channel levels; the maximum given to the setter is not read back.
        /// </summary>
        public static emDSCameraStatus CameraGetBlackLevel(Int32 iCameraID, ref Int32 piLevelForR, ref Int32 piLevelForG, ref Int32 piLevelForB)
        {
            return CppCamFunc.CameraGetBlackLevel(iCameraID, ref piLevelForR, ref piLevelForG, ref piLevelForB);
        }

        /// <summary>
        /// The three channel gains are floats forwarded in R, G, B order.
        /// </summary>
        public static emDSCameraStatus CameraSetGain(Int32 iCameraID, float fRGain, float fGGain, float fBGain)
        {
            return CppCamFunc.CameraSetGain(iCameraID, fRGain, fGGain, fBGain);
        }

        /// <summary>
        /// The native side writes each gain straight into the caller's variables.
        /// </summary>
        public static emDSCameraStatus CameraGetGain(Int32 iCameraID, ref float pfRGain, ref float pfGGain, ref float pfBGain)
        {
            return CppCamFunc.CameraGetGain(iCameraID, ref pfRGain, ref pfGGain, ref pfBGain);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetColorEnhancement(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetColorEnhancement(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the colour-enhancement state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetColorEnhancement(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetColorEnhancement(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// A byte value from 0 to 255; the capability's saturation range gives the limits the
        /// device reports.
        /// </summary>
        public static emDSCameraStatus CameraSetSaturation(Int32 iCameraID, Byte bySaturation)
        {
            return CppCamFunc.CameraSetSaturation(iCameraID, bySaturation);
        }

        /// <summary>
        /// The native side writes the byte directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetSaturation(Int32 iCameraID, ref Byte pbySaturation)
        {
            return CppCamFunc.CameraGetSaturation(iCameraID, ref pbySaturation);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetGammaState(Int32 iCameraID, Boolean bGamma)
        {
            return CppCamFunc.CameraSetGammaState(iCameraID, bGamma ? 1 : 0);
        }

        /// <summary>
        /// Reads the gamma state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetGammaState(Int32 iCameraID, ref Boolean pbGamma)
        {

            Int32 iGamms = 0;
            emDSCameraStatus Ret = CppCamFunc.CameraGetGammaState(iCameraID, ref iGamms);
            // Only exactly 1 counts as enabled.
            pbGamma = iGamms == 1 ? true : false;
            return Ret;
        }

        /// <summary>
        /// A byte value; the capability's gamma range gives the limits the device reports.
        /// </summary>
        public static emDSCameraStatus CameraSetGamma(Int32 iCameraID, Byte byGamma)
        {
            return CppCamFunc.CameraSetGamma(iCameraID, byGamma);
        }

        /// <summary>
        /// The native side writes the byte directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetGamma(Int32 iCameraID, ref Byte pbyGamma)
        {
            return CppCamFunc.CameraGetGamma(iCameraID, ref pbyGamma);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetContrastState(Int32 iCameraID, Boolean bContrast)
        {
            return CppCamFunc.CameraSetContrastState(iCameraID, bContrast ? 1 : 0);
        }

        /// <summary>
        /// Reads the contrast state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetContrastState(Int32 iCameraID, ref Boolean pbContrast)
        {

            Int32 iContrast = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetContrastState(iCameraID, ref iContrast);

            // Only exactly 1 counts as enabled.
            pbContrast = iContrast == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// A byte value; the capability's contrast range gives the limits the device reports.
        /// </summary>
        public static emDSCameraStatus CameraSetContrast(Int32 iCameraID, Byte byContrast)
        {
            return CppCamFunc.CameraSetContrast(iCameraID, byContrast);
        }

        /// <summary>
        /// The native side writes the byte directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetContrast(Int32 iCameraID, ref Byte pbyContrast)
        {
            return CppCamFunc.CameraGetContrast(iCameraID, ref pbyContrast);
        }

        /// <summary>
        /// The speed enum is forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetFrameSpeed(Int32 iCameraID, emDSFrameSpeed emFrameSpeed)
        {
            return CppCamFunc.CameraSetFrameSpeed(iCameraID, emFrameSpeed);
        }

        /// <summary>
        /// The native side writes the enum directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetFrameSpeed(Int32 iCameraID, ref emDSFrameSpeed pemFrameSpeed)
        {
            return CppCamFunc.CameraGetFrameSpeed(iCameraID, ref pemFrameSpeed);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetAntiFlick(Int32 iCameraID, Boolean bEnable)
        {
            return CppCamFunc.CameraSetAntiFlick(iCameraID, bEnable ? 1 : 0);
        }

        /// <summary>
        /// Reads the anti-flicker state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetAntiFlick(Int32 iCameraID, ref Boolean pbEnable)
        {

            Int32 iEnable = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetAntiFlick(iCameraID, ref iEnable);

            // Only exactly 1 counts as enabled.
            pbEnable = iEnable == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The frequency enum is forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetLightFrequency(Int32 iCameraID, emDSLightFrequency emFrequency)
        {
            return CppCamFunc.CameraSetLightFrequency(iCameraID, emFrequency);
        }

        /// <summary>
        /// The native side writes the enum directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetLightFrequency(Int32 iCameraID, ref emDSLightFrequency pemFrequency)
        {
            return CppCamFunc.CameraGetLightFrequency(iCameraID, ref pemFrequency);
        }

        /// <summary>
        /// iSel indexes the image-size list from CameraGetCapability. bCaputer defaults to false
        /// and is sent as 1 or 0, so omitting it sends 0.
        /// </summary>
        public static emDSCameraStatus CameraSetImageSizeSel(Int32 iCameraID, Int32 iSel, Boolean bCaputer = false)
        {
            return CppCamFunc.CameraSetImageSizeSel(iCameraID, iSel, bCaputer ? 1 : 0);
        }

        /// <summary>
        /// Uses the same optional flag as the setter; the native side writes the index into piSel.
        /// </summary>
        public static emDSCameraStatus CameraGetImageSizeSel(Int32 iCameraID, ref Int32 piSel, Boolean bCaputer = false)
        {
            return CppCamFunc.CameraGetImageSizeSel(iCameraID, ref piSel, bCaputer ? 1 : 0);
        }

        /// <summary>
        /// Both Boolean arguments become 1/0 integers, and bCapture defaults to false when omitted.
        /// </summary>
        public static emDSCameraStatus CameraSetImageSize(Int32 iCameraID, Boolean bReserve, Int32 iHOff, Int32 iVOff, Int32 iWidth, Int32 iHeight, Boolean bCapture = false)
        {
            return CppCamFunc.CameraSetImageSize(iCameraID, bReserve ? 1 : 0, iHOff, iVOff, iWidth, iHeight,
                bCapture ? 1 : 0);
        }


        /// <summary>
        /// Only the ROI flag needs conversion; the offsets and size are written by the native side
        /// straight into the caller's variables.
        /// </summary>
        public static emDSCameraStatus CameraGetImageSize(Int32 iCameraID, ref Boolean pbROI, ref Int32 piHOff,
                                                               ref Int32 piVOff, ref Int32 piWidth, ref Int32 piHeight,
                                                               Boolean bCapture = false)
        {

            // Preset to 0, so pbROI is false unless the native side writes exactly 1.
            Int32 iROI = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetImageSize(iCameraID, ref iROI, ref piHOff, ref piVOff,
                                                                      ref piWidth, ref piHeight, bCapture ? 1 : 0);

            // Converted after the call for any status.
            pbROI = iROI == 1 ? true : false;

            return Ret;
        }

        /// <summary>
        /// The packet length is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetTransPackLen(Int32 iCameraID, Int32 iPack)
        {
            return CppCamFunc.CameraSetTransPackLen(iCameraID, iPack);
        }

        /// <summary>
        /// The native side writes the length directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetTransPackLen(Int32 iCameraID, ref Int32 piPack)
        {
            return CppCamFunc.CameraGetTransPackLen(iCameraID, ref piPack);
        }

        /// <summary>
        /// The unit is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetTimeStampUnit(Int32 iCameraID, Int32 iUnit)
        {
            return CppCamFunc.CameraSetTimeStampUnit(iCameraID, iUnit);
        }

        /// <summary>
        /// The native side writes the unit directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetTimeStampUnit(Int32 iCameraID, ref Int32 piUnit)
        {
            return CppCamFunc.CameraGetTimeStampUnit(iCameraID, ref piUnit);
        }


        /// <summary>
        /// The parameter-team enum is forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSaveParameter(Int32 iCameraID, emDSParameterTeam emTeam)
        {
            return CppCamFunc.CameraSaveParameter(iCameraID, emTeam);
        }

        /// <summary>
        /// Uses the same team enum as CameraSaveParameter.
        /// </summary>
        public static emDSCameraStatus CameraReadParameter(Int32 iCameraID, emDSParameterTeam emTeam)
        {
            return CppCamFunc.CameraReadParameter(iCameraID, emTeam);
        }

        /// <summary>
        /// Takes only the camera ID; the native side picks the destination.
        /// </summary>
        public static emDSCameraStatus CameraSaveParameterToIni(Int32 iCameraID)
        {
            return CppCamFunc.CameraSaveParameterToIni(iCameraID);
        }

        /// <summary>
        /// Takes only the camera ID; the native side picks the source.
        /// </summary>
        public static emDSCameraStatus CameraLoadParameterFromIni(Int32 iCameraID)
        {
            return CppCamFunc.CameraLoadParameterFromIni(iCameraID);
        }

        /// <summary>
        /// The path string goes through unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSaveParameterToIniEx(Int32 iCameraID, String lpszIniPath)
        {
            return CppCamFunc.CameraSaveParameterToIniEx(iCameraID, lpszIniPath);
        }

        /// <summary>
        /// The path string goes through unchanged.
        /// </summary>
        public static emDSCameraStatus CameraLoadParameterFromIniEx(Int32 iCameraID, String lpszIniPath)
        {
            return CppCamFunc.CameraLoadParameterFromIniEx(iCameraID, lpszIniPath);
        }

        /// <summary>
        /// The native side writes the current team directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetCurrentParameterTeam(Int32 iCameraID, ref emDSParameterTeam pemTeam)
        {
            return CppCamFunc.CameraGetCurrentParameterTeam(iCameraID, ref pemTeam);
        }

        /// <summary>
        /// Takes only the camera ID and returns the native status.
        /// </summary>
        public static emDSCameraStatus CameraLoadDefaultParameter(Int32 iCameraID)
        {
            return CppCamFunc.CameraLoadDefaultParameter(iCameraID);
        }

        /// <summary>
        /// The data-type enum is forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetMediaType(Int32 iCameraID, emDSDataType emMediaType)
        {
            return CppCamFunc.CameraSetMediaType(iCameraID, emMediaType);
        }

        /// <summary>
        /// The native side writes the enum directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetMediaType(Int32 iCameraID, ref emDSDataType pemMediaType)
        {
            return CppCamFunc.CameraGetMediaType(iCameraID, ref pemMediaType);
        }

        /// <summary>
        /// iSel indexes the media-type list from CameraGetCapability.
        /// </summary>
        public static emDSCameraStatus CameraSetMediaTypeSel(Int32 iCameraID, Int32 iSel)
        {
            return CppCamFunc.CameraSetMediaTypeSel(iCameraID, iSel);
        }

        /// <summary>
        /// The native side writes the index directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetMediaTypeSel(Int32 iCameraID, ref Int32 piSel)
        {
            return CppCamFunc.CameraGetMediaTypeSel(iCameraID, ref piSel);
        }

        /// <summary>
        /// iSel indexes the colour-matrix list from CameraGetCapability.
        /// </summary>
        public static emDSCameraStatus CameraSetRgbMatrixSel(Int32 iCameraID, Int32 iSel)
        {
            return CppCamFunc.CameraSetRgbMatrixSel(iCameraID, iSel);
        }

        /// <summary>
        /// The native side writes the index directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetRgbMatrixSel(Int32 iCameraID, ref Int32 piSel)
        {
            return CppCamFunc.CameraGetRgbMatrixSel(iCameraID, ref piSel);
        }

        /// <summary>
        /// The two-dimensional array is forwarded unchanged; its dimensions are not checked here.
        /// </summary>
        public static emDSCameraStatus CameraApplyColorMatrix(Int32 iCameraID, float[,] fMatrix)
        {
            return CppCamFunc.CameraApplyColorMatrix(iCameraID, fMatrix);
        }

        /// <summary>
        /// The mode is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetTriggerMode(Int32 iCameraID, Int32 iSnapMode)
        {
            return CppCamFunc.CameraSetTriggerMode(iCameraID, iSnapMode);
        }

        /// <summary>
        /// The native side writes the mode directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetTriggerMode(Int32 iCameraID, ref Int32 piSnapMode)
        {
            return CppCamFunc.CameraGetTriggerMode(iCameraID, ref piSnapMode);
        }

        /// <summary>
        /// Takes only the camera ID and returns the native status.
        /// </summary>
        public static emDSCameraStatus CameraTrigger(Int32 iCameraID)
        {
            return CppCamFunc.CameraTrigger(iCameraID);
        }

        /// <summary>
        /// Pulse style, width, delay and filter width are forwarded unchanged, the last three as
        /// unsigned 32-bit values.
        /// </summary>
        public static emDSCameraStatus CameraSetTriggerPulse(Int32 iCameraID, Int32 iPulseStyle, UInt32 uPulseWidth, UInt32 uDelay, UInt32 uFilterWidth)
        {
            return CppCamFunc.CameraSetTriggerPulse(iCameraID, iPulseStyle, uPulseWidth, uDelay, uFilterWidth);
        }

        /// <summary>
        /// The native side writes all four values straight into the caller's variables.
        /// </summary>
        public static emDSCameraStatus CameraGetTriggerPulse(Int32 iCameraID, ref Int32 piPulseStyle, ref UInt32 puPulseWidth, ref UInt32 puDelay, ref UInt32 puFilterWidth)
        {
            return CppCamFunc.CameraGetTriggerPulse(iCameraID, ref piPulseStyle, ref puPulseWidth, ref puDelay, ref puFilterWidth);
        }

        /// <summary>
        /// Same as the trigger pulse setter, minus the filter width.
        /// </summary>
        public static emDSCameraStatus CameraSetStrobePulse(Int32 iCameraID, Int32 iPulseStyle, UInt32 uPulseWidth, UInt32 uDelay)
        {
            return CppCamFunc.CameraSetStrobePulse(iCameraID, iPulseStyle, uPulseWidth, uDelay);
        }

        /// <summary>
        /// The native side writes the three values straight into the caller's variables.
        /// </summary>
        public static emDSCameraStatus CameraGetStrobePulse(Int32 iCameraID, ref Int32 piPulseStyle, ref UInt32 puPulseWidth, ref UInt32 puDelay)
        {
            return CppCamFunc.CameraGetStrobePulse(iCameraID, ref piPulseStyle, ref puPulseWidth, ref puDelay);
        }

        /// <summary>
        /// The exposure selection is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetExposureSelForTrig(Int32 iCameraID, Int32 iSel)
        { return CppCamFunc.CameraSetExposureSelForTrig(iCameraID, iSel); }

        /// <summary>
        /// The native side writes the selection directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetExposureSelForTrig(Int32 iCameraID, ref Int32 piSel)
        { return CppCamFunc.CameraGetExposureSelForTrig(iCameraID, ref piSel); }

        /// <summary>
        /// The count is a single byte even though the parameter is named iSel, so values run from 0
        /// to 255.
        /// </summary>
        public static emDSCameraStatus CameraSetTriggerCount(Int32 iCameraID, Byte iSel)
        {
            return CppCamFunc.CameraSetTriggerCount(iCameraID, iSel);
        }

        /// <summary>
        /// The resolution selection is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetResolutionModeSelForTrig(Int32 iCameraID, Int32 iSel)
        {
            return CppCamFunc.CameraSetResolutionModeSelForTrig(iCameraID, iSel);
        }

        /// <summary>
        /// The native side writes the selection directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetResolutionModeSelForTrig(Int32 iCameraID, ref Int32 piSel)
        {
            return CppCamFunc.CameraGetResolutionModeSelForTrig(iCameraID, ref piSel);
        }

        /// <summary>
        /// The image-size selection is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetImageSizeSelForTrig(Int32 iCameraID, Int32 iSel)
        {
            return CppCamFunc.CameraSetImageSizeSelForTrig(iCameraID, iSel);
        }

        /// <summary>
        /// The native side writes the selection directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetImageSizeSelForTrig(Int32 iCameraID, ref Int32 piSel)
        {
            return CppCamFunc.CameraGetImageSizeSelForTrig(iCameraID, ref piSel);
        }

        /// <summary>
        /// Exposure time for trigger mode is a 64-bit unsigned value forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetExpTimeForTrig(Int32 iCameraID, UInt64 uExposureTime)
        {
            return CppCamFunc.CameraSetExpTimeForTrig(iCameraID, uExposureTime);
        }

        /// <summary>
        /// Argument order matches CameraGetExposureTime: current, max, min.
        /// </summary>
        public static emDSCameraStatus CameraGetExpTimeForTrig(Int32 iCameraID, ref UInt64 puExposureTime, ref UInt64 puExpTimeMax, ref UInt64 puExpTimeMin)
        {
            return CppCamFunc.CameraGetExpTimeForTrig(iCameraID, ref puExposureTime, ref puExpTimeMax, ref puExpTimeMin);
        }

        /// <summary>
        /// The gain is a float forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetAnalogGainForTrig(Int32 iCameraID, float fAnalogGain)
        {
            return CppCamFunc.CameraSetAnalogGainForTrig(iCameraID, fAnalogGain);
        }

        /// <summary>
        /// The native side writes the gain directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetAnalogGainForTrig(Int32 iCameraID, ref float pfAnalogGain)
        {
            return CppCamFunc.CameraGetAnalogGainForTrig(iCameraID, ref pfAnalogGain);
        }

        /// <summary>
        /// Like CameraSetImageSize but with no capture flag; bReserve is sent as 1 or 0.
        /// </summary>
        public static emDSCameraStatus CameraSetImageSizeForTrig(Int32 iCameraID, Boolean bReserve, Int32 iHOff, Int32 iVOff, Int32 iWidth, Int32 iHeight)
        {
            return CppCamFunc.CameraSetImageSizeForTrig(iCameraID, bReserve ? 1 : 0, iHOff, iVOff, iWidth, iHeight);
        }

        public static emDSCameraStatus CameraGetImageSizeForTrig(Int32 iCameraID, ref Boolean pbROI, ref Int32 piHOff, ref Int32 piVOff, ref Int32 piWidth, ref Int32 piHeight)
        {
            // Preset to 0, so pbROI is false unless the native side writes exactly 1.
            Int32 iROI = 0;

            emDSCameraStatus Ret = CppCamFunc.CameraGetImageSizeForTrig(iCameraID, ref iROI, ref piHOff, ref piVOff, ref piWidth, ref piHeight);

            // Converted after the call for any status; the other outputs are already in the
            // caller's variables.
            pbROI = iROI == 1 ? true : false;
            return Ret;

        }

        /// <summary>
        /// iSize is passed separately from the array; this wrapper does not compare it with
        /// pbySN.Length.
        /// </summary>
        public static emDSCameraStatus CameraWriteSN(Int32 iCameraID, Int32 iLevel, Byte[] pbySN, Int32 iSize, ref Int32 piWritten)
        {
            return CppCamFunc.CameraWriteSN(iCameraID, iLevel, pbySN, iSize, ref piWritten);
        }

        /// <summary>
        /// The native side fills pbySN and reports the count in piReaded; iSize is not checked
        /// against the array length here.
        /// </summary>
        public static emDSCameraStatus CameraReadSN(Int32 iCameraID, Int32 iLevel, Byte[] pbySN, Int32 iSize, ref Int32 piReaded)
        {
            return CppCamFunc.CameraReadSN(iCameraID, iLevel, pbySN, iSize, ref piReaded);
        }

        /// <summary>
        /// Converts the page info: description bytes are decoded as GB2312 and the page flag
        /// becomes Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetPropertyPageInfo(Int32 iCameraID, ref tDSPropertyPageInfo psPageInfo, Byte byType)
        {
            // Starts zeroed; the native call fills it.
            CppCamFunc.tDSPropertyPageInfo sPageInfo = new CppCamFunc.tDSPropertyPageInfo();

            emDSCameraStatus Ret = CppCamFunc.CameraGetPropertyPageInfo(iCameraID, ref sPageInfo, byType);

            // Decodes the whole description buffer, so trailing NUL bytes stay in the string.
            psPageInfo.acDescription = System.Text.Encoding.GetEncoding("GB2312").GetString(sPageInfo.acDescription);
            // True only when the native flag is exactly 1.
            psPageInfo.bPage = sPageInfo.bPage == 1 ? true : false;


            return Ret;

        }

        /// <summary>
        /// The window handle is passed as an IntPtr unchanged.
        /// </summary>
        public static emDSCameraStatus CameraShowSettingPage(Int32 iCameraID, IntPtr hWndDisplay, Byte byType)
        {
            return CppCamFunc.CameraShowSettingPage(iCameraID, hWndDisplay, byType);
        }

        /// <summary>
        /// The caller allocates the array; the native side decides how many elements it writes.
        /// </summary>
        public static emDSCameraStatus CameraGetSDKVersion(UInt32[] Version)
        {
            return CppCamFunc.CameraGetSDKVersion(Version);
        }

        /// <summary>
        /// Input levels come back as a 16-bit value written into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetUserGPIOIn(Int32 iCameraID, ref UInt16 puGPIO)
        {
            return CppCamFunc.CameraGetUserGPIOIn(iCameraID, ref puGPIO);
        }

        /// <summary>
        /// The output value is a 16-bit value forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetUserGPIOOut(Int32 iCameraID, UInt16 uGPIO)
        {
            return CppCamFunc.CameraSetUserGPIOOut(iCameraID, uGPIO);
        }

        /// <summary>
        /// The native side writes the 16-bit value directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetUserGPIOOut(Int32 iCameraID, ref UInt16 puGPIO)
        {
            return CppCamFunc.CameraGetUserGPIOOut(iCameraID, ref puGPIO);
        }

        /// <summary>
        /// The parameter is by reference, so the native side writes the value into the caller's
        /// variable.
        /// </summary>
        public static emDSCameraStatus CameraGetUserGPIOInEx(Int32 iCameraID, ref UInt16 uGPIO)
        {
            return CppCamFunc.CameraGetUserGPIOInEx(iCameraID, ref uGPIO);
        }

        /// <summary>
        /// The direction value is 16 bits, forwarded unchanged.
        /// </summary>
        public static emDSCameraStatus CameraSetUserGPIODirEx(Int32 iCameraID, UInt16 uGPIO)
        {
            return CppCamFunc.CameraSetUserGPIODirEx(iCameraID, uGPIO);
        }

        /// <summary>
        /// The native side writes the 16-bit value directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetUserGPIODirEx(Int32 iCameraID, ref UInt16 uGPIO)
        {
            return CppCamFunc.CameraGetUserGPIODirEx(iCameraID, ref uGPIO);
        }

        /// <summary>
        /// The mode is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetUserGPIOModeEx(Int32 iCameraID, Int32 iMode)
        {
            return CppCamFunc.CameraSetUserGPIOModeEx(iCameraID, iMode);
        }

        /// <summary>
        /// The native side writes the mode directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetUserGPIOModeEx(Int32 iCameraID, ref Int32 piMode)
        {
            return CppCamFunc.CameraGetUserGPIOModeEx(iCameraID, ref piMode);
        }

        /// <summary>
        /// The Boolean becomes 1 or 0 for the native side.
        /// </summary>
        public static emDSCameraStatus CameraSetStrobeOutStateEx(Int32 iCameraID, Boolean bStrobeOut)
        {
            return CppCamFunc.CameraSetStrobeOutStateEx(iCameraID, bStrobeOut ? 1 : 0);
        }

        /// <summary>
        /// Reads the strobe-out state as an integer and converts it to Boolean.
        /// </summary>
        public static emDSCameraStatus CameraGetStrobeOutStateEx(Int32 iCameraID, ref Boolean pbStrobeOut)
        {
            Int32 iStrobeOut = 0;
            emDSCameraStatus Ret = CppCamFunc.CameraGetStrobeOutStateEx(iCameraID, ref iStrobeOut);
            // Only exactly 1 counts as enabled; a preset 0 left untouched gives false.
            pbStrobeOut = iStrobeOut == 1 ? true : false;
            return Ret;
        }

        /// <summary>
        /// The access mode is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetGigeAccessMode(Int32 iCameraID, Int32 iMode)
        {
            return CppCamFunc.CameraSetGigeAccessMode(iCameraID, iMode);
        }

        /// <summary>
        /// The native side writes the mode directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetGigeAccessMode(Int32 iCameraID, ref Int32 piMode)
        {
            return CppCamFunc.CameraGetGigeAccessMode(iCameraID, ref piMode);
        }

        /// <summary>
        /// The address is an Int32 array whose length and element layout are decided by the native
        /// side.
        /// </summary>
        public static emDSCameraStatus CameraSetGigeFrameDestIP(Int32 iCameraID, Int32 [] iIP)
        {
            return CppCamFunc.CameraSetGigeFrameDestIP(iCameraID, iIP);
        }

        /// <summary>
        /// The caller's array receives the address, in the same layout the setter takes.
        /// </summary>
        public static emDSCameraStatus CameraGetGigeFrameDestIP(Int32 iCameraID, Int32[] iIP)
        {
            return CppCamFunc.CameraGetGigeFrameDestIP(iCameraID, iIP);
        }

        /// <summary>
        /// The port is an integer passed straight through.
        /// </summary>
        public static emDSCameraStatus CameraSetGigeFrameDestPort(Int32 iCameraID, Int32 iPort)
        {
            return CppCamFunc.CameraSetGigeFrameDestPort(iCameraID, iPort);
        }

        /// <summary>
        /// The native side writes the port directly into the caller's variable.
        /// </summary>
        public static emDSCameraStatus CameraGetGigeFrameDestPort(Int32 iCameraID, ref Int32 piPort)
        {
            return CppCamFunc.CameraGetGigeFrameDestPort(iCameraID, ref piPort);
        }
        /// <summary>
        /// Takes the address array in the same shape as CameraSetGigeFrameDestIP.
        /// </summary>
        public static emDSCameraStatus CameraGigeJoinMulticas(Int32 iCameraID, Int32 [] iIP)
        {
            return CppCamFunc.CameraGigeJoinMulticas(iCameraID, iIP);
        }

        /// <summary>
        /// Takes the same array shape as CameraGigeJoinMulticas.
        /// </summary>
        public static emDSCameraStatus CameraGigeLeaveMulticas(Int32 iCameraID,Int32[] iIP)
        {
            return CppCamFunc.CameraGigeLeaveMulticas(iCameraID, iIP);
        }


        /// <summary>
        /// Returns the address of the first element without pinning the array. The caller must keep
        /// the array pinned, for example with a pinned GCHandle, for as long as the pointer is
        /// used, because the garbage collector can move it otherwise.
        /// </summary>
        public static IntPtr ByteArrayToIntPtr(Byte[] byArray)
        {
            IntPtr ptr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(byArray, 0);
            return ptr;
        }




        /// <summary>
        /// Copies exactly nSize bytes from pAddr into a new managed array. pAddr must have at least
        /// that many readable bytes. The destination is a new array and is pinned during the
        /// copy.
        /// </summary>
        public static Byte[] IntPtrToByteArray(IntPtr pAddr, Int32 nSize)
        {
            // A negative nSize makes this allocation throw OverflowException; zero gives an empty
            // array and copies nothing.
            Byte[] iPContent = new Byte[nSize];
            Marshal.Copy(pAddr, iPContent, 0, nSize);
            return iPContent;
        }
        #endregion


    }
}
