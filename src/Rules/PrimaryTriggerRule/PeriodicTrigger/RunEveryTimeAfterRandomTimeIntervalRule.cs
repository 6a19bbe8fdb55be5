using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.DomainModel;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunEveryTimeAfterRandomTimeIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAfterRandomTimeIntervalRule : BasePrimaryTrigger
    {
        private readonly ISchedulerDataAccess _dataAccess;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunEveryTimeAfterRandomTimeIntervalRule));

        /// <summary>
        /// Constructor for RunEveryTimeAfterRandomTimeIntervalRule
        /// </summary>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public RunEveryTimeAfterRandomTimeIntervalRule(ISchedulerDataAccess schedulerDataAccess, ISecondaryTriggerManager secondaryTriggerManager) : base(schedulerDataAccess, secondaryTriggerManager)
        {
            _dataAccess = schedulerDataAccess;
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
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    // GetInt32 excludes its upper bound, so one is added: a stored range of 2 to 5
                    // yields 2, 3, 4 or 5 days, and equal bounds give that number of days.
                    int dayInterval = RandomNumberGenerator.GetInt32(nextTrigger.LowerRandomNumberInDay, nextTrigger.UpperRandomNumberInDay + 1);
                    if (registerRequest is not null)
                    {
                        // A new registration counts the interval from now, keeping the current
                        // time of day rather than a fixed hour.
                        nextTrigger.NextTriggerTime = DateTime.Now.AddDays(dayInterval).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // Later runs add a fresh random interval to the previous scheduled time,
                        // not to now, so a late run does not push the schedule back.
                        nextTrigger.NextTriggerTime = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp().AddDays(dayInterval).ToUnixTimeStamp();
                    }
                    // Always written back, even when neither branch changed the time, so a zero
                    // NextTriggerTime stays zero.
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the caller never learns the schedule was not
                // moved.
                this.Logger.Error("Error ocurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }
    }
}
