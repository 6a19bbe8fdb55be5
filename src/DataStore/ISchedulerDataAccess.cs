using Torritix.DordeTor.Client.DomainModel;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.DataStore
{
    /// <summary>
    /// Scheduler database access details
    /// </summary>
    public interface ISchedulerDataAccess
    {
        /// <summary>
        /// Get ScheduleTriggerCriteria
        /// </summary>
        /// <returns></returns>
        IEnumerable<PrimaryTrigger> GetScheduleTriggerCriteria();

        /// <summary>
        /// Set ScheduleTriggerCriteria
        /// </summary>
        /// <param name="registerRequest"></param>
        /// <param name="eventName"></param>
        /// <param name="expiryHours"></param>
        /// <returns></returns>
        bool SetScheduleTriggerCriteria(SchedulerConfiguration registerRequest, string eventName, decimal expiryHours);

        /// <summary>
        /// Remove ScheduleTriggerCriteria
        /// </summary>
        /// <param name="eventName"></param>
        /// <returns></returns>
        bool RemoveScheduleTriggerCriteria(string eventName);

        /// <summary>
        /// Update LastTriggerTime in criteria
        /// </summary>
        /// <param name="eventName"></param>
        /// <returns></returns>
        bool UpdateLastTriggerTime(string eventName);

        /// <summary>
        /// Update NextTriggerTime in criteria
        /// </summary>
        /// <param name="triggerCriteria"></param>
        /// <returns></returns>
        bool UpdateNextTriggerTime(PrimaryTrigger triggerCriteria);

        /// <summary>
        /// Delete ScheduleTriggerCriteria table data
        /// </summary>
        /// <returns></returns>
        bool DeleteAllTriggerCriteria();
    }
}
