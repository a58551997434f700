/*
 * A settable holder for four machine identification strings, with no logic or validation of its
 * own.
 */
using System;
using Hardware.Info;
using System.Management;

namespace EyeTrackingConsole.UUIRT.Hardware
{
    public class DeviceInfo
    {
        public string CpuId { get; set; }
        public string MotherboardId { get; set; }
        public string OperatingSystem { get; set; }
        public string Manufacturer { get; set; }
    }
}
