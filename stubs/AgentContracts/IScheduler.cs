// Stand-in for the agent contract of the Scheduler plug-in (Torritix.DordeTor.Client.AgentContracts), which this machine does not have.
using System.Threading.Tasks;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    /// <summary>
    /// Interface the Scheduler plug-in publishes to the agent and the other plug-ins.
    /// </summary>
    public interface IScheduler
    {
        AgentPluginInfo GetAgentPluginInfo();
        Task<EServiceType> GetServiceTypeAsync();
        void OnStartPlugin();
        void OnStopPlugin();
        Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration registerRequest, string eventName, decimal expiryHours, bool isUpdate = false);
        Task<bool> IsScheduledCriteriaAvailableAsync(string eventName);
        Task<bool> UnRegisterAsync(string eventName);
        Task<bool> DeleteAllAsync();
        Task NotifyAsync(BaseCommand eventMessage);
        Task NotifyAsync(MessageResponse eventMessage);
    }

    /// <summary>
    /// Plug-in metadata reported to the agent.
    /// </summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public System.Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
    }

    /// <summary>
    /// Kinds of service plug-in.
    /// </summary>
    public enum EServiceType
    {
        Scheduler
    }
}
