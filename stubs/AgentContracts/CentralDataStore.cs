// Stand-in for the agent's central data store plug-in (ICentralDataStore and the plug-in behind it), which this machine does not have.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    /// <summary>
    /// Interface of the central data store plug-in.
    /// </summary>
    public interface ICentralDataStore
    {
        Task<DeviceDetails> GetDeviceDetailsAsync();
        Task<bool> IsServiceBusyAsync();
        Task<List<AlertDetails>> GetAlertDetailsAsync();
    }

    /// <summary>
    /// In-memory data store: a settable busy flag and alert list, and this machine's chassis type.
    /// </summary>
    public class CentralDataStore : ICentralDataStore
    {
        private const string ChassisTypeFile = "/sys/class/dmi/id/chassis_type";

        /// <summary>
        /// Whether the service reports itself busy
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// The current alerts
        /// </summary>
        public List<AlertDetails> Alerts { get; set; } = new List<AlertDetails>();

        /// <summary>
        /// Device details, with the chassis type read from the firmware table when present.
        /// </summary>
        public Task<DeviceDetails> GetDeviceDetailsAsync()
        {
            return Task.Run(() => new DeviceDetails
            {
                ChassisType = File.Exists(ChassisTypeFile) && int.TryParse(File.ReadAllText(ChassisTypeFile).Trim(), out var chassisType) ? chassisType : 0
            });
        }

        public Task<bool> IsServiceBusyAsync() => Task.FromResult(IsBusy);

        public Task<List<AlertDetails>> GetAlertDetailsAsync() => Task.FromResult(Alerts);
    }
}
