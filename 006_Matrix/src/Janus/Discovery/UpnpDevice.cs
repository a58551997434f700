/*
 * Holds the descriptive fields of one UPnP device together with its IP address, each as a plain
 * settable string with no validation.
 */
namespace Janus.Discovery
{
    /// <summary>
    /// Model information extracted from the UPnP device description
    /// </summary>
    internal class UpnpDevice
    {
        /// <summary>
        /// Generate a nice looking friendly name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: Manufacturer "Acme", ModelName "X1" and FriendlyName "Hall" give "Acme X1
            // (Hall)". Null properties format as empty text.
            return string.Format("{0} {1} ({2})", Manufacturer, ModelName, FriendlyName);
        }

        public string DeviceType
        {
            get; set;
        }

        public string FriendlyName
        {
            get; set;
        }

        public string Manufacturer
        {
            get; set;
        }

        public string ManufacturerUrl
        {
            get; set;
        }

        public string ModelDescription
        {
            get; set;
        }

        public string ModelName
        {
            get; set;
        }

        public string ModelNumber
        {
            get; set;
        }

        public string SerialNumber
        {
            get; set;
        }

        public string Udn
        {
            get; set;
        }

        public string Ip
        {
            get; set;
        }
    }
}
