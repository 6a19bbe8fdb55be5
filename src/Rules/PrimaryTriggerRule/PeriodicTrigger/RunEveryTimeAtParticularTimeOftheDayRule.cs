/*
 * Computes the next run of a daily schedule set at a fixed time of day. On registration it sets
 * the next run to today at the requested time. Without a request it moves the stored time on by
 * one day, and the result is saved through the data access.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunEveryTimeAtParticularTimeOftheDayRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAtParticularTimeOftheDayRule : BasePrimaryTrigger
    {
        /// <summary>
        /// Kept separately from the base class so this override can read and write trigger
        /// criteria.
        /// </summary>
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunEveryTimeAtParticularTimeOftheDayRule));

        /// <summary>
        /// Constructor for RunEveryTimeAtParticularTimeOftheDayRule
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public RunEveryTimeAtParticularTimeOftheDayRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) : base(dataAccess, secondaryTriggerManager)
        {
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// Calculates and stores the next trigger time for the event
        /// </summary>
        /// <param name="registerRequest"></param>
        /// <param name="eventName"></param>

        public override void UpdateNextTriggerTime(SchedulerConfiguration registerRequest, string eventName)
        {
            try
            {
                // Only the first trigger with this event name is used; a name that is not found
                // means nothing is written.
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    if (registerRequest is not null)
                    {
                        // Today's date is always used. For example, a request for 08:30:00
                        // registered at 14:00 stores today at 08:30, which is already in the past.
                        nextTrigger.NextTriggerTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 
                            registerRequest.TimeOfTheDay.Hour, registerRequest.TimeOfTheDay.Minute, registerRequest.TimeOfTheDay.Second).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // A stored run today at 08:30 becomes tomorrow at 08:30. A zero timestamp
                        // means no time is set and is left unchanged.
                        nextTrigger.NextTriggerTime = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp().AddDays(1).ToUnixTimeStamp();
                    }
                    // The trigger is saved even when both branches were skipped and nothing
                    // changed.
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed update leaves the stored time
                // as it was.
                this.Logger.Error("Error ocurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }
    }
}
