/*
 * Describes one camera device as a numeric vendor ID followed by nine text fields. The fields are
 * laid out sequentially in declaration order, so they can be matched against a native structure.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSCameraDevInfo
    {
        public uint uVendorID;

        /// <summary>
        /// Each ByValTStr field is marshalled as an inline 64-character buffer, and a longer string
        /// is cut short to leave room for the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acVendorName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acProductSeries;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acProductName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acFriendlyName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acDevFileName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acFileName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acFirmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acSensorType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string acPortType;
    }
}
