using System;

namespace Matrix.Shared.Plugins.HomeAutomation
{
    /// <summary/>
    public class DeviceModel
    {
        /// <summary/>
        public string Type { get; set; } = "";

        /// <summary/>
        public string Name { get; set; } = "";
    }
}
