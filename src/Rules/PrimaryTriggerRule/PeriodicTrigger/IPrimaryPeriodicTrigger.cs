using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// Primary periodic trigger implementation interface
    /// </summary>
    public interface IPrimaryPeriodicTrigger
    {
        /// <summary>
        /// To Execute the rule
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns></returns>
        bool Execute(PrimaryTrigger trigger);

        /// <summary>
        /// Update the next trigger time
        /// </summary>
        /// <param name="registerRequest">Scheduler registration request from the client</param>
        /// <param name="eventName">Unique generated event name</param>
        void UpdateNextTriggerTime(SchedulerConfiguration registerRequest, string eventName);
    }
}
