// Stand-in for Xamarin.Essentials: the battery as this machine's kernel reports it (/sys/class/power_supply); none means mains power.
using System;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum BatteryState { Unknown, Charging, Discharging, Full, NotCharging, NotPresent }

    public static class Battery
    {
        static string Supply => Directory.Exists("/sys/class/power_supply")
            ? Directory.GetDirectories("/sys/class/power_supply").FirstOrDefault(d => File.Exists(Path.Combine(d, "capacity"))) : null;

        public static double ChargeLevel => Supply == null ? 1.0 : int.Parse(File.ReadAllText(Path.Combine(Supply, "capacity"))) / 100.0;

        public static BatteryState State => Supply == null ? BatteryState.NotPresent
            : Enum.TryParse(File.ReadAllText(Path.Combine(Supply, "status")).Trim().Replace(" ", ""), out BatteryState state) ? state : BatteryState.Unknown;

        // Not watched here: the level is read when asked.
        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged { add { } remove { } }
    }

    public class BatteryInfoChangedEventArgs : EventArgs { }
}
