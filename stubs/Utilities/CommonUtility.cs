// Stand-in for the agent's device and alert helpers (Torritix.DordeTor.Client.Utilities), reading Linux's /sys tables.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities
{
    /// <summary>
    /// Device helpers.
    /// </summary>
    public static class CommonUtility
    {
        private const string PowerSupplyFolder = "/sys/class/power_supply";

        /// <summary>
        /// SMBIOS chassis types of portable devices
        /// </summary>
        private static readonly int[] PortableChassisTypes = [8, 9, 10, 14, 30, 31, 32];

        public static bool CheckIsDeviceIsLaptop(DeviceDetails deviceDetails) => PortableChassisTypes.Contains(deviceDetails.ChassisType);

        /// <summary>
        /// True on mains power or with a full battery.
        /// </summary>
        public static bool BatteryPowerCheck()
        {
            if (!Directory.Exists(PowerSupplyFolder))
            {
                return false;
            }
            return Directory.GetDirectories(PowerSupplyFolder).Any(supply =>
                (Read(supply, "type") == "Mains" && Read(supply, "online") == "1") ||
                (Read(supply, "type") == "Battery" && Read(supply, "status") == "Full"));
        }

        private static string Read(string folder, string file)
        {
            var path = Path.Combine(folder, file);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }

    /// <summary>
    /// Alert helpers.
    /// </summary>
    public static class AlertUtility
    {
        public static bool IsCriticalAlertsPresent(List<AlertDetails> alerts) =>
            alerts != null && alerts.Any(x => string.Equals(x.Severity, "Critical", System.StringComparison.OrdinalIgnoreCase));
    }
}
