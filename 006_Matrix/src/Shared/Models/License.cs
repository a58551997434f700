/*
 * Holds a license key, its activation time, hardware string and license type, plus the holder's
 * contact details, all as plain settable properties with no checks.
 */
using Matrix.Shared.Enums;
using System;

namespace Matrix.Shared.Models
{
    public class License
    {
        public string Key { get; set; }
        public DateTime? ActivatedAt { get; set; }
        public string HardwareInfo { get; set; }
        public LicenseType LicenseType { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string Nation { get; set; }
    }
}
